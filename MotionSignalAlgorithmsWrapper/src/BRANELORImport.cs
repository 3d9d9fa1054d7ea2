/*
 * Declares the entry points into one native library, which serve two separate pipelines. The
 * motion pipeline opens, adds motions, changes values, calculates and closes. The vibrations
 * pipeline opens with calibration arrays, takes samples, adjusts its calibration, calculates and
 * closes. Every entry point uses the Cdecl convention, and both calculate functions return a raw
 * pointer that the caller must copy from. MotionCalculator wraps these calls.
 */
using System.Runtime.InteropServices;

namespace Motion.Signal.AlgorithmsWrapper;

internal static class BRANELORImport
{
    /// <summary>
    /// The library is found by file name through the runtime's normal native search, so it must be
    /// locatable when the first call is made.
    /// </summary>
    private const string dllLocation = "Motion.Signal.Algorithms.dll";

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void OpenMotion(int degreesOfFreedom, double pitchPercent, double rollPercent, double pitchRollPercent, double heavePercent, double sampleRateHz);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void AddMotion(int freedomIndex, int numberOfMotion, double max, double[] percent, double[] hard, double[] soft, double[] softPercent);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void ChangeValue(int parameterIndex, int freedomIndex, int motionIndex, int calibrationIndex, double value);

    /// <summary>
    /// The returned pointer is read by the caller and never freed here: MotionCalculator copies
    /// three doubles from it.
    /// </summary>
    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr Calculate(int biasMode, double[] pitchValues, double[] rollValues, double[] heaveValues, int currentGear);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void CloseMotion();

    /// <summary>
    /// Each double[] is marshalled as a pointer to its first element, so no lengths are passed, and
    /// the arrays must be as long as the native side reads.
    /// </summary>
    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void OpenVibrations(double[] amplitudeMinMed, double[] amplitudeMinHigh,
    double[] calOffsetMed, double[] calOffsetHigh, double[] calSlopeMed, double[] calSlopeHigh, double sampleRateHz);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void AddDataVibrations(int index, double deltaTimeMs, double value);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetMedCalibrationVibrations(int index, double offset, double slope);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetHighCalibrationVibrations(int index, double offset, double slope);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetAmplitudeMinMedVibrations(int index, double value);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetAmplitudeMinHighVibrations(int index, double value);

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CalculateVibrations();

    [DllImport(dllLocation,
           CallingConvention = CallingConvention.Cdecl)]
    public static extern void CloseVibrations();
}
