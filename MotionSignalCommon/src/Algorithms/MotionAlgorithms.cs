/*
 * Turns per-frame game motion data into platform pitch, roll, heave and road-vibration outputs by
 * driving a MotionCalculator. Callers store inputs through the Add methods, which keep each value
 * in both unit systems. They then call Calculate for one sample or CalculateWithBuffer for a block
 * of _arraySize vibration samples. Both paths gate the inputs through the shared
 * MotionStartFilter, feed the three vibration channels, smooth surge and sway, split pitch and
 * roll through the bias filters, and end with one MotionCalculator.Calculate call. Results are
 * read back through the Pitch, Roll, Heave and RoadVibrations properties, and changes to
 * Parameters are routed to the calculator or a bias filter by OnParameterChanged.
 */
using System;
using System.Collections.Generic;

using Motion.Signal.AlgorithmsWrapper;

namespace Motion.Signal.Common.Algorithms
{
    public class MotionAlgorithms : IAlgorithm
    {
        #region Constants

        /// <summary>
        /// Slot indices into _pitchValues and _rollValues; slots 0 to 2 mean the same thing in both
        /// arrays.
        /// </summary>
        private const int PitchRollEnvironment = 0;
        private const int PitchRollBias = 1;
        private const int PitchRollDriver = 2;

        /// <summary>
        /// Pitch slots 3 to 5 exist only in _pitchValues; RollEnvironmentRaw can reuse 3 because it
        /// indexes the separate roll array, where it repeats the environment value from slot 0.
        /// </summary>
        private const int PitchDriverBrakes = 3;
        private const int PitchDriverShift = 4;
        private const int RollEnvironmentRaw = 3;
        private const int PitchEnvironmentRaw = 5;

        /// <summary>
        /// Heave slot chosen by _isCarHeave; only the chosen slot is ever written, so the other
        /// keeps its initial zero.
        /// </summary>
        private const int HeaveCar = 0;
        private const int HeaveFlight = 1;

        /// <summary>
        /// Channel indices shared by _roadVibrationsData, the start filter's vibration arrays and
        /// AddDataRoad.
        /// </summary>
        private const int HighFreqPitchIndex = 0;
        private const int HighFreqRollIndex = 1;
        private const int HighFreqHeaveIndex = 2;

        /// <summary>
        /// Divides SI accelerations into g and multiplies back; 9.80665 m/s² in SI is exactly 1 g.
        /// </summary>
        public const double StandardGravity = 9.80665;

        private const double RadiansToDegreesFactor = 180.0 / Math.PI;
        private const double DegreesToRadiansFactor = Math.PI / 180.0;

        /// <summary>
        /// Wheelbase and track arrive in inches and are halved into meters for the road-vibration
        /// scaling.
        /// </summary>
        private const double InchesToMeters = 0.0254;
        /// <summary>
        /// Used by FlightHeave: 0.1 m of calculator heave reads as about 3.937 inches.
        /// </summary>
        private const double MetersToInches = 39.3701;

        /// <summary>
        /// Three vibration channels: pitch, roll and heave.
        /// </summary>
        private const int NumberOfData = 3;

        #endregion

        #region Members

        /// <summary>
        /// Created in InitializeCalculator; every output property reads from it, so it must exist
        /// before any property read or Calculate call.
        /// </summary>
        private MotionCalculator _motionCalculator;

        /// <summary>
        /// Maps each tunable parameter key to the calibration indices it edits; read when seeding
        /// Parameters and when routing changes in OnParameterChanged.
        /// </summary>
        private readonly IDictionary<string, MotionAlgorithmsParameterMap> _parameterMap;

        /// <summary>
        /// Calculator inputs sized in InitializeMotionData and refilled by
        /// CalculatePitchAndRollHeave before each MotionCalculator.Calculate call.
        /// </summary>
        private double[] _pitchValues;
        private double[] _rollValues;
        private double[] _heaveValues;

        /// <summary>
        /// Pitch and roll kept in both units: radians feed the vibration channels, degrees feed the
        /// bias filters.
        /// </summary>
        private double _pitchRadians;
        private double _rollRadians;
        private double _pitchDegrees;
        private double _rollDegrees;
        /// <summary>
        /// _surge and _sway hold the g input from the Add methods until Calculate replaces them
        /// with smoothed values, so each frame needs fresh input before Calculate runs; _surgeShift
        /// only ever holds a smoothed value.
        /// </summary>
        private double _surge;
        private double _surgeShift;
        private double _sway;

