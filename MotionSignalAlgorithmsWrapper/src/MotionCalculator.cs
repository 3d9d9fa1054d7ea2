/*
 * Wraps the native motion and vibration functions in an instance that serialises calls with two
 * locks: one for the motion computation and its parameters, one for road-vibration calibration and
 * computation. The constructor opens the motion pipeline, InitializeVibrations opens the vibration
 * one, and Shutdown closes both. Calculate stores scaled pitch, roll and heave in an array read
 * back through properties. CalculateRoad refreshes a six-element short array that is exposed
 * directly.
 */
using System.Runtime.InteropServices;

namespace Motion.Signal.AlgorithmsWrapper;
public class MotionCalculator
{
    /// <summary>
    /// Number of shorts copied from the native vibrations result into _roadVibrations.
    /// </summary>
    private const int RoadVibrationsDataSize = 6;
    private IntPtr _intPtr;
    private readonly double[] _motionData;
    private readonly short[] _roadVibrations;
    /// <summary>
    /// _locker guards Calculate, ChangeValue and _globalIntensity, so a new intensity or parameter
    /// never lands partway through a calculation. _roadLocker does the same for the vibration
    /// setters and CalculateVibrations.
    /// </summary>
    private readonly object _locker;
    private readonly object _roadLocker;
    private double _globalIntensity;

    public double Pitch => _motionData[0];
    public double Roll => _motionData[1];
    public double Heave => _motionData[2];
    /// <summary>
    /// Returns the live array, which CalculateRoad overwrites in place, so a caller holding it sees
    /// later updates.
    /// </summary>
    public short[] RoadVibrations => _roadVibrations;
    public double GlobalIntensity 
    { 
        set
        {
            lock (_locker)
            {
                _globalIntensity = value;
            }
        }
    }

    public MotionCalculator(int degreesOfFreedom, double pitchPercent, double rollPercent, double pitchRollPercent, 
        double heavePercent, double sampleRateHz, double globalIntensity)
    {
        _locker = new();
        _roadLocker = new();
        BRANELORImport.OpenMotion(degreesOfFreedom, pitchPercent, rollPercent, pitchRollPercent, heavePercent, sampleRateHz);
        // Sized by degreesOfFreedom, but Calculate copies three values, so Marshal.Copy throws
        // unless degreesOfFreedom is at least 3.
        _motionData = new double[degreesOfFreedom];
        _roadVibrations = new short[RoadVibrationsDataSize];
        _globalIntensity = globalIntensity;
    }

    public void AddMotion(int freedomIndex, int numberOfMotion, double max, double[] percent, double[] hard, double[] soft, double[] softPercent)
    {
        BRANELORImport.AddMotion(freedomIndex, numberOfMotion, max, percent, hard, soft, softPercent);
    }

    public void ChangeValue(int parameterIndex, int freedomIndex, int motionIndex, int calibrationIndex, double value)
    {
        lock (_locker)
        {
            BRANELORImport.ChangeValue(parameterIndex, freedomIndex, motionIndex, calibrationIndex, value);
        }
    }

    public void Calculate(int biasMode, double[] pitchValues, double[] rollValues, double[] heaveValues, int currentGear)
    {
        lock (_locker)
        {
            _intPtr = BRANELORImport.Calculate(biasMode, pitchValues, rollValues, heaveValues, currentGear);
            Marshal.Copy(_intPtr, _motionData, 0, 3);
            // Scales by intensity/10: an intensity of 10 leaves the native result unchanged, while
            // 5 turns a pitch of 0.8 into 0.4.
            _motionData[0] *= _globalIntensity / 10d;
            _motionData[1] *= _globalIntensity / 10d;
            _motionData[2] *= _globalIntensity / 10d;
        }
    }

    /// <summary>
    /// Closes both native pipelines, including vibrations even if InitializeVibrations was never
    /// called.
    /// </summary>
    public void Shutdown()
    {
        BRANELORImport.CloseMotion();
        BRANELORImport.CloseVibrations();
    }

    public void InitializeVibrations(double[] amplitudeMinMed, double[] amplitudeMinHigh,
        double[] calOffsetMed, double[] calOffsetHigh, double[] calSlopeMed, double[] calSlopeHigh, double sampleRateHz)
    {
        BRANELORImport.OpenVibrations(amplitudeMinMed, amplitudeMinHigh, calOffsetMed, calOffsetHigh, calSlopeMed, calSlopeHigh, sampleRateHz);
    }

    public void AddDataVibrations(int index, double deltaTimeMs, double value)
    {
        BRANELORImport.AddDataVibrations(index, deltaTimeMs, value);
    }

    public void SetMedCalibrationVibrations(int index, double offset, double slope)
    {
        lock (_roadLocker)
        {
            BRANELORImport.SetMedCalibrationVibrations(index, offset, slope);
        }
    }

    public void SetHighCalibrationVibrations(int index, double offset, double slope)
    {
        lock (_roadLocker)
        {
            BRANELORImport.SetHighCalibrationVibrations(index, offset, slope);
        }
    }

    public void SetAmplitudeMinMedVibrations(int index, double value)
    {
        lock (_roadLocker)
        {
            BRANELORImport.SetAmplitudeMinMedVibrations(index, value);
        }
    }

    public void SetAmplitudeMinHighVibrations(int index, double value)
    {
        lock (_roadLocker)
        {
            BRANELORImport.SetAmplitudeMinHighVibrations(index, value);
        }
    }

    public void CalculateRoad()
    {
        IntPtr roadPtr;
        lock (_roadLocker)
        {
            roadPtr = BRANELORImport.CalculateVibrations();
        }

        Marshal.Copy(roadPtr, _roadVibrations, 0, RoadVibrationsDataSize);
    }

    public void CloseVibrations()
    {
        BRANELORImport.CloseVibrations();
    }
}
