/*
 * Converts each received UDP telemetry packet into platform motion data. AddMotionData gets the
 * packet buffer and reads a race flag. While a race is on, it reads speed, accelerations,
 * orientation, RPM and gear at fixed byte offsets, feeds them to MotionAlgorithms and runs
 * Calculate. The results go into one reused MotionDataEventArgs, which is published and then
 * raised through Data. The constructor rewrites the smoothing settings before building
 * MotionSmoothing and MotionAlgorithms from them, and Stop shuts MotionAlgorithms down after
 * stopping the base.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using BranelorLogger;

namespace Motion.Signal.Forza
{
    public class FH5 : UdpMotion, IMotionSignal
    {
        /// <summary>
        /// Reused for every packet, so each Data handler gets the same object, whose contents the
        /// next packet overwrites.
        /// </summary>
        private readonly MotionDataEventArgs _motionData;
        /// <summary>
        /// Race flag seen on the previous packet, compared with each new flag to detect a race
        /// starting.
        /// </summary>
        private int _isRaceOn;
        /// <summary>
        /// Passed to Calculate as its first-sample flag.
        /// </summary>
        private bool _isFirstMotionData;
        
        /// <summary>
        /// Must match in both uses: it sizes _motionData and sets how many road-vibration samples
        /// AddRoadVibrationsWithFreqBoost fills.
        /// </summary>
        private const int HighFreqDataCount = 3;
        /// <summary>
        /// Fixed rate in Hz that replaces the configured sample rate and is given to
        /// MotionSmoothing and MotionAlgorithms.
        /// </summary>
        private const double GameFrequency = 60.0;

        public event EventHandler<MotionDataEventArgs> Data;
        public IDictionary<string, IAlgorithm> Algorithms { get; set; }
        public MotionSmoothing MotionSmoothing { get; set; }
        public MotionAlgorithms MotionAlgorithms { get; set; }

        public FH5(PlatformSettings settings)
            : base(settings.UdpPort[0])
        {
            // Use a Forza specific sample frequency
            settings.MotionSettings.SampleRateHz = GameFrequency;
            
            // Entries 0 and 1 get a user value of 0 and a 1000–2000 ms range, entry 3 gets 0–150
            // ms, and entries 2 and 4–7 get 0–300 ms.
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
            
            // Must come after the settings writes above, because both objects are built from those
            // settings.
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency);
            
            // nameof keeps only the last identifier, so the keys are "MotionAlgorithms" and
            // "RunningAverages".
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                { nameof(MotionAlgorithms),     MotionAlgorithms },
                { nameof(MotionSmoothing.RunningAverages), MotionSmoothing.RunningAverages },
            };
            _motionData = new MotionDataEventArgs(HighFreqDataCount);
            
            Publish = settings.PublishDiagnostics;

            // Starting at 0 means the first packet with flag 1 counts as a race start.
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
            // Starts from the base flag on each packet; the race check below can only raise it to
            // true.
            _isFirstMotionData = IsFirstMotionData;

            int isRaceOn = BitConverter.ToInt32(buffer, 0); // = 1 when race is on. = 0 when in menus/race stopped …
            // Only a change to exactly 1 forces a fresh start; for flags 0,0,1,1 that happens on
            // the third packet only, while any change updates the stored flag.
            if (isRaceOn != _isRaceOn)
            {
                if (isRaceOn == 1)
                {
                    _isFirstMotionData = true;
                }
                _isRaceOn = isRaceOn;
            }

            // A flag of 0 returns before any algorithm input, publish or Data event; any non-zero
            // flag, not only 1, carries on.
            if (isRaceOn == 0)
            {
                return;
            }
            
            // Offsets are fixed and BitConverter uses machine byte order; the gear byte at 319
            // needs a buffer of at least 320 bytes or the read throws.
            float speedMps = BitConverter.ToSingle(buffer, 256); // Meters per second 256
            double surge = BitConverter.ToSingle(buffer, 28);
            double sway = BitConverter.ToSingle(buffer, 20);
            double heave = BitConverter.ToSingle(buffer, 24);
            // Pitch changes sign here, while roll passes through as read.
            float pitch = -BitConverter.ToSingle(buffer, 60);
            float roll = BitConverter.ToSingle(buffer, 64);
            float engineRpm = BitConverter.ToSingle(buffer, 16);
            int gear = buffer[319];
            
            // All inputs must be added before Calculate, and Heave, Pitch, Roll, the biases and
            // RoadVibrations are read only after it.
            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayAccSI(surge, sway);
            MotionAlgorithms.AddHeaveAccSI(heave);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speedMps);
            MotionAlgorithms.Calculate(deltaTimeMs, _isFirstMotionData);
            
            // The cast drops the fraction, so a 16.67 ms frame is sent as 16.
            _motionData.SetData((ushort)deltaTimeMs, MotionAlgorithms.Heave, MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll, MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, engineRpm, 0, 0);
            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);
            
            PublishDataAndMeasureTime(_motionData, 1);
            // Raised after publishing; with no handler attached, ?. skips the call.
            Data?.Invoke(this, _motionData);
        }

        protected override float GetElapsedTime(byte[] buffer)
        {
            // Scales the float at offset 308 by 1000, so 1.5 becomes 1500.
            return BitConverter.ToSingle(buffer, 308) * 1000.0f;
        }
    }
}
