/*
 * Handles two packet layouts, chosen for each packet by its first two bytes. A value of 2023
 * selects a 29-byte header with the packet id at byte 6; any other value selects a 24-byte header
 * with the id at byte 5. OnData stores this choice in _headerOffset and _packetId. It then copies
 * the player car's speed, gear and engine rpm out of a telemetry packet (id 6), or passes a motion
 * packet (id 0) to the base UdpMotion handler. AddMotionData and GetElapsedTime read those same
 * two fields, so they rely on OnData having set them from the current packet's layout. The
 * player's block is found from the byte two before the header end, times 60.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;

namespace Motion.Signal.Codemasters
{
    public class F1_23 : UdpMotion, IMotionSignal
    {
        private const int HighFreqDataCount = 3;
        private const double GameFrequency = 120.0; // fps

        private readonly MotionDataEventArgs _motionData;
        /// <summary>
        /// Set by every OnData call that gets past the two-byte check; either 29 or 24.
        /// </summary>
        private int _headerOffset;
        /// <summary>
        /// Either 6 or 5; GetElapsedTime also uses it as the base of its offset.
        /// </summary>
        private int _packetId; // to be compatible with earlier versions of the game (2022)

        /// <summary>
        /// Filled from telemetry packets and reused by every later motion packet. They are zeroed
        /// in the constructor, so motion that arrives before any telemetry reports gear, speed and
        /// rpm as 0.
        /// </summary>
        private uint _engineRPM;
        private uint _speed;
        private int _gear;

        public event EventHandler<MotionDataEventArgs> Data;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }

        public MotionSmoothing MotionSmoothing { get; set; }
        public MotionAlgorithms MotionAlgorithms { get; set; }

        /// <summary>
        /// Changes the caller's settings in place, needing at least eight smoothing entries and one
        /// port, before building smoothing and algorithms from them.
        /// </summary>
        public F1_23(PlatformSettings settings) : base(settings.UdpPort[0])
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

            _headerOffset = 0;
            _packetId = 0; // to be compatible with earlier versions of the game (2022)

            _engineRPM = 0;
            _speed = 0;
            _gear = 0;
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
            MotionAlgorithms.Shutdown();
            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        public override void OnData(object sender, UdpEventArgs e)
        {
            // Ensures the two bytes read as a UInt16 below exist.
            if (e.Data.Length < 2)
                return;

            // get header offset
            if (BitConverter.ToUInt16(e.Data, 0) == 2023)
            {
                _headerOffset = 29;
                _packetId = 6;
            }
            else
            {
                _headerOffset = 24;
                _packetId = 5; // to be compatible with earlier versions of the game (2022)
            }

            // The header must fit before the packet id byte and the index byte are read. Both lie
            // inside the header.
            if (e.Data.Length < _headerOffset)
                return;

            // CarTelemetry
            if (e.Data[_packetId] == 6) // PacketId 
            {
                // Example for the 29-byte header: index byte 27 holding 3 gives 29 + 180 = 209, so
                // speed is read at 209, gear at 224 and rpm at 225.
                int playerCarIndexOffset = _headerOffset + e.Data[_headerOffset - 2] * 60;
                // 18 bytes reach the second rpm byte at +17, the furthest read here.
                if (!HasBytes(e.Data, playerCarIndexOffset, 18))
                    return;

                _speed = BitConverter.ToUInt16(e.Data, playerCarIndexOffset);
                _gear = e.Data[playerCarIndexOffset + 15];
                _engineRPM = BitConverter.ToUInt16(e.Data, playerCarIndexOffset + 16);
            }
            // Motion
            else if (e.Data[_packetId] == 0 && HasBytes(e.Data, _headerOffset + e.Data[_headerOffset - 2] * 60, 60)) // PacketId 
                base.OnData(this, e);
        }

        /// <summary>
        /// True when count bytes from offset fit inside data. For motion packets OnData asks for 60
        /// bytes, covering the roll float at +56 to +59 that AddMotionData reads.
        /// </summary>
        private static bool HasBytes(byte[] data, int offset, int count)
        {
            return offset >= 0 && count <= data.Length - offset;
        }

        protected override void AddMotionData(byte[] buffer, float deltaTimeMs)
        {
            // Uses _headerOffset as OnData last set it; the same formula as in OnData, so it
            // points at the block that was checked.
            int playerCarIndexOffset = _headerOffset + buffer[_headerOffset - 2] * 60;

            double surge = BitConverter.ToSingle(buffer, playerCarIndexOffset + 40);
            // Sway, pitch and roll are negated, while surge and heave keep the packet's sign.
            double sway = -BitConverter.ToSingle(buffer, playerCarIndexOffset + 36);
            double heave = BitConverter.ToSingle(buffer, playerCarIndexOffset + 44);
            double pitch = -BitConverter.ToSingle(buffer, playerCarIndexOffset + 52);
            double roll = -BitConverter.ToSingle(buffer, playerCarIndexOffset + 56);
            int gear = _gear;
            // Example: a stored 234 becomes 65.
            double speed = _speed / 3.6; // the telemetry packet gives km/h

            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayGForces(surge, sway);
            MotionAlgorithms.AddHeaveGForce(heave);
            MotionAlgorithms.AddGear(gear);          // works with car telemetry packet
            MotionAlgorithms.AddSpeedMps(speed);     // works with car telemetry packet
            // Follows every Add call for this packet; the outputs given to SetData are read only
            // after it.
            MotionAlgorithms.Calculate(deltaTimeMs, IsFirstMotionData); // pass IsFirstMotionData to bypass smoothing in the first iteration

            // The ushort cast drops fractional milliseconds; the rpm is the last value stored from
            // a telemetry packet.
            _motionData.SetData(
                (ushort)deltaTimeMs,
                MotionAlgorithms.Heave,
                MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias,
                MotionAlgorithms.RollBias,
                _engineRPM,      // works with car telemetry packet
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
            // Reads the float at byte 15 for the 29-byte layout or byte 14 for the other, then
            // scales it by 1000.
            return BitConverter.ToSingle(buffer, _packetId + 9) * 1000; // to be compatible with the earlier version of the game (2022)
        }
    }
}
