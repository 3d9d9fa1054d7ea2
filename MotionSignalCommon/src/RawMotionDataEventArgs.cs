/*
 * Carries one raw telemetry sample as read-only values: time, pitch, roll, heave, surge,
 * centripetal force, engine RPM, speed and, optionally, force feedback.
 */
using System;

namespace Motion.Signal.Common
{
    public class RawMotionDataEventArgs : EventArgs
    {
        public uint TimeMs { get; }
        public double Pitch { get; }
        public double Roll { get; }
        public double Heave { get; }
        public double Surge { get; }
        public double Centripetal { get; }
        public double EngineRpm { get; }
        public double SpeedMph { get; }
        public double ForceFeedback { get; }
        
        /// <summary>
        /// This overload leaves ForceFeedback at 0, so a consumer can't tell absent feedback from
        /// zero feedback.
        /// </summary>
        public RawMotionDataEventArgs(uint timeMs,
            double pitch, double roll, double heave,
            double surge, double centripetal, double engineRpm, double speedMph)
        {
            TimeMs = timeMs;
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
            Surge = surge;
            Centripetal = centripetal;
            EngineRpm = engineRpm;
            SpeedMph = speedMph;
        }

        public RawMotionDataEventArgs(uint timeMs,
            double pitch, double roll, double heave,
            double surge, double centripetal, double engineRpm, double speedMph, double forceFeedback)
        {
            TimeMs = timeMs;
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
            Surge = surge;
            Centripetal = centripetal;
            EngineRpm = engineRpm;
            SpeedMph = speedMph;
            ForceFeedback = forceFeedback;
        }
    }
}
