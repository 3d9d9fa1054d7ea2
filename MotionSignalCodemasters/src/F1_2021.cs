/*
 * Combines two kinds of UDP packet, told apart only by their length. A 1347-byte telemetry packet
 * supplies the player car's speed, gear and engine rpm, which OnData stores in fields; a 1464-byte
 * motion packet goes to the base UdpMotion handler. AddMotionData reads surge, sway, heave, pitch
 * and roll from a motion buffer, adds the stored telemetry values, runs MotionAlgorithms and
 * raises a reused MotionDataEventArgs. Both packet kinds find the player's car as the byte at 22
 * times 60. The telemetry fields keep their last values, starting at 0, until the next telemetry
 * packet replaces them.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;

namespace Motion.Signal.Codemasters
{
    public class F1_2021 : UdpMotion, IMotionSignal
    {
        private const int HighFreqDataCount = 3;
        private const double GameFrequency = 60; // fps

        private readonly MotionDataEventArgs _motionData;

        /// <summary>
        /// Written only by OnData from telemetry packets and read by AddMotionData, so a motion
        /// packet uses the latest telemetry seen, or 0 before any has arrived.
        /// </summary>
        private uint _engineRPM;
        private uint _speed;
        private int _gear;

        public event EventHandler<MotionDataEventArgs> Data;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }

        public MotionSmoothing MotionSmoothing { get; set; }
        public MotionAlgorithms MotionAlgorithms { get; set; }

        /// <summary>
        /// Adjusts the caller's settings in place, needing at least eight smoothing entries and one
        /// port, before MotionSmoothing and MotionAlgorithms are built from them.
        /// </summary>
        public F1_2021(PlatformSettings settings) : base(settings.UdpPort[0])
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
            // Called only after base.Stop has returned.
            MotionAlgorithms.Shutdown();
            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Packets of any length other than 1347 or 1464 are dropped with no effect.
        /// </summary>
        public override void OnData(object sender, UdpEventArgs e)
        {
            // sometimes both Telemetry Messages are sent in the same package
            if (e.Data.Length == 1347)
            {
                // Each car's data is a 60-byte block; a player index of 5 gives offset 300, so rpm
                // is read at 340, speed at 324 and gear at 339.
                int playerCarIndexOffset = e.Data[22] * 60;
                // 42 bytes from the block start reach the second rpm byte at +41, the furthest
                // read in this branch.
                if (!HasBytes(e.Data, playerCarIndexOffset, 42))
                    return;

                _engineRPM = BitConverter.ToUInt16(e.Data, 40 + playerCarIndexOffset);
                _speed = BitConverter.ToUInt16(e.Data, 24 + playerCarIndexOffset);
                _gear = e.Data[39 + playerCarIndexOffset];
            }
            else if (e.Data.Length == 1464 && HasBytes(e.Data, e.Data[22] * 60, 84))
                base.OnData(this, e);
        }

        /// <summary>
        /// True when count bytes starting at offset lie inside data. Subtracting offset from the
        /// length, rather than adding count to offset, cannot overflow. Example: length 1464,
        /// offset 1380, count 84 gives 84 ≤ 84, so it returns true.
        /// </summary>
        private static bool HasBytes(byte[] data, int offset, int count)
        {
            return offset >= 0 && count <= data.Length - offset;
        }

        protected override void AddMotionData(byte[] buffer, float deltaTimeMs)
        {
            // Recomputed from the buffer. The 84 bytes OnData checks from this offset before
            // forwarding cover every read below, up to roll at +80 to +83.
            int playerCarIndexOffset = buffer[22] * 60;

            double surge = BitConverter.ToSingle(buffer, playerCarIndexOffset + 64);
            // Sway, pitch and roll are negated on reading, while surge and heave keep the packet's
            // sign.
            double sway = -BitConverter.ToSingle(buffer, playerCarIndexOffset + 60);
            double heave = BitConverter.ToSingle(buffer, playerCarIndexOffset + 68);
            double pitch = -BitConverter.ToSingle(buffer, playerCarIndexOffset + 76);
            double roll = -BitConverter.ToSingle(buffer, playerCarIndexOffset + 80);
            int gear = _gear;
            // Example: a stored 180 becomes 50.
            double speed = _speed / 3.6; // the telemetry packet gives km/h
            
            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayGForces(surge, sway);
            MotionAlgorithms.AddHeaveGForce(heave);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speed); // car speed
            // Follows every Add call for this packet; the outputs given to SetData are read only
            // after it.
            MotionAlgorithms.Calculate(deltaTimeMs, IsFirstMotionData); // pass IsFirstMotionData to bypass smoothing in the first iteration

            // The ushort cast drops fractional milliseconds, and the rpm comes from the latest
            // telemetry packet, not from this buffer.
            _motionData.SetData(
                (ushort)deltaTimeMs,
                MotionAlgorithms.Heave,
                MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias,
                MotionAlgorithms.RollBias,
                _engineRPM,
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
            // Scales the float at offset 14 by 1000, so 0.5 becomes 500.
            return BitConverter.ToSingle(buffer, 14) * 1000;
        }
    }
}
