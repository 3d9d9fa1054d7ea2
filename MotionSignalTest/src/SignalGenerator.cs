/*
 * Produces a test motion signal on a single axis. A high-resolution timer with a period of
 * 1000/333 ≈ 3.003 ms drives OnElapsedTime, which computes pitch, roll and heave and raises Data;
 * the axes other than the control type's stay 0. Calculate runs a small state machine over the
 * shared fields: Stanced switches to Motion and restarts the waveform phase. Motion watches
 * Parameters for run-time edits. Stancing ramps the output toward zero, or toward the new
 * amplitude for Constant, before the edited waveform takes over. Every value is clamped to the
 * platform limit for its axis.
 */
using Motion.Common;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using System;

namespace Motion.Signal.Test
{
    public class SignalGeneratorEventArgs
        : EventArgs
    {
        public SignalGeneratorEventArgs(double time, double pitch, double roll, double heave)
        {
            TimeMs = time;
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
        }

        public double TimeMs { get; }
        public double Pitch { get; }
        public double Roll { get; }
        public double Heave { get; }
    }

    public enum SignalGeneratorState
    {
        Stanced,
        Stancing,
        Motion
    }

    public enum SignalType
    {
        Sine,
        Constant,
        Square
    }

    public enum ControlType
    {
        Pitch,
        Roll,
        Heave
    }

