/*
 * Gates motion inputs at session start and while speed is low: it either exposes the caller's
 * surge, sway, heave and vibration data through its properties or replaces them with zeros and
 * clears three running averages. IsFilter holds on first data and then through RampThresholdMs of
 * fast frames; while slow it passes data for _elapsedThresholdMs before holding. The single-sample
 * and buffered Calculate overloads share this timing state, and IsEnvironmentFilter reports
 * whether the last call held.
 */
using System;

namespace Motion.Signal.Common.Algorithms
{
    public class MotionStartFilter
    {
        /// <summary>
        /// Speeds whose magnitude is below 0.89408 count as stopped.
        /// </summary>
        private const double SpeedThreshold = 2.0 * 0.44704;
        private const double RampThresholdMs = 2000;

        private double _elapsedMs;
        private double _rampTimeMs;
        private bool _isRamp;

        public double[] SurgeArray { get; private set; }
        public double[] SwayArray { get; private set; }

        public double Surge { get; private set; }
        public double Sway { get; private set; }

        public double Heave { get; private set; }

        public double[] RoadVibrations { get; private set; }
        public double[,] RoadVibrationsArray { get; private set; }

        public bool IsEnvironmentFilter { get; private set; }

        private readonly double[] _surgeArray;
        private readonly double[] _swayArray;

        private readonly double[] _roadVibrations;
        private readonly double[,] _roadVibrationsArray;

        private readonly MotionSmoothing _smoothing;
        private readonly double _elapsedThresholdMs;

        public MotionStartFilter(int arraySize, MotionSmoothing smoothing, double stopTimeMs) :
            this(arraySize, smoothing, 3, stopTimeMs)
        {
        }

        /// <summary>
        /// The zero arrays exist only when arraySize &gt; 0, and they are what the buffered path
        /// exposes while holding; suspensionSize is the channel count, 3 through the shorter
        /// constructor.
        /// </summary>
        public MotionStartFilter(int arraySize, MotionSmoothing smoothing, int suspensionSize, double stopTimeMs)
        {
            if (arraySize > 0)
            {
                _surgeArray = new double[arraySize];
                _swayArray = new double[arraySize];
                _roadVibrationsArray = new double[suspensionSize, arraySize];

                for (int i = 0; i < arraySize; ++i)
                {
                    _surgeArray[i] = 0.0;
                    _swayArray[i] = 0.0;
                    for (int j = 0; j < suspensionSize; ++ j)
                        _roadVibrationsArray[j, i] = 0.0;
                }
            }

            _roadVibrations = new double[suspensionSize];
            _smoothing = smoothing;

            for (int i = 0; i < suspensionSize; ++i)
                _roadVibrations[i] = 0.0;

            _elapsedMs = 0;
            _rampTimeMs = 0;
            _isRamp = false;

            _elapsedThresholdMs = stopTimeMs;
        }
        /// <summary>
        /// Buffered overload: when not holding, it exposes the caller's array references directly.
        /// </summary>
        public void Calculate(double speed, double deltaTimeMs, bool isFirstData, double[] surgeArray, double[] swayArray, double heave, double[,] suspension)
        {
            if (IsFilter(speed, deltaTimeMs, isFirstData, true)) return;

            SurgeArray = surgeArray;
            SwayArray = swayArray;
            Heave = heave;
            RoadVibrationsArray = suspension;

            IsEnvironmentFilter = false;
        }

        /// <summary>
        /// Unbuffered holds zero Surge and Sway and expose the internal zero vibration array;
        /// buffered holds expose the zero arrays and leave the scalar Surge and Sway untouched.
        /// </summary>
        private void SetFilter(bool isBuffered)
        {
            Heave = 0.0;

            if (isBuffered)
            {
                SurgeArray = _surgeArray;
                SwayArray = _swayArray;
                RoadVibrationsArray = _roadVibrationsArray;
            }
            else
            {
                Surge = 0.0;
                Sway = 0.0;
                RoadVibrations = _roadVibrations;
            }

            IsEnvironmentFilter = true;
            ClearSmoothing();
        }

        /// <summary>
        /// Trace with a 500 ms stop time and 16 ms frames: first data holds, pins _elapsedMs at 500
        /// and starts the ramp; fast frames then hold until the ramp total passes 2000 ms;
        /// afterwards a fast frame resets _elapsedMs to 0, and a run of slow frames passes 32
        /// frames before _elapsedMs reaches 512 and holding starts.
        /// </summary>
        private bool IsFilter(double speed, double deltaTimeMs, bool isFirstData, bool isBuffered)
        {
            if (isFirstData || (Math.Abs(speed) < SpeedThreshold))
            {
                if (isFirstData && !_isRamp)
                {
                    _isRamp = true;
                    _rampTimeMs = 0;
                }
                else
                {
                    // A slow frame that is not first data ends any ramp; repeated first data keeps
                    // a running ramp without restarting its timer.
                    _isRamp = isFirstData;
                }

                if (isFirstData || (_elapsedMs >= _elapsedThresholdMs))
                {
                    SetFilter(isBuffered);
                    // Pinning _elapsedMs at the threshold keeps every following slow frame held
                    // until a fast frame resets it.
                    _elapsedMs = _elapsedThresholdMs;
                    return true;
                }

                _elapsedMs += deltaTimeMs;
            }
            else
            {
                if (_isRamp)
                {
                    _rampTimeMs += deltaTimeMs;
                    // The frame that pushes the ramp past the threshold is still held.
                    if (_rampTimeMs > RampThresholdMs)
                        _isRamp = false;

                    SetFilter(isBuffered);
                    return true;
                }

                _elapsedMs = 0;
            }

            return false;
        }

        public void Calculate(double speed, double deltaTimeMs, bool isFirstData, double surge, double sway, double heave, double[] suspension)
        {
            if (IsFilter(speed, deltaTimeMs, isFirstData, false)) return;

            Surge = surge;
            Sway = sway;
            Heave = heave;
            RoadVibrations = suspension;

            IsEnvironmentFilter = false;
        }

        /// <summary>
        /// SurgeToShift is not cleared here.
        /// </summary>
        private void ClearSmoothing()
        {
            _smoothing.Clear(SmoothingIndex.SurgeToPitch);
            _smoothing.Clear(SmoothingIndex.SwayToRoll);
            _smoothing.Clear(SmoothingIndex.Heave);
        }
    }
}
