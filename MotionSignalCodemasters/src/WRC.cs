/*
 * Turns UDP packets into platform motion and also acts as a plugin. Start hooks the plugin
 * loader's status and begins loading before starting the UDP receiver, and Stop undoes those steps
 * in reverse order before shutting down MotionAlgorithms. AddMotionData reads a velocity and three
 * vectors, differentiates the velocity between packets, and projects that acceleration onto the
 * vectors to get surge, sway and heave. Pitch and roll come from the y components of two of the
 * vectors. The last velocity, kept in three fields, is the only state carried between packets;
 * results flow through MotionAlgorithms into a reused MotionDataEventArgs raised on Data.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using Motion.Signal.Common.Plugins;

namespace Motion.Signal.Codemasters
{
    public class WRC : UdpMotion, IMotionSignal, IPlugin
    {
        private const int HighFreqDataCount = 3;
        private const double GameFrequency = 60; // fps

        private readonly MotionDataEventArgs _motionData;
        /// <summary>
        /// Created in the constructor with the same UDP port as the receiver, and used only by
        /// Start and Stop.
        /// </summary>
        private readonly PluginLoader _pluginLoader;
        /// <summary>
        /// Velocity from the previous packet, updated on every packet including the first.
        /// </summary>
        private double _lastVelocityX;
        private double _lastVelocityY;
        private double _lastVelocityZ;

        public event EventHandler<MotionDataEventArgs> Data;

        /// <summary>
        /// Re-raises the loader's status events with this object as the sender.
        /// </summary>
        public event EventHandler<PluginStatusEventArgs> PluginStatus;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }

        public MotionSmoothing MotionSmoothing { get; set; }
        public MotionAlgorithms MotionAlgorithms { get; set; }

        /// <summary>
        /// Changes the caller's settings in place, needing at least eight smoothing entries and one
        /// port, before building smoothing and algorithms from them.
        /// </summary>
        public WRC(PlatformSettings settings) : base(settings.UdpPort[0])
        {
            settings.MotionSettings.SampleRateHz = GameFrequency;
            settings.SmoothingSettings.Values[0].UserValue = 0.0; // sway+
            settings.SmoothingSettings.Values[0].MinValueMs = 1000;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000;
            settings.SmoothingSettings.Values[1].UserValue = 0.0; // sway-
            settings.SmoothingSettings.Values[1].MinValueMs = 1000;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000;
            settings.SmoothingSettings.Values[2].MinValueMs = 0; // heave+
            settings.SmoothingSettings.Values[2].MaxValueMs = 300;
            settings.SmoothingSettings.Values[3].MinValueMs = 0; // heave-
            settings.SmoothingSettings.Values[3].MaxValueMs = 150;
            settings.SmoothingSettings.Values[4].MinValueMs = 0; // surge+
            settings.SmoothingSettings.Values[4].MaxValueMs = 300;
            settings.SmoothingSettings.Values[5].MinValueMs = 0; // surge-
            settings.SmoothingSettings.Values[5].MaxValueMs = 300;
            settings.SmoothingSettings.Values[6].MinValueMs = 0; // pitch
            settings.SmoothingSettings.Values[6].MaxValueMs = 300;
            settings.SmoothingSettings.Values[7].MinValueMs = 0; // roll
            settings.SmoothingSettings.Values[7].MaxValueMs = 300;            
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0); 
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                { "MotionAlgorithms", MotionAlgorithms },
                { "RunningAverages", MotionSmoothing.RunningAverages }
            };
            _motionData = new MotionDataEventArgs(HighFreqDataCount);
            Publish = settings.PublishDiagnostics;
            _pluginLoader = new EAWRCLoader(settings.UdpPort[0]);
        }

        void OnPluginStatus(object sender, PluginStatusEventArgs e)
        {
            PluginStatus?.Invoke(this, e);
        }

        public override void Start()
        {
            BranelorLogger.BranelorLog.Log.Debug("Starting");

            // Subscribed before the load call, so any status the loader raises during it is
            // already relayed.
            _pluginLoader.Status += OnPluginStatus;
            _pluginLoader.LoadWithWaitingForGame();
            
            base.Start();

            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        public override void Stop()
        {
            BranelorLogger.BranelorLog.Log.Debug("Stopping");

            // Waiting stops and the handler is removed before base.Stop, the reverse of the order
            // in Start.
            _pluginLoader.StopWaiting();
            _pluginLoader.Status -= OnPluginStatus;

            base.Stop();

            MotionAlgorithms.Shutdown();

            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Returns dot(v1, v2) / |v2|², the factor by which v2 is scaled to give the projection of
        /// v1; for a unit-length v2 this equals the dot product. Example: v1 (2, 0, 0) onto (1, 0,
        /// 0) gives 2, and onto (2, 0, 0) gives 4 / 4 = 1.
        /// </summary>
        private double ProjectVector1ToVector2(double v1x, double v1y, double v1z, double v2x, double v2y, double v2z)
        {
            return ((v1x * v2x) + (v1y * v2y) + (v1z * v2z)) / ((v2x * v2x) + (v2y * v2y) + (v2z * v2z));
        }

        protected override void AddMotionData(byte[] buffer, float deltaTimeMs)
        {
            double speed = BitConverter.ToSingle(buffer, 13);

            // use body local velocity for surge, sway, heave motion
            double vx = BitConverter.ToSingle(buffer, 17);
            double vy = BitConverter.ToSingle(buffer, 21);
            double vz = BitConverter.ToSingle(buffer, 25);

            float ox = BitConverter.ToSingle(buffer, 29);
            float oy = BitConverter.ToSingle(buffer, 33);
            float oz = BitConverter.ToSingle(buffer, 37);

            float wx = BitConverter.ToSingle(buffer, 41);
            float wy = BitConverter.ToSingle(buffer, 45);
            float wz = BitConverter.ToSingle(buffer, 49);

            float ax = BitConverter.ToSingle(buffer, 53);
            float ay = BitConverter.ToSingle(buffer, 57);
            float az = BitConverter.ToSingle(buffer, 61);

            // The velocity is differentiated over time to give the acceleration, which is then
            // projected onto the vectors read at 41, 29 and 53 for surge, sway and heave.
            double dtSeconds = deltaTimeMs / 1000.0;
            // The first packet, or a zero or negative time step, yields zero acceleration instead
            // of dividing by zero or differencing against the initial zero velocity. Example: vx
            // 10.0 then 10.5 over 16.7 ms gives 0.5 / 0.0167 ≈ 29.9.
            bool differentiate = !IsFirstMotionData && dtSeconds > 0;
            double accX = differentiate ? (vx - _lastVelocityX) / dtSeconds : 0;
            double accY = differentiate ? (vy - _lastVelocityY) / dtSeconds : 0;
            double accZ = differentiate ? (vz - _lastVelocityZ) / dtSeconds : 0;
            // Stored after the differences are taken, even when differentiation was skipped, so
            // the next packet measures against this one.
            _lastVelocityX = vx;
            _lastVelocityY = vy;
            _lastVelocityZ = vz;
            double surge = ProjectVector1ToVector2(accX, accY, accZ, wx, wy, wz);
            // Sway is negated, as roll is below, while surge and heave keep the sign of the
            // projection.
            double sway = -ProjectVector1ToVector2(accX, accY, accZ, ox, oy, oz);
            double heave = ProjectVector1ToVector2(accX, accY, accZ, ax, ay, az);
            // The y component is used as read, without normalising the vector; wy = 0.5 gives
            // about 0.524 rad.
            double pitch = Math.Asin(wy);
            double roll = -Math.Asin(oy);
            // The gear is a single byte, so it lies between 0 and 255; the floats read elsewhere
            // start at odd offsets, which BitConverter accepts.
            int gear = buffer[12];

            float rpm = BitConverter.ToSingle(buffer, 65);

            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayAccSI(surge, sway); // always use acceleration
            MotionAlgorithms.AddHeaveAccSI(heave);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speed);
            // Follows every Add call for this packet; the outputs given to SetData are read only
            // after it.
            MotionAlgorithms.Calculate(deltaTimeMs, IsFirstMotionData); // pass IsFirstMotionData to bypass smoothing in the first iteration

            // The ushort cast drops fractional milliseconds; the float read at 65 fills the rpm
            // slot.
            _motionData.SetData(
                (ushort)deltaTimeMs,
                MotionAlgorithms.Heave,
                MotionAlgorithms.Pitch, 
                MotionAlgorithms.Roll, 
                MotionAlgorithms.PitchBias, 
                MotionAlgorithms.RollBias, 
                rpm,
                0,
                0);

            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);
            PublishDataAndMeasureTime(_motionData, 1);
            // Subscribers get the same _motionData instance each time, overwritten by the next
            // packet.
            Data?.Invoke(this, _motionData);
        }

        protected override float GetElapsedTime(byte[] buffer)
        {
            // Scales the float at offset 8 by 1000, so 1.25 becomes 1250.
            return BitConverter.ToSingle(buffer, 8) * 1000;
        }        
    }
}
