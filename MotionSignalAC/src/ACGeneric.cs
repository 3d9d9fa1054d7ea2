/*
 * Reads physics samples from a named memory-mapped view, turns values at fixed byte offsets into
 * motion inputs, runs them through the motion algorithms and publishes the result. The base class
 * hands each buffer to AddMotionData and gets sample IDs from GetId; the derived adapter only
 * supplies the sample rate. The constructor writes the sample rate and smoothing bounds into the
 * shared settings before building the smoothing and algorithm objects that read them. One
 * MotionDataEventArgs instance is refilled for each sample and passed both to publishing and to
 * Data subscribers.
 */
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using static BranelorLogger.BranelorLog;

namespace Motion.Signal.AC
{
    /// <summary>
    ///     Shared base for the AC and ACC adapters.
    ///     Reads the physics shared memory file; the sample rate is given by the derived adapter.
    /// </summary>
    public class ACGeneric : MemoryMappedMotion, IMotionSignal
    {
        private readonly MotionDataEventArgs _motionData;
        private readonly double _periodMs;
        private const string MmfName = @"Local\acpmf_physics";
        private const int MmfViewSize = 568;
        /// <summary>
        /// Equals 1/3.6, so 100 km/h becomes about 27.78 m/s.
        /// </summary>
        private const double KphToMpsFactor = 0.27777778;

        public event EventHandler<MotionDataEventArgs>? Data;

        public IDictionary<string, IAlgorithm>? Algorithms { get; set; }
        private MotionSmoothing MotionSmoothing { get; set; }
        private MotionAlgorithms MotionAlgorithms { get; set; }

        public ACGeneric(PlatformSettings settings, double gameFrequency)
            : base(MmfName, MmfViewSize)
        {
            // Set update frequency here - the rest are equal in all games
            settings.MotionSettings.SampleRateHz = gameFrequency;
            // Milliseconds per sample, for example 400 Hz gives 2.5 ms.
            _periodMs = 1.0 / gameFrequency * 1000.0;
            settings.SmoothingSettings.Values[0].UserValue = 0.0;
            settings.SmoothingSettings.Values[0].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000.0;
            settings.SmoothingSettings.Values[1].UserValue = 0.0;
            settings.SmoothingSettings.Values[1].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000.0;
            settings.SmoothingSettings.Values[2].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[2].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[3].MinValueMs = 50.0;
            settings.SmoothingSettings.Values[3].MaxValueMs = 150.0;
            settings.SmoothingSettings.Values[4].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[4].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[5].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[5].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[6].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[6].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[7].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[7].MaxValueMs = 300.0;

            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, gameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, gameFrequency, 0);
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
                { { "MotionAlgorithms", MotionAlgorithms }, { "RunningAverages", MotionSmoothing.RunningAverages } };
            _motionData = new MotionDataEventArgs(1);
            Publish = settings.PublishDiagnostics;
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Stop()
        {
            Log.Debug("Stopping");
            base.Stop();

            // The algorithms are shut down only after the base Stop has returned.
            MotionAlgorithms.Shutdown();
            Log.Debug("Done");
        }

        protected override void AddMotionData(byte[] buffer, int idIncrement)
        {
            // Time comes from the sample ID step and the period: a step of 10 at 400 Hz gives 25
            // ms.
            var timestampMs = idIncrement * _periodMs;

            // Offsets are 4-byte field indices: speed is field 7 (byte 28), and the G-forces are
            // fields 11 to 13 as sway, heave and surge.
            var speedKph = BitConverter.ToSingle(buffer, 4 * 7);
            var surgeG = BitConverter.ToSingle(buffer, 4 * 13);
            var swayG = BitConverter.ToSingle(buffer, 4 * 11);
            var heaveG = BitConverter.ToSingle(buffer, 4 * 12);

            var speedMps = speedKph * KphToMpsFactor;

            double surge = surgeG;
            // Sway is the only input whose sign is flipped before it reaches the algorithms.
            double sway = -swayG;
            double heave = heaveG;

            var pitch = BitConverter.ToSingle(buffer, 4 * 53);
            var roll = BitConverter.ToSingle(buffer, 4 * 54);

            // Gear (byte 16) and RPM (field 5) are read as integers, not floats.
            var gear = BitConverter.ToInt32(buffer, 16);
            double engineRpm = BitConverter.ToInt32(buffer, 4 * 5);
            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayGForces(surge, sway);
            MotionAlgorithms.AddHeaveGForce(heave);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speedMps);
            // Calculate runs after every Add call for this sample, and the Heave, Pitch and Roll
            // outputs are read only after it.
            MotionAlgorithms.Calculate(timestampMs, IsFirstMotionData);


            _motionData.SetData((ushort)timestampMs, MotionAlgorithms.Heave, MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll, MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, engineRpm,
                0.0, 0);

            _motionData.AddRoadVibrations(0, MotionAlgorithms.RoadVibrations);
            PublishDataAndMeasureTime(_motionData, idIncrement);

            // Subscribers receive the same reused instance, which is overwritten by the next
            // sample.
            Data?.Invoke(this, _motionData);
        }

        protected override int GetId(byte[] buffer)
        {
            // The sample ID is the first 32-bit integer in the buffer.
            return BitConverter.ToInt32(buffer, 0);
        }
    }
}