        /// <summary>
        /// Buffered surge and sway blocks from AddSurgeSwayArrays, read by CalculateWithBuffer;
        /// null until then.
        /// </summary>
        private double[] _surgeArray;
        private double[] _swayArray;

        /// <summary>
        /// Fixed at construction; car heave is handed to the start filter in g, flight heave in
        /// m/s².
        /// </summary>
        private bool _isCarHeave;
        private double _heaveSI;
        private double _heaveGForce;
        private double _heave;

        private int _currentGear;
        private double _speedMps;

        /// <summary>
        /// Samples per buffered block; CalculateWithBuffer loops this many times, and the start
        /// filter sizes its zero arrays from it.
        /// </summary>
        private int _arraySize;
        /// <summary>
        /// Spacing between buffered vibration samples in milliseconds, derived from the vibration
        /// sample rate.
        /// </summary>
        private double _bufferedPeriodMs;

        private MotionSmoothing _smoothing;
        private readonly MotionStartFilter _startFilter;

        /// <summary>
        /// 0 on first data, 1 while the start filter holds the motion, 2 otherwise; passed
        /// unchanged to MotionCalculator.Calculate.
        /// </summary>
        private int _biasMode;

        private readonly BiasFilter _pitchBiasFilter;
        private readonly BiasFilter _rollBiasFilter;

        /// <summary>
        /// Parameter keys whose changes also set MaxDelta on the matching bias filter.
        /// </summary>
        private readonly string _pitchBiasHardKey;
        private readonly string _rollBiasHardKey;

        /// <summary>
        /// Half of wheelbase and half of track in meters, used to scale road-vibration slots 1 and
        /// 3.
        /// </summary>
        private readonly double _halfRigLengthMeters;
        private readonly double _halfRigWidthMeters;

        /// <summary>
        /// _roadVibrationsBuffered is a [channel, sample] block from AddBufferedRoadVibrations;
        /// _roadVibrationsData is refilled each Calculate to hand the current radians and SI heave
        /// to the start filter.
        /// </summary>
        private double[,] _roadVibrationsBuffered;
        private readonly double[] _roadVibrationsData;
        private readonly RoadVibrations _roadVibrations;
        #endregion

        #region Properties

        /// <summary>
        /// Tunable values keyed by string, seeded by InitializeFactors; its ParameterChanged events
        /// are handled by OnParameterChanged.
        /// </summary>
        public IAlgorithmDictionary<string, double> Parameters { get; }

        public double Pitch
        {
            get { return _motionCalculator.Pitch; }
        }

        /// <summary>
        /// Bias part of pitch as split by the pitch bias filter during the last calculation.
        /// </summary>
        public double PitchBias
        {
            get { return _pitchValues[PitchRollBias]; }
        }

        public double Roll
        {
            get { return _motionCalculator.Roll; }
        }

        public double RollBias
        {
            get { return _rollValues[PitchRollBias]; }
        }

        public double Heave
        {
            get { return _motionCalculator.Heave; }
        }

        /// <summary>
        /// Same value as Heave, converted from meters to inches.
        /// </summary>
        public double FlightHeave
        {
            get { return _motionCalculator.Heave * MetersToInches; }
        }

        public short[] RoadVibrations
        {
            get
            {
                // Slots 1 and 3 are multiplied by half the wheelbase and half the track in meters,
                // and adding 0.5 before the short cast truncates toward zero, so 12.7 gives 13
                // while -12.7 gives -12. The scaled values are written into the array the
                // calculator returns, and CalculateWithBuffer reads this property once per sample.
                _motionCalculator.RoadVibrations[1] = (short)(_motionCalculator.RoadVibrations[1] * _halfRigLengthMeters + 0.5);
                _motionCalculator.RoadVibrations[3] = (short)(_motionCalculator.RoadVibrations[3] * _halfRigWidthMeters + 0.5);
                return _motionCalculator.RoadVibrations;
            }
        }
        #endregion

        #region Construction

