/*
 * Reads the X axis from a DirectInput joystick state and keeps both the raw value and a scaled
 * value offset by 1000, each in a one-element array. AddData overwrites these arrays in place, so
 * callers holding AxisData or CalculatedData see the new values after each call.
 */
using Controls.Common;
using Motion.Signal.Common.Algorithms;
using Vortice.DirectInput;

namespace Controls.Steering.Generic;
public class SteeringAxisX : IDevice
{
    private readonly int[] _axisData;
    private readonly int[] _calculatedData;
    private const double PwmConversionSlope = 0.015259021896696421;
    private const double PwmConversionOffset = 1000d;
    public IAlgorithmDictionary<string, double> Parameters { get; }
    public int NumberOfAxisData { get => 1; }
    public int[] AxisData
    {
        get
        {
            return _axisData;
        }
    }

    public int[] CalculatedData
    {
        get
        {
            return _calculatedData;
        }
    }

    public string DeviceKey { get; private set; }

    public SteeringAxisX(DeviceSettings settings)
    {
        // Sized from NumberOfAxisData, which is 1, so only index 0 exists.
        _axisData = new int[NumberOfAxisData];
        _calculatedData = new int[NumberOfAxisData];

        DeviceKey = "Generic";
    }
    
    public void AddData(JoystickState joystickState)
    {
        if (joystickState == null)
        {
            // On null, the output falls back to the neutral centre; the axis value stays as it
            // was.
            _calculatedData[0] = 1500;
            return;
        }

        _axisData[0] = joystickState.X;
        // The cast truncates toward zero: X = 0 gives 1000, and X = 32768 gives 500.0076 + 1000,
        // stored as 1500.
        _calculatedData[0] = (int)(joystickState.X * PwmConversionSlope + PwmConversionOffset);
    }
}