    public class SignalGenerator
        : IAlgorithm
    {
        /// <summary>
        /// Tick period in ms, 1000/333 ≈ 3.003; the ramp step per tick is derived from it.
        /// </summary>
        private readonly float _motionPeriodMs;

        private double _signalFrequency;
        private double _amplitude;
        private SignalType _signalType;
        private ControlType _controltype;

        private readonly HighResolutionTimer _timer;
        private SignalGeneratorState _state;

        private bool _isFirstData;
        private double _dataTimeOffset;
        private double _sineOffset;
        /// <summary>
        /// Ramp speed in output units per second; per tick it moves 0.1 × 3.003 / 1000 ≈ 0.0003.
        /// </summary>
        private readonly double _stancingVelocity = 0.1;

        private readonly double _maxDeltaHeave;
        private readonly double _maxPitch;
        private readonly double _maxRoll;

        /// <summary>
        /// Last value returned by Calculate, after clamping; every ramp starts from here.
        /// </summary>
        private double _previousValue;

        private double _timeMs;

        public event EventHandler<SignalGeneratorEventArgs> Data;


        public IAlgorithmDictionary<string, double> Parameters { get; }

        public SignalGenerator(PlatformSettings settings, double signalFrequency, double amplitude, SignalType signalType, ControlType controlType)
        {
            _maxDeltaHeave = settings.MaxDeltaHeave;
            _maxPitch = settings.MaxPitch;
            _maxRoll = settings.MaxRoll;

            // "Frequency" is 999/3 = 333, the same rate the timer period is built from. The enums
            // are stored as doubles so the whole set fits one editable double dictionary, which
            // CheckForParameterChange reads back.
            Parameters = new AlgorithmParametersDictionary<string, double>
            {
                { "Frequency", 999 / (double)3},
                { "SignalFrequency", signalFrequency},
                { "Amplitude", amplitude},
                { "SignalType", Convert.ToDouble(signalType)},
                { "ControlType", Convert.ToDouble(controlType)}
            };

            _signalFrequency = signalFrequency;
            _amplitude = amplitude;

            _signalType = signalType;
            _controltype = controlType;

            // Starting in Stanced makes the first Calculate enter Motion with the waveform phase
            // anchored at that tick.
            _state = SignalGeneratorState.Stanced;
            _previousValue = 0;

            _motionPeriodMs = (float)(1000.0 / (double)(333));
            _timer = new HighResolutionTimer(_motionPeriodMs);
        }

        private void OnElapsedTime(object sender, HighResolutionTimerElapsedEventArgs eventArgs)
        {
            double timeMs = _timer.ElapsedHiRes();

            if (_isFirstData)
            {
                _dataTimeOffset = timeMs;
                _isFirstData = false;
            }


            _timeMs = timeMs - _dataTimeOffset;


            // Each axis method calls Calculate only when the control type matches it, so one
            // Calculate per tick normally drives the state machine.
            double pitch = CalculatePitch(_timeMs);
            double roll = CalculateRoll(_timeMs);
            double heave = CalculateHeave(_timeMs);

            Data?.Invoke(this, new SignalGeneratorEventArgs(_timeMs, pitch, roll, heave));
        }

        public void Start()
        {
            _timer.Elapsed += OnElapsedTime;
            _timer.Start();
        }

        public void Shutdown()
        {
            _timer.Elapsed -= OnElapsedTime;
            _timer.Stop(true);
        }

        private void CheckForParameterChange()
        {
            // Edits are only adopted in Motion; during a ramp they wait in Parameters.
            if (_state != SignalGeneratorState.Motion)
            {
                return;
            }

            // Enum entries are compared after truncation to int, so a SignalType of 2.0 to 2.9 all
            // mean Square.
            if ((_signalFrequency != Parameters["SignalFrequency"]) ||
                (_amplitude != Parameters["Amplitude"]) ||
                ((int)_signalType != (int)Parameters["SignalType"]) ||
                ((int)_controltype != (int)Parameters["ControlType"]))
            {
                _signalFrequency = Parameters["SignalFrequency"];
                _amplitude = Parameters["Amplitude"];
                _signalType = (SignalType)(int)Parameters["SignalType"];
                _controltype = (ControlType)(int)Parameters["ControlType"];

                // Stancing makes Calculate ramp away from the old waveform instead of jumping to
                // the new one.
                _state = SignalGeneratorState.Stancing;
            }
        }

        private double CalculateValueForTarget(double target)
        {
            double newValue = target;

            // Moves one fixed step toward target from _previousValue; if already equal, target
            // comes back unchanged.
            if (_previousValue > target)
            {
                newValue = _previousValue - (_stancingVelocity * (double)_motionPeriodMs / 1000);
            }
            else if (_previousValue < target)
            {
                newValue = _previousValue + (_stancingVelocity * (double)_motionPeriodMs / 1000);
            }

            // The ±0.01 window is wider than the ~0.0003 step, so a ramp lands in it and snaps
            // onto target; going from 1 to 0 takes about 0.99 / 0.1 ≈ 9.9 s.
            if (newValue >= (target - 0.01) && newValue <= (target + 0.01))
            {
                newValue = target;
                // Reaching zero ends the ramp: the next Calculate sees Stanced, returns to Motion
                // and restarts the edited waveform from phase zero.
                if (target == 0)
                {
                    _state = SignalGeneratorState.Stanced;
                }
            }

            return newValue;
        }

        private double CalculatePitch(double timeMs)
        {
            double pitch = 0;

            if (_controltype == ControlType.Pitch)
            {
                pitch = Calculate(timeMs, _maxPitch);
            }

            return pitch;
        }

        private double CalculateRoll(double timeMs)
        {
            double roll = 0;

            if (_controltype == ControlType.Roll)
            {
                roll = Calculate(timeMs, _maxRoll);
            }
            return roll;
        }

        private double CalculateHeave(double timeMs)
        {
            double heave = 0;

            if (_controltype == ControlType.Heave)
            {
                heave = Calculate(timeMs, _maxDeltaHeave);
            }

            return heave;
        }


        private double Calculate(double timeMs, double max)
        {
            // Anchoring the waveform time here makes a sine start at 0 after start-up or after a
            // ramp to zero.
            if (_state == SignalGeneratorState.Stanced)
            {
                _state = SignalGeneratorState.Motion;
                _sineOffset = timeMs;
            }

            if (_state == SignalGeneratorState.Motion)
            {
                CheckForParameterChange();
            }

            double value;
            if (_state == SignalGeneratorState.Stancing)
            {
                // Constant skips the ramp to zero: it returns to Motion at once, and the final
                // else branch keeps ramping from the previous value straight to the new amplitude.
                if (_signalType == SignalType.Constant)
                {
                    _state = SignalGeneratorState.Motion;
                    value = CalculateValueForTarget(_amplitude);
                }
                else
                {
                    value = CalculateValueForTarget(0);
                }
            }
            else if (_signalType == SignalType.Sine)
            {
                double pTTime = (timeMs - _sineOffset) / 1000;
                value = Math.Sin(2 * Math.PI * _signalFrequency * pTTime) * _amplitude;
            }
            else if (_signalType == SignalType.Square)
            {
                double pTTime = (timeMs - _sineOffset) / 1000;
                double tempValue = Math.Sin(2 * Math.PI * _signalFrequency * pTTime) * _amplitude;
                // A sine of exactly 0, as on the first tick where pTTime is 0, gives -_amplitude.
                if (tempValue > 0)
                {
                    tempValue = _amplitude;
                }
                else
                {
                    tempValue = -_amplitude;
                }
                value = tempValue;
            }
            else
            {
                // Constant in Motion ramps toward the amplitude; once there,
                // CalculateValueForTarget keeps returning it.
                value = CalculateValueForTarget(_amplitude);
            }

            if (Math.Abs(value) > max)
            {
                // Keeps the sign and caps the magnitude, e.g. -15 with max 10 becomes -10.
                value = (value / Math.Abs(value)) * max;
            }

            // Stored after clamping, so a later ramp starts from the value that was actually
            // output.
            _previousValue = value;

            return value;
        }
    }
}