        /// <summary>
        /// _parameterMap must be set before InitializeFactors iterates it, and InitializeCalculator
        /// must run before InitializeVibrations, which configures the calculator it creates. An
        /// arraySize of 0 prepares only the single-sample path.
        /// </summary>
        public MotionAlgorithms(PlatformSettings settings, MotionSmoothing smoothing, double gameFrequencyHz, int arraySize = 0)
        {
            _smoothing = smoothing;

            Parameters = new AlgorithmParametersDictionary<string, double>();
            Parameters.ParameterChanged += OnParameterChanged;

            _parameterMap = settings.MotionSettings.ParameterMap;
            InitializeFactors(settings);

            InitializeCalculator(settings);

            InitializeMotionData(settings);

            InitializeVibrations(settings);

            _pitchBiasFilter = new BiasFilter(smoothing, SmoothingIndex.EnvironmentPitch, SmoothingIndex.BiasPitch, settings, FreedomIndex.Pitch);
            _rollBiasFilter = new BiasFilter(smoothing, SmoothingIndex.EnvironmentRoll, SmoothingIndex.BiasRoll, settings, FreedomIndex.Roll);

            // Built from the index triples (0, 0, 1) and (1, 0, 1) and compared with changed keys
            // in OnParameterChanged, so editing those calibration cells also updates the bias
            // filters.
            _pitchBiasHardKey = MotionSettings.GenerateParameterKey(PitchRollEnvironment, 0, 1);
            _rollBiasHardKey = MotionSettings.GenerateParameterKey(PitchRollBias, 0, 1);

            // Example: a 100 inch wheelbase gives 100 * 0.0254 / 2 = 1.27 m.
            _halfRigLengthMeters = settings.Wheelbase * InchesToMeters / 2;
            _halfRigWidthMeters = settings.Track * InchesToMeters / 2;

            _pitchRadians = 0.0;
            _rollRadians = 0.0;
            _pitchDegrees = 0.0;
            _rollDegrees = 0.0;
            _surge = 0.0;
            _surgeShift = 0.0;
            _sway = 0.0;

            _surgeArray = null;
            _swayArray = null;

            _isCarHeave = settings.MotionSettings.IsCarHeave;
            _heaveSI = 0;
            _heaveGForce = 0;

            _heave = 0;

            _currentGear = 0;
            _speedMps = 0.0;

            _roadVibrationsBuffered = null;
            _roadVibrationsData = new double[NumberOfData];
            _roadVibrations = new RoadVibrations(gameFrequencyHz, NumberOfData);

            // Shares the smoothing instance so that a held start can clear its running averages.
            _startFilter = new MotionStartFilter(arraySize, smoothing, settings.MotionSettings.SpawnFilterTriggerMs);
            _arraySize = arraySize;

            // Period of one vibration sample: 1000 Hz gives 1 ms, 500 Hz gives 2 ms.
            _bufferedPeriodMs = 1.0 / settings.MotionSettings.VibrationsSampleRateHz * 1000.0;
        }

        /// <summary>
        /// Detaches the ParameterChanged handler when the object is finalized.
        /// </summary>
        ~MotionAlgorithms()
        {
            Parameters.ParameterChanged -= OnParameterChanged;
        }

        #endregion

        private void InitializeMotionData(PlatformSettings settings)
        {
            // Pitch and roll arrays get one slot more than their calibration counts and heave
            // exactly its count; CalculatePitchAndRollHeave writes pitch slots 0 to 5 and roll
            // slots 0 to 3, so those counts must be at least 5 and 3, and flight heave needs a
            // count of at least 2.
            int count = settings.MotionSettings.MotionCalibrations[PitchRollEnvironment].NumberOfMotions;
            _pitchValues = new double[count + 1];

            count = settings.MotionSettings.MotionCalibrations[PitchRollBias].NumberOfMotions;
            _rollValues = new double[count + 1];

            count = settings.MotionSettings.MotionCalibrations[2].NumberOfMotions;
            _heaveValues = new double[count];
        }

