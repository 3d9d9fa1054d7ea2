/*
 * String keys for entries in MotionAlgorithms.Parameters. InitializeFactors adds the global and
 * high-frequency keys with values from settings, and OnParameterChanged switches on them.
 */
namespace Motion.Signal.Common.Algorithms
{
    public class ParameterKeys
    {
        /// <summary>
        /// These four strings label the matching InitializeFactors cases, whose entries are added
        /// under the parameter map's own keys.
        /// </summary>
        public const string PitchPercent = "PlatformPitchPercent";
        public const string RollPercent = "PlatformRollPercent";
        public const string PitchRollPercent = "PlatformPitchRollPercent";
        public const string HeavePercent = "PlatformHeavePercent";

        public const string GlobalIntensity = "AlgorithmsMotionGlobal";

        public const string HighFreqImpactsEnabled = "AlgorithmsHighFreqImpactsEnabled";
        public const string HighFreqImpactsAmplitudeMin = "AlgorithmsHighFreqImpactsAmplitudeMin";
        public const string HighFreqImpactsCalOffset = "AlgorithmsHighFreqImpactsCalOffset";
        public const string HighFreqImpactsCalSlope = "AlgorithmsHighFreqImpactsCalSlope";

        public const string HighFreqRoadEnabled = "AlgorithmsHighFreqRoadEnabled";
        public const string HighFreqRoadAmplitudeMin = "AlgorithmsHighFreqRoadAmplitudeMin";
        public const string HighFreqRoadCalOffset = "AlgorithmsHighFreqRoadCalOffset";
        public const string HighFreqRoadCalSlope = "AlgorithmsHighFreqRoadCalSlope";
    }
}
