/*
 * Four indices that MotionSettings.ParameterMap stores to locate one tunable parameter.
 */
namespace Motion.Signal.Common;

public struct MotionAlgorithmsParameterMap
{
    public int ParameterIndex { get; set; }
    public int FreedomIndex { get; set; }
    public int MotionIndex { get; set; }
    public int CalibrationIndex { get; set; }
}