        /// <summary>
        /// Copies the bias-filter split and the smoothed surge and sway into the calculator input
        /// slots; it must run after surge and sway are smoothed, because the driver slots take
        /// those values.
        /// </summary>
        private void CalculatePitchAndRollHeave()
        {
            // pitch
            _pitchBiasFilter.Calculate(_pitchDegrees, _startFilter.IsEnvironmentFilter);

            // The environment value fills both slot 0 and the raw slot, and the smoothed surge
            // fills both the driver and brakes slots.
            _pitchValues[PitchRollEnvironment] = _pitchBiasFilter.EnvironmentValue;
            _pitchValues[PitchRollBias] = _pitchBiasFilter.BiasValue;
            _pitchValues[PitchRollDriver] = _surge;
            _pitchValues[PitchDriverBrakes] = _surge;
            _pitchValues[PitchDriverShift] = _surgeShift;
            _pitchValues[PitchEnvironmentRaw] = _pitchBiasFilter.EnvironmentValue;

            // roll
            _rollBiasFilter.Calculate(_rollDegrees, _startFilter.IsEnvironmentFilter);

            _rollValues[PitchRollEnvironment] = _rollBiasFilter.EnvironmentValue;
            _rollValues[PitchRollBias] = _rollBiasFilter.BiasValue;
            _rollValues[PitchRollDriver] = _sway;
            _rollValues[RollEnvironmentRaw] = _rollBiasFilter.EnvironmentValue;

            // heave
            _heave = _smoothing.Calculate(SmoothingIndex.Heave, _startFilter.Heave);

            // The smoothed heave goes to the car or the flight slot only.
            if (_isCarHeave)
            {
                _heaveValues[HeaveCar] = _heave;
            }
            else
            {
                _heaveValues[HeaveFlight] = _heave;
            }
        }

        /// <summary>
        /// Reads IsEnvironmentFilter, so it reflects the start filter's decision for the current
        /// frame only after that filter has run.
        /// </summary>
        private void CalculateBiasMode(bool isFirstData)
        {
            if (isFirstData)
            {
                _biasMode = 0;
            }
            else
            {
                _biasMode = _startFilter.IsEnvironmentFilter ? 1 : 2;
            }
        }

        /// <summary>
        /// Single-sample path: the Add methods must have stored this frame's inputs first. The
        /// start filter either passes them through or substitutes zeros, and every later step reads
        /// its outputs rather than the raw fields.
        /// </summary>
        public void Calculate(double deltaTimeMs, bool isFirstData)
        {
            // Raw pitch and roll in radians and heave in m/s² form the vibration input, whatever
            // the car or flight heave mode.
            _roadVibrationsData[HighFreqPitchIndex] = _pitchRadians;
            _roadVibrationsData[HighFreqRollIndex] = _rollRadians;
            _roadVibrationsData[HighFreqHeaveIndex] = _heaveSI;

            // Car heave is handed over in g and flight heave in m/s²; _heave is overwritten with
            // the smoothed value later in this call.
            _heave = _isCarHeave ? _heaveGForce : _heaveSI;
            _startFilter.Calculate(_speedMps, deltaTimeMs, isFirstData, _surge, _sway, _heave, _roadVibrationsData);

            // Pitch and roll vibration samples are derived from the gated angle positions, while
            // gated heave is fed unchanged.
            double[] data = _roadVibrations.CalculateFromPositions(deltaTimeMs,
                                                                    _startFilter.RoadVibrations[HighFreqPitchIndex],
                                                                    _startFilter.RoadVibrations[HighFreqRollIndex]);

            AddDataRoad(HighFreqPitchIndex, deltaTimeMs, data[HighFreqPitchIndex]);
            AddDataRoad(HighFreqRollIndex, deltaTimeMs, data[HighFreqRollIndex]);
            AddDataRoad(HighFreqHeaveIndex, deltaTimeMs, _startFilter.RoadVibrations[HighFreqHeaveIndex]);

            // Runs after all three channels have been added for this sample.
            CalculateRoad();

            // Smoothed from the start filter's surge and sway, which are zero while it holds;
            // SurgeToShift keeps its own running average of the same surge.
            _surge = _smoothing.Calculate(SmoothingIndex.SurgeToPitch, _startFilter.Surge);
            _surgeShift = _smoothing.Calculate(SmoothingIndex.SurgeToShift, _startFilter.Surge);
            _sway = _smoothing.Calculate(SmoothingIndex.SwayToRoll, _startFilter.Sway);

            // Bias mode must follow the start filter and the pitch, roll and heave split, all of
            // which the final calculator call consumes.
            CalculatePitchAndRollHeave();
            CalculateBiasMode(isFirstData);

            _motionCalculator.Calculate(_biasMode, _pitchValues, _rollValues, _heaveValues, _currentGear);
        }

