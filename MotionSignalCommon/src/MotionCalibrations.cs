/*
 * Holds one degree of freedom's calibration table, with one row per motion and a maximum.
 */
namespace Motion.Signal.Common;

public class MotionCalibrations
{
    public double Max { get; private set; }
    public int NumberOfMotions { get; private set; }
    public int NumberOfParameters = 4;
    public double[,] Calibrations;

    public MotionCalibrations(int numberOfMotions, double max)
    {
        // Field initializers run before the constructor body, so NumberOfParameters is already 4
        // when the table is sized.
        Calibrations = new double[numberOfMotions, NumberOfParameters];

        NumberOfMotions = numberOfMotions;
        Max = max;
    }
}
