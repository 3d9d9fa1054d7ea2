/*
 * Enumerations naming index positions for calibration modes, parameters, degrees of freedom and
 * smoothing stages.
 */
namespace Motion.Signal.Common
{
    public enum CalibrationIndex
    {
        Percent = 0,
        Hard,
        Soft,
        SoftPercent
    }

    public enum ParameterIndex
    {
        PitchPercent = 0,
        RollPercent,
        PitchRollPercent,
        HeavePercent,
        Calibration
    }

    public enum FreedomIndex
    {
        Pitch = 0,
        Roll = 1,
        Heave = 2
    }

    public enum SmoothingIndex
    {
        /// <summary>
        /// MaxValue comes after the last stage, so its value, 8, equals the number of smoothing
        /// stages.
        /// </summary>
        BiasPitch = 0, BiasRoll, SurgeToPitch, SurgeToShift, SwayToRoll, EnvironmentPitch, EnvironmentRoll, Heave, MaxValue
    }
}