        /// <summary>
        /// Block path for _arraySize samples; AddSurgeSwayArrays and AddBufferedRoadVibrations must
        /// run first, with arrays holding at least _arraySize samples and three channels. Heave is
        /// always the g value here regardless of _isCarHeave, and vibration samples are spaced
        /// _bufferedPeriodMs apart rather than deltaTimeMs.
        /// </summary>
        public void CalculateWithBuffer(double deltaTimeMs, MotionDataEventArgs motionData, bool isFirstData = false)
        {
            _startFilter.Calculate(_speedMps, deltaTimeMs, isFirstData, _surgeArray, _swayArray, _heaveGForce, _roadVibrationsBuffered);

            for (int i = 0; i < _arraySize; ++i)
            {
                // Each sample goes through the vibration pipeline on its own, and its scaled
                // RoadVibrations output is stored at position i of motionData.
                double[] data = _roadVibrations.Calculate(_bufferedPeriodMs,
                                                        _startFilter.RoadVibrationsArray[HighFreqPitchIndex, i],
                                                        _startFilter.RoadVibrationsArray[HighFreqRollIndex, i]);

                AddDataRoad(HighFreqPitchIndex, _bufferedPeriodMs, data[HighFreqPitchIndex]);
                AddDataRoad(HighFreqRollIndex, _bufferedPeriodMs, data[HighFreqRollIndex]);
                AddDataRoad(HighFreqHeaveIndex, _bufferedPeriodMs, _startFilter.RoadVibrationsArray[HighFreqHeaveIndex, i]);

                CalculateRoad();

                motionData.AddRoadVibrations(i, RoadVibrations);
            }

            // Motion channels are updated once per block from the whole arrays, after the
            // vibration loop.
            _surge = _smoothing.Calculate(SmoothingIndex.SurgeToPitch, _startFilter.SurgeArray);
            _surgeShift = _smoothing.Calculate(SmoothingIndex.SurgeToShift, _startFilter.SurgeArray);
            _sway = _smoothing.Calculate(SmoothingIndex.SwayToRoll, _startFilter.SwayArray);

            CalculatePitchAndRollHeave();
            CalculateBiasMode(isFirstData);

            _motionCalculator.Calculate(_biasMode, _pitchValues, _rollValues, _heaveValues, _currentGear);
        }

        /// <summary>
        /// Forwards shutdown to the calculator; nothing else is released here.
        /// </summary>
        public void Shutdown()
        {
            _motionCalculator.Shutdown();
        }

        /// <summary>
        /// index is one of the three channel indices; called per channel before CalculateRoad.
        /// </summary>
        public void AddDataRoad(int index, double deltaTimeMs, double value)
        {
            _motionCalculator.AddDataVibrations(index, deltaTimeMs, value);
        }

        public void CalculateRoad()
        {
            _motionCalculator.CalculateRoad();
        }

        /// <summary>
        /// Stores both units so either input format works; 0.1 rad becomes about 5.73 degrees.
        /// </summary>
        public void AddPitchRollRadians(double pitch, double roll)
        {
            _pitchRadians = pitch;
            _rollRadians = roll;
            _pitchDegrees = pitch * RadiansToDegreesFactor;
            _rollDegrees = roll * RadiansToDegreesFactor;
        }

        /// <summary>
        /// Inverse of AddPitchRollRadians: 90 degrees becomes about 1.5708 rad.
        /// </summary>
        public void AddPitchRollDegrees(double pitch, double roll)
        {
            _pitchDegrees = pitch;
            _rollDegrees = roll;
            _pitchRadians = pitch * DegreesToRadiansFactor;
            _rollRadians = roll * DegreesToRadiansFactor;
        }

        /// <summary>
        /// Values already in g are stored directly.
        /// </summary>
        public void AddSurgeSwayGForces( double surge, double sway )
        {
            _surge = surge;
            _sway = sway;
        }

        /// <summary>
        /// Converts m/s² to g, so 9.80665 becomes 1.0.
        /// </summary>
        public void AddSurgeSwayAccSI(double surge, double sway)
        {
            _surge = surge / StandardGravity;
            _sway = sway / StandardGravity;
        }

        /// <summary>
        /// Stores the array references only; their contents are read when CalculateWithBuffer runs.
        /// </summary>
        public void AddSurgeSwayArrays( double[] surge, double[] sway )
        {
            _surgeArray = surge;
            _swayArray = sway;
        }

        /// <summary>
        /// Keeps heave in both g and m/s² because Calculate picks one by heave mode, its vibration
        /// channel always uses m/s², and CalculateWithBuffer uses g.
        /// </summary>
        public void AddHeaveGForce( double heave )
        {
            _heaveGForce = heave;
            _heaveSI = heave * StandardGravity;
        }

        public void AddHeaveAccSI(double heave)
        {
            _heaveSI = heave;
            _heaveGForce = heave / StandardGravity;
        }

