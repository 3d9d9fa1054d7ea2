/*
 * Turns game telemetry received through the UDP base class into motion-platform axis data. Gauge
 * packets only store speed, engine RPM and gear in volatile fields. Motion packets read
 * accelerations and angles, combine them with the latest stored gauge values, run them through
 * MotionAlgorithms, fill one reused event args object, publish it and raise Data. The constructor
 * edits the caller's settings before building the smoothing and algorithm objects from them.
 * Elapsed time comes from a stopwatch that runs only after Start.
 */
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using BranelorLogger;
using System.Diagnostics;

namespace Motion.Signal.BeamNG
{
    public class BeamNG : UdpMotionDualPort, IMotionSignal
    {
        private readonly MotionDataEventArgs _motionData;
        private readonly Stopwatch _elapsedTimeStopWatch;
        /// <summary>
        /// Engine RPM times 1000, truncated to int; 2500.4567 rpm is stored as 2500456 and read
        /// back as 2500.456, so values must stay below about 2,147,483 to fit.
        /// </summary>
        private volatile int _engineRpm3Fpd;
        private volatile int _speedMps3Fpd;
        private volatile int _gear;

        /// <summary>
        /// Used as the sample rate in Hz, and the same 300 also serves as MaxValueMs for several
        /// smoothing entries below.
        /// </summary>
        const double GameFrequency = 300;
        public event EventHandler<MotionDataEventArgs> Data;
        public IDictionary<string, IAlgorithm> Algorithms { get; set; }
        private MotionSmoothing MotionSmoothing { get; set; }
        private MotionAlgorithms MotionAlgorithms { get; set; }

        public BeamNG(PlatformSettings settings) : base(settings.UdpPort)
        {
            _elapsedTimeStopWatch = new Stopwatch();

            // This writes into the caller's settings object, so the change remains visible outside
            // this class.
            settings.MotionSettings.SampleRateHz = GameFrequency;

            // Both bias filters start at UserValue 0, with their millisecond range limited to
            // 1000–2000.
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasPitch].UserValue = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasPitch].MinValueMs = 1000; // 1Hz
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasPitch].MaxValueMs = 2000; // 0.5Hz

            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasRoll].UserValue = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasRoll].MinValueMs = 1000; // 1Hz
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasRoll].MaxValueMs = 2000; // 0.5Hz

            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToPitch].MinValueMs = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToPitch].MaxValueMs = GameFrequency;

            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToShift].MinValueMs = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToShift].MaxValueMs = 150;

            settings.SmoothingSettings.Values[(int)SmoothingIndex.SwayToRoll].MinValueMs = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SwayToRoll].MaxValueMs = GameFrequency;

            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentPitch].MinValueMs = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentPitch].MaxValueMs = GameFrequency;

            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentRoll].MinValueMs = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentRoll].MaxValueMs = GameFrequency;

            settings.SmoothingSettings.Values[(int)SmoothingIndex.Heave].MinValueMs = 0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.Heave].MaxValueMs = GameFrequency;

            // Must follow the settings edits above, because smoothing and algorithms are built
            // from the edited settings.
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);

            // Exposes both algorithm objects under fixed string keys.
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>()
            {
                {"MotionAlgorithms", MotionAlgorithms},
                {"RunningAverages", MotionSmoothing.RunningAverages }
            };

            // One instance is reused for every packet, so Data handlers receive the same object
            // each time and its contents are overwritten by the next packet.
            _motionData = new MotionDataEventArgs((ushort)MotionDataSectionType.BeamNG);

            Publish = settings.PublishDiagnostics;
        }

        public override void Start()
        {
            BranelorLog.Log.Debug("Starting");
            base.Start();
            // Started after base.Start; Stopwatch.Start resumes without resetting, so elapsed time
            // accumulates across Stop/Start cycles.
            _elapsedTimeStopWatch.Start();
            BranelorLog.Log.Debug("Done");
        }

        public override void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            base.Stop();
            // Runs after base.Stop has been called.
            MotionAlgorithms.Shutdown();
            _elapsedTimeStopWatch.Stop();
            BranelorLog.Log.Debug("Done");
        }

        protected override void AddMotionData(byte[] buffer, float deltaTimeMs)
        {
            // Uses the last gauge values stored by AddGaugesData; before any gauge packet arrives
            // they are 0.
            var speedMps = _speedMps3Fpd / 1000d;
            // Floats are read at fixed byte offsets, and roll is sign-inverted before use.
            var surge = BitConverter.ToSingle(buffer, 32);
            var sway = BitConverter.ToSingle(buffer, 28);
            var heave = BitConverter.ToSingle(buffer, 36);
            var pitch = BitConverter.ToSingle(buffer, 56);
            var roll = -BitConverter.ToSingle(buffer, 52);
            var gear = _gear;
            var engineRpm = _engineRpm3Fpd / 1000d;

            // All inputs must be added before Calculate, which derives the axes from them.
            MotionAlgorithms.AddPitchRollRadians(pitch, roll);

            MotionAlgorithms.AddSurgeSwayAccSI(surge, sway);

            MotionAlgorithms.AddHeaveAccSI(heave);

            MotionAlgorithms.AddGear(gear);

            MotionAlgorithms.AddSpeedMps(speedMps);

            // calc axes
            MotionAlgorithms.Calculate(deltaTimeMs, IsFirstMotionData);

            // Update Data
            _motionData.SetData(
                (UInt16)deltaTimeMs,
                MotionAlgorithms.Heave,
                MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias,
                MotionAlgorithms.RollBias,
                engineRpm, 0, 0
                );

            // Add Road Vibrations to section 0
            _motionData.AddRoadVibrations(0, MotionAlgorithms.RoadVibrations);

            // send data
            PublishDataAndMeasureTime(_motionData, 1);

            // Raised after publishing, passing the same shared args object.
            Data?.Invoke(this, _motionData);
        }

        /// <summary>
        /// Ignores the buffer and returns whole milliseconds since Start.
        /// </summary>
        protected override float GetElapsedTime(byte[] buffer)
        {
            return _elapsedTimeStopWatch.ElapsedMilliseconds;
        }

        protected override void AddGaugesData(byte[] buffer)
        {
            // Speed and RPM are floats at offsets 12 and 16, scaled by 1000; gear is the single
            // unsigned byte at offset 10.
            _speedMps3Fpd = (int)(BitConverter.ToSingle(buffer, 12) * 1000);
            _engineRpm3Fpd = (int)(BitConverter.ToSingle(buffer, 16) * 1000);
            _gear = buffer[10];
        }
    }
}
