/*
 * Turns user slider positions from the motion tuning interface into the numeric parameters of the
 * motion-cueing algorithms. Calculate is the single entry point: it switches on the slider type,
 * derives gains from the platform calibration tables and per-slider limits, and writes them in two
 * places. Values go to the shared MotionParameters store, and through UpdateAlgorithmParameter to
 * the running algorithms held by the MotionControlSystem singleton. Calculate then records the raw
 * slider value and saves the store. The nested slider classes read their limits and slopes from
 * the store once, at construction, and reuse them on every later call.
 */
using System;
using Motion.Signal.Common;

namespace API.RenmeZa
{
    public class RealTimeSliders
    {
        /// <summary>
        /// Holds the calibration tables and per-axis maximums and percentages. CalculateSettings
        /// and CalculateInclinationsTargetChange read them, and CalculateInclinationsTargetChange
        /// also writes into the calibration arrays.
        /// </summary>
        private readonly PlatformSettings _platformSettings;

        private readonly Slider _environmentSlider;
        private readonly Slider _inclinationsSlider;
        private readonly Slider _gasPitchSlider;
        private readonly Slider _pitchSlider;
        private readonly Slider _shiftSlider;
        private readonly Slider _rollSlider;
        private readonly Slider _heaveSlider;
        private readonly Slider _heaveSliderFlight;
        private readonly SuspensionImpactsSlider _suspensionImpactsSlider;
        private readonly RoadVibrationsSlider _roadVibrationsSlider;

        /// <summary>
        /// Both properties resolve the singleton on every access. The sliders built in the
        /// constructor, however, receive the MotionParameters instance that exists at that moment.
        /// </summary>
        private MotionControlSystem MotionControlSystem => MotionControlSystem.Instance;

        private MotionParameters MotionParameters => MotionControlSystem.Instance.MotionParameters;

        /// <summary>
        /// Every slider reads its limits and slopes here, once. Later changes to those stored
        /// limits or slope parameters are not seen by this instance.
        /// </summary>
        public RealTimeSliders(PlatformSettings platformSettings)
        {
            _platformSettings = platformSettings;
            _environmentSlider = new Slider(MotionParameters, "AlgorithmsMotionRoadTexture");
            _inclinationsSlider = new Slider(MotionParameters, "AlgorithmsMotionRoadInclinations");
            _gasPitchSlider = new Slider(MotionParameters, "AlgorithmsMotionGasPitch");
            _pitchSlider = new Slider(MotionParameters, "AlgorithmsMotionPitch");
            _shiftSlider = new Slider(MotionParameters, "AlgorithmsMotionShift");
            _rollSlider = new Slider(MotionParameters, "AlgorithmsMotionRoll");
            _heaveSlider = new Slider(MotionParameters, "AlgorithmsMotionHeave");
            _heaveSliderFlight = new Slider(MotionParameters, "AlgorithmsMotionFlightHeave");
            _roadVibrationsSlider = new RoadVibrationsSlider(this, MotionParameters);
            _suspensionImpactsSlider = new SuspensionImpactsSlider(this, MotionParameters);
        }