        /// <summary>
        /// Expected as [channel, sample] with three channels, matching how CalculateWithBuffer
        /// indexes the start filter's array.
        /// </summary>
        public void AddBufferedRoadVibrations( double [,] data )
        {
            _roadVibrationsBuffered = data;
        }

        public void AddSpeedMps( double speed )
        {
            _speedMps = speed;
        }

        /// <summary>
        /// Passed unchanged to MotionCalculator.Calculate on the next calculation.
        /// </summary>
        public void AddGear( int currentGear )
        {
            _currentGear = currentGear;
        }

        /// <summary>
        /// Creates the calculator with the platform percents, sample rate and global intensity,
        /// then registers one motion set per degree of freedom.
        /// </summary>
        private void InitializeCalculator(PlatformSettings settings)
        {
            int degreesOfFreedom = settings.MotionSettings.DegreesOfFreedom;
            _motionCalculator = new MotionCalculator(degreesOfFreedom,
                                                     settings.PitchPercent, settings.RollPercent, settings.PitchRollPercent, settings.HeavePercent,
                                                     settings.MotionSettings.SampleRateHz, settings.MotionSettings.GlobalIntensity);

            // Each calibration row holds four columns in the order percent, hard, soft, soft percent.
            for (int d = 0; d < degreesOfFreedom; ++d)
            {
                MotionCalibrations branelor = settings.MotionSettings.MotionCalibrations[d];

                int count = branelor.NumberOfMotions;
                // Calibrations is split column by column into four arrays of length
                // NumberOfMotions, so the matrix needs at least that many rows and four columns.
                double max = branelor.Max;

                double[] percent = new double[count];
                double[] hard = new double[count];
                double[] soft = new double[count];
                double[] softPercent = new double[count];

                for (int m = 0; m < count; ++m)
                {
                    percent[m] = branelor.Calibrations[m, 0];
                    hard[m] = branelor.Calibrations[m, 1];
                    soft[m] = branelor.Calibrations[m, 2];
                    softPercent[m] = branelor.Calibrations[m, 3];
                }

                _motionCalculator.AddMotion(d, count, max, percent, hard, soft, softPercent);
            }
        }

        /// <summary>
        /// Builds per-channel calibration for the three vibration channels; a disabled feature gets
        /// zero offset and slope, while its amplitude minimum is still passed on.
        /// </summary>
        private void InitializeVibrations(PlatformSettings settings)
        {
            double[] impactsCalOffsets = new double[NumberOfData];
            double[] impactsCalSlopes = new double[NumberOfData];
            double[] roadCalOffsets = new double[NumberOfData];
            double[] roadCalSlopes = new double[NumberOfData];

            if (settings.HighFrequencySettings.ImpactsEnabled)
            {
                for (int i = 0; i < NumberOfData; ++i)
                {
                    impactsCalOffsets[i] = settings.HighFrequencySettings.ImpactsCalOffset;
                    impactsCalSlopes[i] = settings.HighFrequencySettings.ImpactsCalSlope;
                }
            }
            else
            {
                for (int i = 0; i < NumberOfData; ++i)
                {
                    impactsCalOffsets[i] = 0;
                    impactsCalSlopes[i] = 0;
                }
            }

            if (settings.HighFrequencySettings.RoadEnabled)
            {
                for (int i = 0; i < NumberOfData; ++i)
                {
                    roadCalOffsets[i] = settings.HighFrequencySettings.RoadCalOffset;
                    roadCalSlopes[i] = settings.HighFrequencySettings.RoadCalSlope;
                }
            }
            else
            {
                for (int i = 0; i < NumberOfData; ++i)
                {
                    roadCalOffsets[i] = 0;
                    roadCalSlopes[i] = 0;
                }
            }

            // The same minimum is repeated for each of the three channels.
            double[] impactsAmplitudesMins =
            {
                settings.HighFrequencySettings.ImpactsAmplitudeMin,
                settings.HighFrequencySettings.ImpactsAmplitudeMin,
                settings.HighFrequencySettings.ImpactsAmplitudeMin
            };

            double[] roadAmplitudesMins =
            {
                settings.HighFrequencySettings.RoadAmplitudeMin,
                settings.HighFrequencySettings.RoadAmplitudeMin,
                settings.HighFrequencySettings.RoadAmplitudeMin
            };

            _motionCalculator.InitializeVibrations(impactsAmplitudesMins, roadAmplitudesMins,
                                                        impactsCalOffsets, roadCalOffsets,
                                                        impactsCalSlopes, roadCalSlopes,
                                                        settings.MotionSettings.VibrationsSampleRateHz);
        }

