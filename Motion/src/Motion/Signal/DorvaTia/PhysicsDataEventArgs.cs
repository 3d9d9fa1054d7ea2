/*
 * Holds one physics tick's output: elapsed milliseconds, surge and sway accelerations, speed in
 * mph and engine RPM. OpenLoopCarPhysics reuses a single instance for every tick.
 */
using System;

namespace Motion.Signal.DorvaTia
{
    internal class PhysicsDataEventArgs : EventArgs
    {
        internal double DeltaTimeMs { get; set; }

        internal double SurgeAcceleration { get; set; }

        internal double SwayAcceleration { get; set; }

        internal double SpeedMph { get; set; }

        internal double EngineRpm { get; set; }

        internal PhysicsDataEventArgs()
        {
        }
    }
}
