/*
 * Turns iRacing telemetry into motion data. The constructor writes sample rates and smoothing
 * limits into the given settings, then builds the smoothing and algorithm objects from them. Start
 * subscribes to the memory-map reader and starts it. Each RawData event is pushed through
 * MotionAlgorithms and re-raised as Data, on the reader's telemetry thread. One
 * MotionDataEventArgs instance is reused for every event, so subscribers see it overwritten on the
 * next tick.
 */
namespace Motion.Signal.iRacing
{
    using System;
    using System.Collections.Generic;

    using Common;
    using Common.Algorithms;
    using Common.DataStream;

    public class iRacing : IMotionSignal
    {
        private MotionSignalPublisher _publisher;
        private readonly iRacingMemoryMap _memoryMap;
        private readonly MotionDataEventArgs _motionData;

        /// <summary>
        /// Ticks are turned into time at 60 Hz: PeriodMs is 1000 / 60, about 16.67 ms per tick.
        /// </summary>
        private const double GameFrequency = 60;
        private const double PeriodMs = 1000 / GameFrequency;
        private const double GameFrequencyHigh = 360;

        public event EventHandler<MotionDataEventArgs> Data;

        public bool Publish { get; set; }
        public IDictionary<string, IAlgorithm> Algorithms { get; set; }
        private MotionSmoothing MotionSmoothing { get; set; }
        private MotionAlgorithms MotionAlgorithms { get; set; }

        public iRacing(PlatformSettings settings)
        {
            _memoryMap = new iRacingMemoryMap();
            _motionData = new MotionDataEventArgs(HighFreqDataCount);

            // Eight rates, one per labelled channel: roll, surge and sway use 360 Hz and the rest
            // use 60 Hz.
            double[] default_frequency =
            {
                GameFrequency,      // HEAVE
                GameFrequency,      // PITCH
                GameFrequencyHigh,  // ROLL
                GameFrequencyHigh,  // SURGE
                GameFrequencyHigh,  // SWAY
                GameFrequency,      // SUSPENSION
                GameFrequency,      // TRACTION
                GameFrequency,      // BRAKING
            };

            // Intialize some default values.
            settings.MotionSettings.SampleRateHz = GameFrequency;
            // Sample rates and smoothing limits are written before MotionSmoothing and
            // MotionAlgorithms are constructed from settings, so those objects are built with
            // these values.
            settings.MotionSettings.VibrationsSampleRateHz = GameFrequencyHigh;

            //!! It is not recommended to smooth the heave and pitch from the game.
            settings.SmoothingSettings.Values[0].UserValue = 0;
            settings.SmoothingSettings.Values[0].MinValueMs = 1000;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000;

            settings.SmoothingSettings.Values[1].UserValue = 0;
            settings.SmoothingSettings.Values[1].MinValueMs = 1000;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000;

            // Roll
            settings.SmoothingSettings.Values[2].MinValueMs = 0;
            settings.SmoothingSettings.Values[2].MaxValueMs = 350;

            // Surge
            settings.SmoothingSettings.Values[3].MinValueMs = 0;
            settings.SmoothingSettings.Values[3].MaxValueMs = 150;

            // Sway
            settings.SmoothingSettings.Values[4].MinValueMs = 0;
            settings.SmoothingSettings.Values[4].MaxValueMs = 350;

            // Suspension travel
            settings.SmoothingSettings.Values[5].MinValueMs = 0;
            settings.SmoothingSettings.Values[5].MaxValueMs = 300;

            // Wheel velocity
            settings.SmoothingSettings.Values[6].MinValueMs = 0;
            settings.SmoothingSettings.Values[6].MaxValueMs = 300;

            // Slip
            settings.SmoothingSettings.Values[7].MinValueMs = 0;
            settings.SmoothingSettings.Values[7].MaxValueMs = 300;

            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, default_frequency);
            // Must follow MotionSmoothing because it receives that instance.
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequencyHigh, HighFreqDataCount);

            // Algorithms.
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                {"MotionAlgorithms", MotionAlgorithms},
                {"MotionSmoothing", MotionSmoothing.RunningAverages}
            };

            Publish = settings.PublishDiagnostics;
        }

        /// <summary>
        /// A publisher is created on the first Start with Publish set and reused after that. The
        /// handler is attached before the reader starts, so the first tick is not missed.
        /// </summary>
        public void Start()
        {
            if (Publish)
            {
                _publisher ??= new MotionSignalPublisher();
                _publisher.Start();
            }

            _memoryMap.RawData += OnRawData;
            _memoryMap.Start();
        }

        /// <summary>
        /// The reader is stopped first, which waits up to three seconds for its thread. Only then
        /// is the handler detached, and MotionAlgorithms.Shutdown runs last.
        /// </summary>
        public void Stop()
        {
            if (Publish)
            {
                _publisher.Stop();
            }

            _memoryMap.Stop();
            _memoryMap.RawData -= OnRawData;

            MotionAlgorithms.Shutdown();
        }

        /// <summary>
        /// Called on the telemetry thread for each tick read while the car is on track.
        /// </summary>
        private void OnRawData(object sender, RawDataEventArgs e)
        {
            // For example, a jump of 3 ticks gives 3 × 16.67 = 50 ms. SetData receives this cast
            // to ushort, so a single tick's 16.67 ms becomes 16.
            var elapsedMilliseconds = e.TickIncrement * PeriodMs;

            // Pitch and roll are passed with their signs flipped.
            MotionAlgorithms.AddPitchRollRadians(e.PitchInverted, e.RollInverted);
            MotionAlgorithms.AddSurgeSwayArrays(e.SurgeDouble, e.SwayDouble);

            //!! iRacing provides heave acceleration in m/s².
            MotionAlgorithms.AddHeaveAccSI(e.Heave);

            MotionAlgorithms.AddGear(e.Gear);

            MotionAlgorithms.AddSpeedMps(e.Speed);
            MotionAlgorithms.AddBufferedRoadVibrations(e.RoadVibrations);
            // All of this tick's inputs are added before CalculateWithBuffer. IsFirstMotionData is
            // still true for the first published tick after a (re)connect or after an off-track
            // tick, because the reader clears it only after this handler returns.
            MotionAlgorithms.CalculateWithBuffer(elapsedMilliseconds, _motionData,
                _memoryMap.IsFirstMotionData);

            // Results are read back from MotionAlgorithms after the calculation, and the last two
            // arguments are always 0.
            _motionData.SetData(
                (ushort) elapsedMilliseconds,
                MotionAlgorithms.Heave,
                MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias,
                MotionAlgorithms.RollBias,
                e.EngineRpm,
                0,
                0
            );

            if (Publish)
            {
                _publisher.AddMotionData(_motionData, e.TickIncrement);
            }

            // Tick can be repeated 2 subsequent times or more so the correct elapsed must be reported.
            _motionData.ProcessingTimeMs = _memoryMap.ProcessingTimeMs;
            // The reader restarts its stopwatch when it detects a tick, so ProcessingTimeMs covers
            // reading and processing this tick up to this point.
            Data?.Invoke(this, _motionData);
        }

        /// <summary>
        ///     Number of custom data (high frequency)
        ///     HEAVE, ROLL, SURGE, SWAY, SUSPENSION and VIBRATIONS.
        /// </summary>
        private const ushort HighFreqDataCount = 6;
    }
}