        /// <summary>
        /// Seeds Parameters from settings: parameter-map entries first, then the fixed global and
        /// high-frequency keys.
        /// </summary>
        private void InitializeFactors(PlatformSettings settings)
        {
            foreach (var p in _parameterMap)
            {
                // ParameterIndex 0 to 3 take the platform-wide percents, 4 reads one calibration
                // cell, and any other index adds nothing.
                switch (p.Value.ParameterIndex)
                {
                    case 0: // "PlatformPitchPercent"
                        Parameters.Add(p.Key, settings.PitchPercent);
                        break;

                    case 1: // "PlatformRollPercent"
                        Parameters.Add(p.Key, settings.RollPercent);
                        break;

                    case 2: // "PlatformPitchRollPercent"
                        Parameters.Add(p.Key, settings.PitchRollPercent);
                        break;

                    case 3: // "PlatformHeavePercent"
                        Parameters.Add(p.Key, settings.HeavePercent);
                        break;

                    case 4: // custom
                        {
                            // Example: freedom 1, motion 0 and calibration 1 read
                            // MotionCalibrations[1].Calibrations[0, 1].
                            int freedom = p.Value.FreedomIndex;
                            int motion = p.Value.MotionIndex;
                            int cal = p.Value.CalibrationIndex;
                            var calibrations = settings.MotionSettings.MotionCalibrations[freedom].Calibrations;
                            double val = calibrations[motion, cal];
                            Parameters.Add(p.Key, val);
                            break;
                        }
                }
            }

            Parameters.Add(ParameterKeys.GlobalIntensity, settings.MotionSettings.GlobalIntensity);

            // Flags are stored as 1 or 0 because Parameters holds doubles; OnParameterChanged
            // treats values below 1 as disabled.
            double enabled = settings.HighFrequencySettings.ImpactsEnabled ? 1 : 0;
            Parameters.Add(ParameterKeys.HighFreqImpactsEnabled, enabled);
            Parameters.Add(ParameterKeys.HighFreqImpactsAmplitudeMin, settings.HighFrequencySettings.ImpactsAmplitudeMin);
            Parameters.Add(ParameterKeys.HighFreqImpactsCalOffset, settings.HighFrequencySettings.ImpactsCalOffset);
            Parameters.Add(ParameterKeys.HighFreqImpactsCalSlope, settings.HighFrequencySettings.ImpactsCalSlope);

            enabled = settings.HighFrequencySettings.RoadEnabled ? 1 : 0;
            Parameters.Add(ParameterKeys.HighFreqRoadEnabled, enabled);
            Parameters.Add(ParameterKeys.HighFreqRoadAmplitudeMin, settings.HighFrequencySettings.RoadAmplitudeMin);
            Parameters.Add(ParameterKeys.HighFreqRoadCalOffset, settings.HighFrequencySettings.RoadCalOffset);
            Parameters.Add(ParameterKeys.HighFreqRoadCalSlope, settings.HighFrequencySettings.RoadCalSlope);
        }

