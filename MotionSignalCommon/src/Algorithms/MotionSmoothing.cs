/*
 * Wraps RunningAverageSmoothing so callers address channels by SmoothingIndex. Construction
 * converts each channel's minimum and maximum window from milliseconds to a sample count at that
 * channel's frequency, and the other methods delegate with the index cast to int.
 */
namespace Motion.Signal.Common.Algorithms
{
    public class MotionSmoothing
    {
        public RunningAverageSmoothing RunningAverages { get; private set; }

        /// <summary>
        /// Uses one frequency for every channel in settings.Values.
        /// </summary>
        public MotionSmoothing(SmoothingSettings settings, double gameFrequencyHz)
        {
            int i, count = settings.Values.Count;
            double[] data = new double[count];
            for (i = 0; i < count; ++i)
                data[i] = gameFrequencyHz;

            Initialize(settings, data);
        }

        public MotionSmoothing(SmoothingSettings settings, double[] gameFrequenciesHz)
        {
            Initialize(settings, gameFrequenciesHz);
        }

        /// <summary>
        /// Entry i of settings.Values pairs with frequency i, so settings needs at least as many
        /// values as frequencies. Example: MaxValueMs 250 at 60 Hz gives 250 / 1000 * 60 = 15
        /// samples; fractions are truncated, so 30 ms at 60 Hz gives 1, and UserValue is truncated
        /// too.
        /// </summary>
        private void Initialize(SmoothingSettings settings, double[] gameFrequenciesHz)
        {
            int count = gameFrequenciesHz.Length;
            int[] mins = new int[count];
            int[] maxs = new int[count];
            int[] data = new int[count];

            for (int i = 0; i < count; ++i)
            {
                data[i] = (int)settings.Values[i].UserValue;
                mins[i] = (int)(settings.Values[i].MinValueMs / 1000.0 * gameFrequenciesHz[i]);
                maxs[i] = (int)(settings.Values[i].MaxValueMs / 1000.0 * gameFrequenciesHz[i]);
            }

            RunningAverages = new RunningAverageSmoothing(data, mins, maxs);
        }

        public double Calculate(SmoothingIndex index, double value)
        {
            return RunningAverages.Calculate((int)index, value);
        }

        public double Calculate(SmoothingIndex index, double value, bool isFirstData)
        {
            return RunningAverages.Calculate((int)index, value, isFirstData);
        }

        public double Calculate(SmoothingIndex index, double[] value)
        {
            return RunningAverages.Calculate((int)index, value);
        }

        public double Peek(SmoothingIndex index)
        {
            return RunningAverages.Peek((int)index);
        }

        public double DragTo(SmoothingIndex index, double value)
        {
            return RunningAverages.DragTo((int)index, value);
        }

        public void Clear()
        {
            RunningAverages.Clear();
        }

        public void Clear(SmoothingIndex index)
        {
            RunningAverages.Clear((int)index);
        }
    }
}
