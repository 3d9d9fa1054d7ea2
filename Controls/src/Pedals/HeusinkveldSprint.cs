/*
 * Converts the RotationX minus RotationY difference of a DirectInput state into one pedal output,
 * using the throttle or brake percentage from PedalsBase as a gain and 1500 as centre.
 */
using Controls.Pedals;
using Controls.Common;
using Vortice.DirectInput;

namespace Pedals;

public class HeusinkveldSprint : PedalsBase, IDevice
{
    private readonly int[] _axisData;
    private readonly int[] _calculatedData;

    public int NumberOfAxisData => 1;
    public int[] AxisData => _axisData;

    public int[] CalculatedData => _calculatedData;

    public string DeviceKey { get; private set; }

    public HeusinkveldSprint(DeviceSettings settings) : base(settings)
    {
        _axisData = new int[NumberOfAxisData];
        _calculatedData = new int[NumberOfAxisData];
        DeviceKey = "Heusinkveld Sim Pedals Sprint";
    }

    private const double PwmConversionSlope = 0.007629510948348211;
    private const double PwmConversionOffset = 1500;

    /// <summary>
    /// Recomputed on every AddData call, so it only holds the gain of the latest sample.
    /// </summary>
    private double _slope;

    public void AddData(JoystickState joystickState)
    {
        if (joystickState is null)
        {
            // A missing state resets the output to centre; AxisData keeps its previous value.
            _calculatedData[0] = 1500;
            return;
        }

        _axisData[0] = joystickState.RotationX - joystickState.RotationY;

        _slope = ThrottleMax * (1 / 100.0);
        if (_axisData[0] < 0)
        {
            _slope = BrakesMax * (1 / 100.0);
        }
        _calculatedData[0] = (int)(_axisData[0] * PwmConversionSlope * _slope + PwmConversionOffset);
    }
}
