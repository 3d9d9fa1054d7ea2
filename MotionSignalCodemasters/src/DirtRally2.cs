/*
 * Turns each received UDP packet into platform motion. AddMotionData reads fixed-offset floats
 * from the buffer and derives heave acceleration from the change in velocity between packets. It
 * takes pitch and roll as angles of two vectors read from the buffer, feeds these with surge,
 * sway, gear and speed into MotionAlgorithms, and publishes the outputs through one reused
 * MotionDataEventArgs. The constructor rewrites the shared settings before building
 * MotionSmoothing and MotionAlgorithms from them. _prevHeaveVelocity is the only value carried
 * from one packet to the next.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;

namespace Motion.Signal.Codemasters
{
    public class DirtRally2 : UdpMotion, IMotionSignal
    {
        private const int HighFreqDataCount = 3;
        private const double GameFrequency = 77;
        /// <summary>
        /// Applied after negating the sway reading, so a reading of 0.6 becomes about -1.0 (0.6 ×
        /// 1.667 = 1.0002, sign flipped).
        /// </summary>
        private const double SwayBoostFactor = 1.667;

        /// <summary>
        /// Created once and refilled for every packet, so each Data subscriber receives the same
        /// instance and must copy anything it keeps past its handler.
        /// </summary>
        private readonly MotionDataEventArgs _motionData;

        /// <summary>
        /// Heave velocity of the previous packet, written and read only by AddMotionData.
        /// </summary>
        private double _prevHeaveVelocity;

        public event EventHandler<MotionDataEventArgs> Data;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }

        private MotionSmoothing MotionSmoothing { get; set; }
        private MotionAlgorithms MotionAlgorithms { get; set; }

        /// <summary>
        /// Writes into the caller's settings object, so the sample rate and smoothing limits set
        /// here stay changed for anything else holding it; Values needs at least eight entries and
        /// UdpPort at least one.
        /// </summary>
        public DirtRally2(PlatformSettings settings) : base(settings.UdpPort[0])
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
            // Built only after the smoothing limits above are written; MotionAlgorithms then
            // receives this same smoothing instance.
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0); 
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                { "MotionAlgorithms", MotionAlgorithms },
                { "RunningAverages", MotionSmoothing.RunningAverages }
            };
            _motionData = new MotionDataEventArgs(HighFreqDataCount);
            Publish = settings.PublishDiagnostics;
        }

        public override void Start()
        {
            BranelorLogger.BranelorLog.Log.Debug("Starting");
            base.Start();
            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        public override void Stop()
        {
            BranelorLogger.BranelorLog.Log.Debug("Stopping");
            base.Stop();
            // Runs only after base.Stop has returned.
            MotionAlgorithms.Shutdown();
            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        protected override void AddMotionData(byte[] buffer, float deltaTimeMs)
        {
            double speed = BitConverter.ToSingle(buffer, 28);
            double surge = BitConverter.ToSingle(buffer, 140);
            double sway = -BitConverter.ToSingle(buffer, 136) * SwayBoostFactor;
            double heaveVelocity = BitConverter.ToSingle(buffer, 36);
            if (IsFirstMotionData)
            {
                _prevHeaveVelocity = heaveVelocity;
            }
            // Example: velocity 1.0 then 1.2 with deltaTimeMs 13 gives 0.2 / 13 × 1000 ≈ 15.4.
            double heaveAcceleration = (heaveVelocity - _prevHeaveVelocity) / deltaTimeMs * 1000;
            // Must be stored after the difference is taken; the first packet differences against
            // its own velocity, so its heave is 0.
            _prevHeaveVelocity = heaveVelocity;

            float wx = BitConverter.ToSingle(buffer, 56);
            float wy = BitConverter.ToSingle(buffer, 60);
            float wz = BitConverter.ToSingle(buffer, 64);
            double wl = Math.Sqrt((wx * wx) + (wy * wy) + (wz * wz));
            // Pitch is the angle of the vector read at 56 against the horizontal, after
            // normalising by its length. A zero vector gives a pitch of 0 rather than 0/0.
            double pitch = wl < double.Epsilon ? 0.0 : Math.Asin(wy / wl);

            float ax = BitConverter.ToSingle(buffer, 44);
            float ay = BitConverter.ToSingle(buffer, 48);
            float az = BitConverter.ToSingle(buffer, 52);
            double al = Math.Sqrt((ax * ax) + (ay * ay) + (az * az));
            // Roll applies the pitch rule to the vector read at 44; for example (0, 0.5, 0.866)
            // has length 1 and gives asin(0.5) ≈ 0.524 rad.
            double roll = al < double.Epsilon ? 0.0 : Math.Asin(ay / al);

            // The gear arrives as a float and the cast truncates toward zero, so 3.0 gives 3.
            int gear = (int) BitConverter.ToSingle(buffer, 132);
            // Scaled by 10, so a reading of 0.35 becomes 3.5 before it fills the engine-rpm slot
            // of SetData.
            float vibrationB = BitConverter.ToSingle(buffer, 148) * 10;

            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayGForces(surge, sway);
            MotionAlgorithms.AddHeaveAccSI(heaveAcceleration);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speed); // car speed
            // Comes after every Add call for this packet, and the outputs handed to SetData are
            // read from MotionAlgorithms only after it.
            MotionAlgorithms.Calculate(deltaTimeMs, IsFirstMotionData); // pass IsFirstMotionData to bypass smoothing in the first iteration

            // The ushort cast drops fractional milliseconds, so 12.99 ms is sent as 12.
            _motionData.SetData(
                (ushort)deltaTimeMs,
                MotionAlgorithms.Heave,
                MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias,
                MotionAlgorithms.RollBias,
                vibrationB, // use vibrator motor intensity instead of engine rpm
                0,
                0);

            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);
            PublishDataAndMeasureTime(_motionData, 1);
            // Raised only when there are subscribers, after the data has been published.
            Data?.Invoke(this, _motionData);
        }

        protected override float GetElapsedTime(byte[] buffer)
        {
            // Scales the float at offset 0 by 1000, so 2.5 becomes 2500.
            return BitConverter.ToSingle(buffer, 0) * 1000;
        }
    }
}