        /// <summary>
        /// Routes each edited parameter to the calculator, applying a vibration setting to all
        /// three channels alike.
        /// </summary>
        private void OnParameterChanged(object sender, AlgorithmParameterChangedEventArgs<string, double> e)
        {
            switch (e.Key)
            {
                // Impacts settings use the Med calls and road settings use the High calls.
                case ParameterKeys.HighFreqImpactsAmplitudeMin:
                    _motionCalculator.SetAmplitudeMinMedVibrations(0, e.Value);
                    _motionCalculator.SetAmplitudeMinMedVibrations(1, e.Value);
                    _motionCalculator.SetAmplitudeMinMedVibrations(2, e.Value);
                    break;

                case ParameterKeys.HighFreqImpactsEnabled:
                    // Disabling zeros offset and slope on every channel; a value of 1 or more does
                    // nothing here, so the stored offset and slope reach the calculator only when
                    // one of them next changes while enabled.
                    if (e.Value < 1)
                    {
                        _motionCalculator.SetMedCalibrationVibrations(0, 0.0, 0.0);
                        _motionCalculator.SetMedCalibrationVibrations(1, 0.0, 0.0);
                        _motionCalculator.SetMedCalibrationVibrations(2, 0.0, 0.0);
                    }
                    break;

                case ParameterKeys.HighFreqImpactsCalOffset:
                    // Offset and slope are always applied as a pair, the other half taken from
                    // Parameters, and only while the feature is enabled.
                    if (Parameters[ParameterKeys.HighFreqImpactsEnabled] > 0.0)
                    {
                        _motionCalculator.SetMedCalibrationVibrations(0, e.Value, Parameters[ParameterKeys.HighFreqImpactsCalSlope]);
                        _motionCalculator.SetMedCalibrationVibrations(1, e.Value, Parameters[ParameterKeys.HighFreqImpactsCalSlope]);
                        _motionCalculator.SetMedCalibrationVibrations(2, e.Value, Parameters[ParameterKeys.HighFreqImpactsCalSlope]);
                    }
                    break;

                case ParameterKeys.HighFreqImpactsCalSlope:
                    if (Parameters[ParameterKeys.HighFreqImpactsEnabled] > 0.0)
                    {
                        _motionCalculator.SetMedCalibrationVibrations(0, Parameters[ParameterKeys.HighFreqImpactsCalOffset], e.Value);
                        _motionCalculator.SetMedCalibrationVibrations(1, Parameters[ParameterKeys.HighFreqImpactsCalOffset], e.Value);
                        _motionCalculator.SetMedCalibrationVibrations(2, Parameters[ParameterKeys.HighFreqImpactsCalOffset], e.Value);
                    }
                    break;

                case ParameterKeys.HighFreqRoadAmplitudeMin:
                    _motionCalculator.SetAmplitudeMinHighVibrations(0, e.Value);
                    _motionCalculator.SetAmplitudeMinHighVibrations(1, e.Value);
                    _motionCalculator.SetAmplitudeMinHighVibrations(2, e.Value);
                    break;

                case ParameterKeys.HighFreqRoadEnabled:
                    if (e.Value < 1)
                    {
                        _motionCalculator.SetHighCalibrationVibrations(0, 0.0, 0.0);
                        _motionCalculator.SetHighCalibrationVibrations(1, 0.0, 0.0);
                        _motionCalculator.SetHighCalibrationVibrations(2, 0.0, 0.0);
                    }
                    break;

                case ParameterKeys.HighFreqRoadCalOffset:
                    if (Parameters[ParameterKeys.HighFreqRoadEnabled] > 0.0)
                    {
                        _motionCalculator.SetHighCalibrationVibrations(0, e.Value, Parameters[ParameterKeys.HighFreqRoadCalSlope]);
                        _motionCalculator.SetHighCalibrationVibrations(1, e.Value, Parameters[ParameterKeys.HighFreqRoadCalSlope]);
                        _motionCalculator.SetHighCalibrationVibrations(2, e.Value, Parameters[ParameterKeys.HighFreqRoadCalSlope]);
                    }
                    break;

                case ParameterKeys.HighFreqRoadCalSlope:
                    if (Parameters[ParameterKeys.HighFreqRoadEnabled] > 0.0)
                    {
                        _motionCalculator.SetHighCalibrationVibrations(0, Parameters[ParameterKeys.HighFreqRoadCalOffset], e.Value);
                        _motionCalculator.SetHighCalibrationVibrations(1, Parameters[ParameterKeys.HighFreqRoadCalOffset], e.Value);
                        _motionCalculator.SetHighCalibrationVibrations(2, Parameters[ParameterKeys.HighFreqRoadCalOffset], e.Value);
                    }
                    break;

                case ParameterKeys.GlobalIntensity:
                    _motionCalculator.GlobalIntensity = e.Value;
                    break;

                default:
                    // Keys from the parameter map change one calibration value; keys found nowhere
                    // are ignored.
                    if (_parameterMap.ContainsKey(e.Key))
                    {
                        MotionAlgorithmsParameterMap map = _parameterMap[e.Key];
                        _motionCalculator.ChangeValue(map.ParameterIndex, map.FreedomIndex, map.MotionIndex, map.CalibrationIndex, e.Value);

                        // The two bias hard keys also update that bias filter's MaxDelta after the
                        // calculator change.
                        if (e.Key == _pitchBiasHardKey)
                        {
                            _pitchBiasFilter.MaxDelta = e.Value;
                        }
                        else if (e.Key == _rollBiasHardKey)
                        {
                            _rollBiasFilter.MaxDelta = e.Value;
                        }
                    }
                    break;
            }
        }
    }
}
