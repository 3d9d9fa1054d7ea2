/*
 * Builds the calibration tables for each degree of freedom and a name-keyed map that tells where
 * each tunable value lives. The constructor creates one MotionCalibrations per entry of
 * calibrationSizes, pairing it with the same index in max. It then fills ParameterMap: four
 * platform-wide percent entries come first, followed by one generated key for every freedom,
 * motion and calibration slot. Setting SampleRateHz also overwrites VibrationsSampleRateHz.
 */
using System.Collections.Generic;
using Motion.Common;

namespace Motion.Signal.Common
{
    public class MotionSettings
    {
        public IDictionary<string, MotionAlgorithmsParameterMap> ParameterMap { get; }
        public int DegreesOfFreedom => _degreesOfFreedom;
        public MotionCalibrations[] MotionCalibrations { get; }
        public double GlobalIntensity { get; set; }
        public double SampleRateHz
        {
            get => _sampleRateHz;
            set
            {
                _sampleRateHz = value;
                // Setting the main rate resets the vibrations rate, so VibrationsSampleRateHz must
                // be assigned after SampleRateHz to hold a different value.
                VibrationsSampleRateHz = value;
            }
        }
        public double VibrationsSampleRateHz { get; set; }

        public bool IsCarHeave { get; set; }

        public double SpawnFilterTriggerMs { get; set; }
        
        /// <summary>
        /// Set from calibrationSizes.Length in the constructor and read back through
        /// DegreesOfFreedom.
        /// </summary>
        public int _degreesOfFreedom;
        private double _sampleRateHz;

        public MotionSettings(int[] calibrationSizes, double[] max)
        {
            ParameterMap = new Dictionary<string, MotionAlgorithmsParameterMap>();
            // max is indexed in step with calibrationSizes, so it needs at least as many entries,
            // or the loop below throws IndexOutOfRangeException.
            _degreesOfFreedom = calibrationSizes.Length;
            IsCarHeave = true;
            SpawnFilterTriggerMs = 1500;

            MotionCalibrations = new MotionCalibrations[_degreesOfFreedom];
            for (var index = 0; index < _degreesOfFreedom; index++)
            {
                MotionCalibrations[index] = new MotionCalibrations(calibrationSizes[index], max[index]);
            }
            
            // Must run after MotionCalibrations is filled, because the generated keys depend on
            // each entry's NumberOfMotions and NumberOfParameters.
            InitializeParameterMaps();   
        }

        public static string GenerateParameterKey(int freedomIndex, int motionIndex, int calibrationIndex)
        {
            // The motion part is one-based, so motionIndex 0 is written as 1. The freedom and
            // calibration parts are enum member names, or the bare number when the value has no
            // defined member.
            return ("Algorithms" +
                    $"{((FreedomIndex)freedomIndex).ToString()}" +
                    $"{motionIndex + 1}" +
                    $"{((CalibrationIndex)calibrationIndex).ToString()}");
        }

        private void InitializeParameterMaps()
        {
            // The platform-wide entries use ParameterIndex 0 to 3. PlatformPitchRollPercent leaves
            // FreedomIndex at its default of 0.
            ParameterMap.Add("PlatformPitchPercent", 
                new MotionAlgorithmsParameterMap { ParameterIndex = 0, FreedomIndex = 0 });
            ParameterMap.Add("PlatformRollPercent", 
                new MotionAlgorithmsParameterMap { ParameterIndex = 1, FreedomIndex = 1 });
            ParameterMap.Add("PlatformPitchRollPercent", 
                new MotionAlgorithmsParameterMap { ParameterIndex = 2 });
            ParameterMap.Add("PlatformHeavePercent", 
                new MotionAlgorithmsParameterMap { ParameterIndex = 3, FreedomIndex = 2 });
            
            for (var freedomIndex = 0; freedomIndex < MotionCalibrations.Length; freedomIndex++)
            {
                var numberOfMotions = MotionCalibrations[freedomIndex].NumberOfMotions;
                var numberOfParameters = MotionCalibrations[freedomIndex].NumberOfParameters;
                for (var motionIndex = 0; motionIndex < numberOfMotions; motionIndex++)
                {
                    for (var calibrationIndex = 0; calibrationIndex < numberOfParameters; calibrationIndex++)
                    {
                        var key = GenerateParameterKey(freedomIndex, motionIndex, calibrationIndex);

                        // ParameterIndex 4 marks a per-motion calibration entry. For example, with
                        // calibrationSizes {2, 3} the map ends with 4 + (2 + 3) * 4 = 24 entries.
                        // Dictionary.Add throws ArgumentException if two index combinations ever
                        // produce the same key.
                        var item = new MotionAlgorithmsParameterMap()
                        {
                            ParameterIndex = 4,
                            FreedomIndex = freedomIndex,
                            MotionIndex = motionIndex,
                            CalibrationIndex = calibrationIndex
                        };
                        ParameterMap.Add(key, item);
                    }
                }
            }
        }
    }
}
