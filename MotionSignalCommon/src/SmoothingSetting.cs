/*
 * One smoothing value with minimum and maximum bounds in milliseconds.
 */
namespace Motion.Signal.Common
{
    public class SmoothingSetting
    {
        public double UserValue;
        public double MinValueMs;
        public double MaxValueMs;
    }
}
