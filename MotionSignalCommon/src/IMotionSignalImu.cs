/*
 * Extends a motion signal with a method that takes motion samples as double arrays.
 */
namespace Motion.Signal.Common
{
    public interface IMotionSignalImu :IMotionSignal
    {
        void AddMotionData(double[] data);
    }
}