        /// <summary>
        /// Pushes a value into the live algorithms. It stops at the first algorithm whose
        /// Parameters contain the key, so a key shared by several algorithms reaches only the first
        /// one in dictionary order. With no algorithm collection, or no algorithm holding the key,
        /// nothing is changed.
        /// </summary>
        private void UpdateAlgorithmParameter(string key, double value)
        {
            if (MotionControlSystem.Algorithms == null)
            {
                return;
            }
            foreach (var algorithm in MotionControlSystem.Algorithms.Values)
            {
                if (algorithm.Parameters == null)
                {
                    continue;
                }
                if (algorithm.Parameters.ContainsKey(key))
                {
                    algorithm.Parameters[key] = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Makes the gas-pitch gains follow the current pitch slider. It recomputes motion index 2
        /// from the stored pitch value and stores that value as the gas-pitch slider position.
        /// </summary>
        private void SyncGasPitch()
        {
            var userPitchValue = MotionParameters.GetParameterDouble("AlgorithmsMotionPitch");
            CalculateSettings(_gasPitchSlider, userPitchValue, FreedomIndex.Pitch, 2);
            MotionParameters.SetParameterDouble("AlgorithmsMotionGasPitch", userPitchValue);
        }

        /// <summary>
        /// Turns a slider position into two gains for one axis and one motion index. It writes the
        /// gain at parameter index 2 and the one at index 1, each to both the store and the live
        /// algorithms. Worked example: slider 0..10, Slope1 2, Slope2 4, user 5, calibration Max
        /// 20, axis percent 50, column 0 = 80, column 3 = 25. Then calculatedMax is 8, intercept 2,
        /// slope 2, and slope2 is 2 + 6/2 = 5.
        /// </summary>
        private void CalculateSettings(Slider slider, double userValue, FreedomIndex freedomIndex, int motionIndex)
        {
            // With UserIntercept at zero, this maps the slider linearly from 0 at its minimum to
            // Slope1 at its maximum. In the example, 0.2 * 5 = 1.
            var userValueDiff = userValue - slider.MinUserValue;
            var userEnvironmentValue = (slider.UserSlope * userValueDiff) + slider.UserIntercept;
            // A zero mapped value, i.e. the slider at its minimum, is replaced by a tiny number.
            // Without this the division that computes slope would divide by zero.
            if (Math.Abs(userEnvironmentValue) < double.Epsilon)
            {
                userEnvironmentValue = 0.00001;
            }
            // Scales the mapped value so that it reaches Slope2 at the slider maximum. In the
            // example, 1 * 4/2 = 2.
            var slopeRatio = slider.Slope2 / slider.Slope1;
            var finalSlopeWanted = userEnvironmentValue * slopeRatio;

            var calibration = _platformSettings.MotionSettings.MotionCalibrations[(int)freedomIndex];
            var algorithmsPercent = calibration.Calibrations[motionIndex, 0];
            // Two percentages are applied here, the axis allocation and calibration column 0,
            // hence the divisor 10000. An axis outside Pitch, Roll and Heave gets allocation 0,
            // which makes calculatedMax 0.
            var calculatedMax = calibration.Max * GetPercentAllocation(freedomIndex) * algorithmsPercent / 10000.0;
            var minValueRequested = calibration.Calibrations[motionIndex, 3];
            // Column 3 of the calibration row is the percentage of calculatedMax used as the
            // intercept. The reused userValueDiff then becomes the extra gain needed to cover the
            // rest of calculatedMax at finalSlopeWanted.
            var intercept = calculatedMax * minValueRequested / 100.0;
            var slope = intercept / userEnvironmentValue;
            userValueDiff = (calculatedMax - intercept) / finalSlopeWanted;
            var slope2 = slope + userValueDiff;

            // The parameter index written here holds slope and is stored with
            // AccessLevel.Advanced. Index 1 below holds slope2 and uses the default access level.
            var key = MotionSettings.GenerateParameterKey((int)freedomIndex, motionIndex, 2);
            MotionParameters.SetParameterDouble(key, slope, AccessLevel.Advanced);
            UpdateAlgorithmParameter(key, slope);

            key = MotionSettings.GenerateParameterKey((int)freedomIndex, motionIndex, 1);
            MotionParameters.SetParameterDouble(key, slope2);
            UpdateAlgorithmParameter(key, slope2);
        }

        /// <summary>
        /// Returns the platform's percentage share for Pitch, Roll or Heave. Any other axis gets 0.
        /// </summary>
        private double GetPercentAllocation(FreedomIndex freedomIndex)
        {
            double percent;
            switch (freedomIndex)
            {
                case FreedomIndex.Pitch:
                    percent = _platformSettings.PitchPercent;
                    break;
                case FreedomIndex.Roll:
                    percent = _platformSettings.RollPercent;
                    break;
                case FreedomIndex.Heave:
                    percent = _platformSettings.HeavePercent;
                    break;
                default:
                    percent = 0;
                    break;
            }
            return percent;
        }

        /// <summary>
        /// Scales an inclination slider onto the hardware range of the given group. It sets both
        /// the pitch and roll targets to the result and converts that target into percentages of
        /// each axis maximum. Those percentages go into calibration row 1, column 0, and the
        /// inclination gains are then recomputed. The order matters: CalculateSettings reads column
        /// 0 of the motionIndex row, here 1, as its percentage, so the new percentages must be
        /// stored before the recalculation at the end.
        /// </summary>
        private void CalculateInclinationsTargetChange(double userValue, string sliderKey, ParameterGroup hwGroup)
        {
            MotionParameters.GetHWParameterLimits(hwGroup, "AlgorithmsPitch2Target", out double hwMin, out double hwMax);
            MotionParameters.GetLimits(sliderKey, out _, out double sliderMax, AccessLevel.Advanced);

            // Maps 0..sliderMax onto 0..hwMax. For example, hwMax 6, sliderMax 100 and user 50
            // give a target of 3.
            var texture2Factor = hwMax / sliderMax;
            var texture2Max = userValue * texture2Factor;

            // A zero target is replaced by the hardware minimum rather than left at zero.
            if (Math.Abs(texture2Max) < double.Epsilon)
            {
                texture2Max = hwMin;
            }

            MotionParameters.SetParameterDouble(sliderKey, userValue, AccessLevel.Advanced);

            // Parameter, UI settings
            MotionParameters.SetParameterDouble("AlgorithmsPitch2Target", texture2Max, AccessLevel.Advanced);
            MotionParameters.SetParameterDouble("AlgorithmsRoll2Target", texture2Max, AccessLevel.Advanced);

            // Configuration
            var pitch2Max = _platformSettings.MaxPitch * _platformSettings.PitchPercent / 100.0;
            // Expresses the target as a percentage of the pitch range given to this platform. With
            // MaxPitch 10 and PitchPercent 60, pitch2Max is 6, so a target of 3 gives 50.
            var pitch2Percent = texture2Max / pitch2Max * 100.0;
            _platformSettings.MotionSettings.MotionCalibrations[0].Calibrations[1, 0] = pitch2Percent;

            // Parameter, task, UI settings
            MotionParameters.SetParameterDouble("AlgorithmsPitch2Percent", pitch2Percent, AccessLevel.Advanced);

            // Task
            UpdateAlgorithmParameter("AlgorithmsPitch2Percent", pitch2Percent);

            // Configuration
            var roll2Max = _platformSettings.MaxRoll * _platformSettings.RollPercent / 100.0;
            var roll2Percent = texture2Max / roll2Max * 100.0;
            _platformSettings.MotionSettings.MotionCalibrations[1].Calibrations[1, 0] = roll2Percent;

            // Parameter, task, UI settings
            MotionParameters.SetParameterDouble("AlgorithmsRoll2Percent", roll2Percent, AccessLevel.Advanced);

            // Task
            UpdateAlgorithmParameter("AlgorithmsRoll2Percent", roll2Percent);

            // Recalculate inclinations settings
            var environmentValue = MotionParameters.GetParameterDouble("AlgorithmsMotionRoadTexture");
            // The recalculation uses the stored environment slider value, because the inclination
            // gains are driven by that slider and not by this one.
            CalculateSettings(_inclinationsSlider, environmentValue, FreedomIndex.Pitch, 1);
            CalculateSettings(_inclinationsSlider, environmentValue, FreedomIndex.Roll, 1);
        }

        /// <summary>
        /// Dispatches one slider change. Each case first updates the derived parameters and then
        /// stores the raw slider value under its own key. A slider type with no case changes
        /// nothing but still triggers the final Save.
        /// </summary>
        public void Calculate(SliderType sliderType, double userValue)
        {
            switch (sliderType)
            {
                case SliderType.GlobalIntensity:
                    // Global intensity has no derivation and goes to the algorithms unchanged.
                    UpdateAlgorithmParameter("AlgorithmsMotionGlobal", userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionGlobal", userValue);
                    break;
                // The environment slider drives four gain pairs. Motion index 0 uses the
                // environment slider's constants and index 1 the inclinations constants, each on
                // Pitch and Roll, and all from the same position.
                case SliderType.Environment:
                    CalculateSettings(_environmentSlider, userValue, FreedomIndex.Pitch, 0);
                    CalculateSettings(_environmentSlider, userValue, FreedomIndex.Roll, 0);
                    CalculateSettings(_inclinationsSlider, userValue, FreedomIndex.Pitch, 1);
                    CalculateSettings(_inclinationsSlider, userValue, FreedomIndex.Roll, 1);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionRoadTexture", userValue);
                    break;
                case SliderType.GasPitchEnabled:
                    MotionParameters.SetParameterDouble("AlgorithmsMotionGasPitchEnabled", userValue);
                    // Turning gas pitch off resynchronises it with the pitch slider. Turning it on
                    // keeps the last gas-pitch gains.
                    if (userValue == 0) // Reset
                    {
                        SyncGasPitch();
                    }
                    break;
                case SliderType.GasPitch:
                    CalculateSettings(_gasPitchSlider, userValue, FreedomIndex.Pitch, 2);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionGasPitch", userValue);
                    break;
                case SliderType.Pitch:
                    CalculateSettings(_pitchSlider, userValue, FreedomIndex.Pitch, 3);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionPitch", userValue);
                    // While gas pitch is off, each pitch change is copied into the gas-pitch
                    // gains, so the two stay equal.
                    if (MotionParameters.GetParameterDouble("AlgorithmsMotionGasPitchEnabled") == 0) // Reset
                    {
                        SyncGasPitch();
                    }
                    break;
                case SliderType.Shift:
                    CalculateSettings(_shiftSlider, userValue, FreedomIndex.Pitch, 4);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionShift", userValue);
                    break;
                case SliderType.Roll:
                    CalculateSettings(_rollSlider, userValue, FreedomIndex.Roll, 2);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionRoll", userValue);
                    break;
                case SliderType.Heave:
                    // One heave slider sets both heave motions: index 1 with the flight-heave
                    // constants and index 0 with the heave constants. Both raw keys receive the
                    // same value.
                    CalculateSettings(_heaveSliderFlight, userValue, FreedomIndex.Heave, 1);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionFlightHeave", userValue);
                    CalculateSettings(_heaveSlider, userValue, FreedomIndex.Heave, 0);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionHeave", userValue);
                    break;
                case SliderType.SuspensionImpacts:
                    _suspensionImpactsSlider.SetCalibrationSlope(userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionSuspensionImpacts", userValue);
                    break;
                case SliderType.SensitivityImpacts:
                    _suspensionImpactsSlider.SetSensitivity(userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsSensitivitySuspensionImpacts", userValue);
                    break;
                case SliderType.BoostImpacts:
                    _suspensionImpactsSlider.SetCalibrationOffset(userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsBoostSuspensionImpacts", userValue);
                    break;
                case SliderType.RoadVibrations:
                    _roadVibrationsSlider.SetCalibrationSlope(userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsMotionRoadVibrations", userValue);
                    break;
                case SliderType.SensitivityRoad:
                    _roadVibrationsSlider.SetSensitivity(userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsSensitivityRoadVibrations", userValue);
                    break;
                case SliderType.BoostRoad:
                    _roadVibrationsSlider.SetCalibrationOffset(userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsBoostRoadVibrations", userValue);
                    break;
                case SliderType.SmoothingEnvironment:
                    // Environment smoothing is written to both the environment pitch and roll keys.
                    UpdateAlgorithmParameter(SmoothingSettings.GetAlgorithmKey(SmoothingIndex.EnvironmentPitch), userValue);
                    UpdateAlgorithmParameter(SmoothingSettings.GetAlgorithmKey(SmoothingIndex.EnvironmentRoll), userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsSmoothingEnvironment", userValue);
                    break;
                // Smoothing sliders are passed unchanged to the live algorithms under the key
                // SmoothingSettings gives for each index. Only the raw slider value is kept in the
                // store.
                case SliderType.SmoothingPitch:
                    UpdateAlgorithmParameter(SmoothingSettings.GetAlgorithmKey(SmoothingIndex.SurgeToPitch), userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsSmoothingPitch", userValue);
                    break;
                case SliderType.SmoothingShift:
                    UpdateAlgorithmParameter(SmoothingSettings.GetAlgorithmKey(SmoothingIndex.SurgeToShift), userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsSmoothingShift", userValue);
                    break;
                case SliderType.SmoothingRoll:
                    UpdateAlgorithmParameter(SmoothingSettings.GetAlgorithmKey(SmoothingIndex.SwayToRoll), userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsSmoothingRoll", userValue);
                    break;
                case SliderType.SmoothingHeave:
                    UpdateAlgorithmParameter(SmoothingSettings.GetAlgorithmKey(SmoothingIndex.Heave), userValue);
                    MotionParameters.SetParameterDouble("AlgorithmsSmoothingHeave", userValue);
                    break;
                // Both inclination cases share one routine and differ only in the slider key and
                // the hardware group whose limits bound the target.
                case SliderType.InclinationsDK2:
                    CalculateInclinationsTargetChange(userValue, "AlgorithmsMotionRoadIncAllocDK2", ParameterGroup.DK2);
                    break;
                case SliderType.InclinationsDK6:
                    CalculateInclinationsTargetChange(userValue, "AlgorithmsMotionRoadIncAllocDK6", ParameterGroup.DK6);
                    break;
            }
            // Persists every change made above in one save per slider event.
            MotionParameters.Save();
        }

        /// <summary>
        /// Holds one slider's constants: its user range from the limits of the key, and the two
        /// slopes stored under the key with the suffixes Slope1 and Slope2.
        /// </summary>
        private class Slider
        {
            public const double MinimumUserValueSlope = 0.0;
            public readonly double Slope1;
            public readonly double Slope2;
            public readonly double MinUserValue;
            public readonly double MaxUserValue;
            public readonly double UserIntercept;
            public readonly double UserSlope;

            public Slider(MotionParameters motionParameters, string parameterKey)
            {
                Slope1 = motionParameters.GetParameterDouble(parameterKey + "Slope1");
                Slope2 = motionParameters.GetParameterDouble(parameterKey + "Slope2");
                motionParameters.GetLimits(parameterKey, out MinUserValue, out MaxUserValue);
                var userValueRange = MaxUserValue - MinUserValue;
                // The unit slope spreads Slope1 over the user range. Because the minimum constant
                // is zero, UserIntercept is zero and the mapping starts at zero at the slider
                // minimum.
                UserSlope = 1 * Slope1 / userValueRange;
                UserIntercept = MinimumUserValueSlope * Slope1;
            }
        }

        /// <summary>
        /// Maps the road-vibration sliders onto three high-frequency road parameters by straight
        /// lines built from their stored limits. It uses the outer class's private
        /// UpdateAlgorithmParameter through the reference it keeps.
        /// </summary>
        private class RoadVibrationsSlider
        {
            public readonly double MinUserValue;
            public readonly double MaxUserValue;
            public readonly double AmplitudeMinIntercept;
            public readonly double AmplitudeMinSlope;
            public readonly double AmplitudeCalOffsetIntercept;
            public readonly double AmplitudeCalOffsetSlope;
            public readonly double AmplitudeCalSlopeIntercept;
            public readonly double AmplitudeCalSlopeSlope;

            private readonly RealTimeSliders _realTimeSliders;
            private readonly MotionParameters _motionParameters;

            public RoadVibrationsSlider(RealTimeSliders realTimeSliders, MotionParameters motionParameters)
            {
                _realTimeSliders = realTimeSliders;
                _motionParameters = motionParameters;
                motionParameters.GetLimits("AlgorithmsMotionRoadVibrations", out MinUserValue, out MaxUserValue);

                motionParameters.GetLimits("AlgorithmsHighFreqRoadAmplitudeMin", out double amplitudeMinLow, out double amplitudeMinHigh);
                motionParameters.GetLimits("AlgorithmsHighFreqRoadCalOffset", out double amplitudeCalOffsetLow, out double amplitudeCalOffsetHigh);
                motionParameters.GetLimits("AlgorithmsHighFreqRoadCalSlope", out double amplitudeCalSlopeLow, out double amplitudeCalSlopeHigh);
                var userValueRange = MaxUserValue - MinUserValue;

                AmplitudeMinIntercept = amplitudeMinHigh;
                // Sensitivity runs downward: user 0 gives the high limit, and a user value equal
                // to the slider range gives the low limit.
                AmplitudeMinSlope = (amplitudeMinLow - amplitudeMinHigh) / userValueRange;
                AmplitudeCalOffsetIntercept = amplitudeCalOffsetLow;
                AmplitudeCalOffsetSlope = (amplitudeCalOffsetHigh - amplitudeCalOffsetLow) / userValueRange;
                // The calibration-slope line starts at user 0.1 rather than 0. With the slider at
                // 0..1 and limits 2..20, user 0.1 gives 2 and user 1 gives 20.
                userValueRange = MaxUserValue - MinUserValue - 0.1;
                AmplitudeCalSlopeIntercept = amplitudeCalSlopeLow;
                AmplitudeCalSlopeSlope = (amplitudeCalSlopeHigh - amplitudeCalSlopeLow) / userValueRange;
            }

            public void SetCalibrationSlope(double userValue)
            {
                // Any positive value switches the effect on. Zero or below disables it and returns
                // before the calibration slope is touched, so that slope keeps its previous value.
                bool enabled = userValue > 0;
                _motionParameters.SetParameterBoolean("AlgorithmsHighFreqRoadEnabled", enabled);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqRoadEnabled", enabled ? 1 : 0);
                if (!enabled)
                {
                    _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqRoadEnabled", userValue);
                    return;
                }
                var value = ((userValue - 0.1) * AmplitudeCalSlopeSlope) + AmplitudeCalSlopeIntercept;
                _motionParameters.SetParameterDouble("AlgorithmsHighFreqRoadCalSlope", value);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqRoadCalSlope", value);
            }

            public void SetSensitivity(double userValue)
            {
                // This line, like the offset line below, uses the raw user value without
                // subtracting MinUserValue. It therefore ends exactly at the limits only when the
                // slider minimum is 0.
                var value = (userValue * AmplitudeMinSlope) + AmplitudeMinIntercept;
                _motionParameters.SetParameterDouble("AlgorithmsHighFreqRoadAmplitudeMin", value);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqRoadAmplitudeMin", value);
            }

            public void SetCalibrationOffset(double userValue)
            {
                var value = (userValue * AmplitudeCalOffsetSlope) + AmplitudeCalOffsetIntercept;
                _motionParameters.SetParameterDouble("AlgorithmsHighFreqRoadCalOffset", value);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqRoadCalOffset", value);
            }
        }

        /// <summary>
        /// Same structure as the road-vibration slider, applied to the impact parameters, with the
        /// calibration-slope line starting at 1 instead of 0.1.
        /// </summary>
        private class SuspensionImpactsSlider
        {
            public readonly double MinUserValue;
            public readonly double MaxUserValue;
            public readonly double AmplitudeMinIntercept;
            public readonly double AmplitudeMinSlope;
            public readonly double AmplitudeCalOffsetIntercept;
            public readonly double AmplitudeCalOffsetSlope;
            public readonly double AmplitudeCalSlopeIntercept;
            public readonly double AmplitudeCalSlopeSlope;

            private readonly RealTimeSliders _realTimeSliders;
            private readonly MotionParameters _motionParameters;

            public SuspensionImpactsSlider(RealTimeSliders realTimeSliders, MotionParameters motionParameters)
            {
                _realTimeSliders = realTimeSliders;
                _motionParameters = motionParameters;
                motionParameters.GetLimits("AlgorithmsMotionSuspensionImpacts", out MinUserValue, out MaxUserValue);

                motionParameters.GetLimits("AlgorithmsHighFreqImpactsAmplitudeMin", out double amplitudeMinLow, out double amplitudeMinHigh);
                motionParameters.GetLimits("AlgorithmsHighFreqImpactsCalOffset", out double amplitudeCalOffsetLow, out double amplitudeCalOffsetHigh);
                motionParameters.GetLimits("AlgorithmsHighFreqImpactsCalSlope", out double amplitudeCalSlopeLow, out double amplitudeCalSlopeHigh);
                var userValueRange = MaxUserValue - MinUserValue;

                AmplitudeMinIntercept = amplitudeMinHigh;
                AmplitudeMinSlope = (amplitudeMinLow - amplitudeMinHigh) / userValueRange;
                AmplitudeCalOffsetIntercept = amplitudeCalOffsetLow;
                AmplitudeCalOffsetSlope = (amplitudeCalOffsetHigh - amplitudeCalOffsetLow) / userValueRange;
                // With the slider at 0..10 and calibration-slope limits 2..20, the range becomes 9
                // and the slope 2. User 1 then gives 2, and user 10 gives 20.
                userValueRange = MaxUserValue - MinUserValue - 1;
                AmplitudeCalSlopeIntercept = amplitudeCalSlopeLow;
                AmplitudeCalSlopeSlope = (amplitudeCalSlopeHigh - amplitudeCalSlopeLow) / userValueRange;
            }

            public void SetCalibrationSlope(double userValue)
            {
                bool enabled = userValue > 0;
                _motionParameters.SetParameterBoolean("AlgorithmsHighFreqImpactsEnabled", enabled);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqImpactsEnabled", enabled ? 1 : 0);
                if (!enabled)
                {
                    _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqImpactsEnabled", userValue);
                    return;
                }
                // Only reached for positive values. A user value between 0 and 1 lands below the
                // low limit, because the line starts at 1.
                var value = ((userValue - 1) * AmplitudeCalSlopeSlope) + AmplitudeCalSlopeIntercept;
                _motionParameters.SetParameterDouble("AlgorithmsHighFreqImpactsCalSlope", value);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqImpactsCalSlope", value);
            }

            public void SetSensitivity(double userValue)
            {
                var value = (userValue * AmplitudeMinSlope) + AmplitudeMinIntercept;
                _motionParameters.SetParameterDouble("AlgorithmsHighFreqImpactsAmplitudeMin", value);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqImpactsAmplitudeMin", value);
            }

            public void SetCalibrationOffset(double userValue)
            {
                var value = (userValue * AmplitudeCalOffsetSlope) + AmplitudeCalOffsetIntercept;
                _motionParameters.SetParameterDouble("AlgorithmsHighFreqImpactsCalOffset", value);
                _realTimeSliders.UpdateAlgorithmParameter("AlgorithmsHighFreqImpactsCalOffset", value);
            }
        }
    }
}
