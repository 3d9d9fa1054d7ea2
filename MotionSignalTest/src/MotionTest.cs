/*
 * Wraps a SignalGenerator behind IMotionSignal. The constructor parses the string options and
 * builds the generator. Start subscribes OnData to the generator's samples and starts it, and Stop
 * shuts it down and unsubscribes. Each sample becomes a MotionDataEventArgs carrying the rounded
 * time step since the previous sample plus heave, pitch and roll, and is raised again through
 * Data.
 */
using BranelorLogger;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using System;
using System.Collections.Generic;

namespace Motion.Signal.Test
{
    public class MotionTest :
        IMotionSignal

    {
        private readonly SignalGenerator _signalGenerator;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }

        private double _prevTimeMs;
        private bool _firstData;
        private ushort _deltaTimeMs = 0;

        private MotionDataEventArgs _motionDataEvent;

        public event EventHandler<MotionDataEventArgs> Data;

        /// <summary>
        /// The form MotionSignalProvider creates (key "MotionTest"): a 0.5 Hz pitch sine of 1 degree,
        /// changed at run time through Algorithms["SignalGenerator"].
        /// </summary>
        public MotionTest(PlatformSettings settings) : this(settings, 0.5, 1, "Sine", "Pitch")
        {
        }

        public MotionTest(PlatformSettings settings, double signalFrequency, double amplitude, string signalType, string controlType)
        {
            // Enum.Parse is case-sensitive here and throws for any name outside SignalType or
            // ControlType, so a bad option string fails construction.
            SignalType parsedSignalType = (SignalType)Enum.Parse(typeof(SignalType), signalType);
            ControlType parsedControlType = (ControlType)Enum.Parse(typeof(ControlType), controlType);
            _signalGenerator = new SignalGenerator(settings, signalFrequency, amplitude, parsedSignalType, parsedControlType);

            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                { nameof(SignalGenerator), _signalGenerator }
            };

            // One args instance is filled through SetData and raised for every sample instead of
            // allocating one per sample.
            _motionDataEvent = new MotionDataEventArgs(1);
        }

        private void OnData(object sender, SignalGeneratorEventArgs e)
        {
            if (!_firstData)
            {
                _firstData = true;
                _prevTimeMs = e.TimeMs;
            }

            // Adding 0.5 before the ushort cast rounds a non-negative delta to the nearest
            // millisecond, e.g. 3.003 ms becomes 3.
            _deltaTimeMs = (ushort)((e.TimeMs - _prevTimeMs) + 0.5);
            _prevTimeMs = e.TimeMs;

            _motionDataEvent.SetData(_deltaTimeMs, e.Heave, e.Pitch, e.Roll, 0, 0, 0, 0, 0);

            Data?.Invoke(this, _motionDataEvent);
        }

        public void Start()
        {
            // Clearing the flag makes the first sample after each Start report a zero delta rather
            // than the gap since the previous run.
            _firstData = false;
            _signalGenerator.Data += OnData;
            _signalGenerator.Start();
        }

        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping.");
            _signalGenerator.Shutdown();
            _signalGenerator.Data -= OnData;
            BranelorLog.Log.Debug("Stopping complete.");
        }
    }
}
