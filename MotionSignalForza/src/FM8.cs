/*
 * Turns each UDP telemetry packet into motion output using the same flow as FH5, except that speed
 * is read at offset 244, gear at 307 and elapsed time at 296, each 12 bytes earlier. A packet
 * whose race flag is 0 is dropped after the flag check. Other packets have their values passed to
 * MotionAlgorithms and run through Calculate. The results are written into a shared
 * MotionDataEventArgs, which is published and then raised through Data. The constructor must
 * finish its settings writes before it builds the smoothing and algorithm objects.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using BranelorLogger;

namespace Motion.Signal.Forza
{
    public class FM8 : UdpMotion, IMotionSignal
    {
        /// <summary>
        /// One object for all packets: any handler that keeps it sees later packets overwrite it.
        /// </summary>
        private readonly MotionDataEventArgs _motionData;
        /// <summary>
        /// Previous packet's race flag, used to spot the change to 1.
        /// </summary>
        private int _isRaceOn;
        /// <summary>
        /// Handed to Calculate as its first-sample flag.
        /// </summary>
        private bool _isFirstMotionData;

        /// <summary>
        /// Used both to size _motionData and for the road-vibration fill, so the two must agree.
        /// </summary>
        private const int HighFreqDataCount = 3;
        /// <summary>
        /// Replaces the configured sample rate and is passed to the smoothing and algorithm
        /// objects.
        /// </summary>
        private const double GameFrequency = 60.0;

        public event EventHandler<MotionDataEventArgs> Data;
        public IDictionary<string, IAlgorithm> Algorithms { get; set; }
        public MotionSmoothing MotionSmoothing { get; set; }
        public MotionAlgorithms MotionAlgorithms { get; set; }

        public FM8(PlatformSettings settings)
            : base(settings.UdpPort[0])
        {
            // Use a Forza specific sample frequency
            settings.MotionSettings.SampleRateHz = GameFrequency;
            
            // Entries 0 and 1 get a user value of 0 and 1000–2000 ms limits; entry 3 gets 0–150 ms
            // and entries 2 and 4–7 get 0–300 ms.
            settings.SmoothingSettings.Values[0].UserValue = 0.0;
            settings.SmoothingSettings.Values[0].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000.0;
            settings.SmoothingSettings.Values[1].UserValue = 0.0;
            settings.SmoothingSettings.Values[1].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000.0;
            settings.SmoothingSettings.Values[2].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[2].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[3].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[3].MaxValueMs = 150.0;
            settings.SmoothingSettings.Values[4].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[4].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[5].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[5].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[6].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[6].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[7].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[7].MaxValueMs = 300.0;
            
            // Built only after the overrides above, since both objects read these settings.
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency);
            
            // The keys resolve to "MotionAlgorithms" and "RunningAverages".
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                { nameof(MotionAlgorithms),     MotionAlgorithms },
                { nameof(MotionSmoothing.RunningAverages), MotionSmoothing.RunningAverages },
            };
            _motionData = new MotionDataEventArgs(HighFreqDataCount);
            
            Publish = settings.PublishDiagnostics;

            // A flag of 1 on the first packet therefore registers as a race start.
            _isRaceOn = 0;
            _isFirstMotionData = true;
        }

        public override void Start()
        {
            BranelorLog.Log.Debug("Starting");
            base.Start();
            BranelorLog.Log.Debug("Done");
        }

        public override void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            base.Stop();
            MotionAlgorithms.Shutdown();
            BranelorLog.Log.Debug("Done");
        }

        protected override void AddMotionData(byte[] buffer, float deltaTimeMs)
        {
            // Taken from the base on every packet and only ever forced to true below.
            _isFirstMotionData = IsFirstMotionData;

            int isRaceOn = BitConverter.ToInt32(buffer, 0); // = 1 when race is on. = 0 when in menus/race stopped …
            // Only a switch to exactly 1 sets the first-sample flag; a switch back to 0 just
            // updates the stored flag.
            if (isRaceOn != _isRaceOn)
            {
                if (isRaceOn == 1)
                {
                    _isFirstMotionData = true;
                }
                _isRaceOn = isRaceOn;
            }

            // Zero-flag packets stop here with no Data event, but any non-zero value goes on.
            if (isRaceOn == 0)
            {
                return;
            }

            // The gear byte at 307 needs at least 308 bytes of buffer, or the read throws.
            float speedMps = BitConverter.ToSingle(buffer, 244); // Meters per second 244
            double surge = BitConverter.ToSingle(buffer, 28);
            double sway = BitConverter.ToSingle(buffer, 20);
            double heave = BitConverter.ToSingle(buffer, 24);
            // The sign of pitch is flipped, but roll is not.
            float pitch = -BitConverter.ToSingle(buffer, 60);
            float roll = BitConverter.ToSingle(buffer, 64);
            float engineRpm = BitConverter.ToSingle(buffer, 16);
            int gear = buffer[307];
            
            // Calculate must follow every Add call, and its outputs are read only afterwards.
            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayAccSI(surge, sway);
            MotionAlgorithms.AddHeaveAccSI(heave);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speedMps);
            MotionAlgorithms.Calculate(deltaTimeMs, _isFirstMotionData);
            
            // The frame time is truncated to a whole number, so 16.9 ms becomes 16.
            _motionData.SetData((ushort)deltaTimeMs, MotionAlgorithms.Heave, MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll, MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, engineRpm, 0, 0);
            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);
            
            PublishDataAndMeasureTime(_motionData, 1);
            // Handlers run after publishing, and only if at least one is attached.
            Data?.Invoke(this, _motionData);
        }

        protected override float GetElapsedTime(byte[] buffer)
        {
            // Multiplies the float at offset 296 by 1000, so 0.25 gives 250.
            return BitConverter.ToSingle(buffer, 296) * 1000.0f;
        }
    }
}
