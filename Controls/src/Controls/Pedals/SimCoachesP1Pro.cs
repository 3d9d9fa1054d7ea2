/*
 * Same conversion as the other pedal classes in this namespace but reads X minus Z: one signed
 * axis difference, scaled by a throttle or brake percentage and offset to 1500.
 */
using Controls.Common;
using Vortice.DirectInput;

namespace Controls.Pedals;

public class SimCoachesP1Pro : PedalsBase, IDevice
{
    private readonly int[] _axisData;
    private readonly int[] _calculatedData;

    public int NumberOfAxisData => 1;
    public int[] AxisData => _axisData;

    public int[] CalculatedData => _calculatedData;

    public string DeviceKey { get; private set; }

    public SimCoachesP1Pro(DeviceSettings settings) : base(settings)
    {
        _axisData = new int[NumberOfAxisData];
        _calculatedData = new int[NumberOfAxisData];
        DeviceKey = "Sim Coaches P1 Pro Pedals";
    }

    private const double PwmConversionSlope = 0.007629510948348211;
    private const double PwmConversionOffset = 1500;

    private double _slope;

    public void AddData(JoystickState joystickState)
    {
        if (joystickState is null)
        {
            _calculatedData[0] = 1500;
            return;
        }

        _axisData[0] = joystickState.X - joystickState.Z;

        _slope = ThrottleMax * (1 / 100.0);
        // A zero difference keeps the throttle gain but adds nothing, so the output is exactly
        // 1500.
        if (_axisData[0] < 0)
        {
            _slope = BrakesMax * (1 / 100.0);
        }
        // Brake example: difference -1000 with BrakesMax 50 gives -1000 × 0.00763 × 0.5 + 1500 ≈
        // 1496.2, truncated to 1496.
        _calculatedData[0] = (int)(_axisData[0] * PwmConversionSlope * _slope + PwmConversionOffset);
    }
}
