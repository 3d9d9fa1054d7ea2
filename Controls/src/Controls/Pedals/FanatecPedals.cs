/*
 * Turns one DirectInput state into a single pedal output: the difference of two axes gives a
 * signed value, and AddData scales it by the throttle or brake percentage held in PedalsBase and
 * shifts it to sit around 1500.
 */
using Controls.Common;
using Vortice.DirectInput;

namespace Controls.Pedals
{
    public class FanatecPedals : PedalsBase, IDevice
    {
        private readonly int[] _axisData;
        private readonly int[] _calculatedData;

        public int NumberOfAxisData => 1;
        public int[] AxisData => _axisData;

        public int[] CalculatedData => _calculatedData;

        public string DeviceKey { get; private set; }

        public FanatecPedals(DeviceSettings settings) : base(settings)
        {
            _axisData = new int[NumberOfAxisData];
            _calculatedData = new int[NumberOfAxisData];
            DeviceKey = "FANATEC Wheel";
        }

        private const double PwmConversionSlope = 0.007629510948348211;
        private const double PwmConversionOffset = 1500;

        private double _slope;

        public void AddData(JoystickState joystickState)
        {
            if (joystickState is null)
            {
                // With no state, the output goes straight to the centre value and the last raw
                // axis value is kept.
                _calculatedData[0] = 1500;
                return;
            }

            _axisData[0] = joystickState.RotationZ - joystickState.Y;

            // Percentages become gains: a non-negative difference uses ThrottleMax, a negative one
            // BrakesMax.
            _slope = ThrottleMax * (1 / 100.0);
            if (_axisData[0] < 0)
            {
                _slope = BrakesMax * (1 / 100.0);
            }
            // Example: difference 1000 with ThrottleMax 100 gives 1000 × 0.00763 × 1.0 + 1500 ≈
            // 1507.6, which the cast truncates to 1507.
            _calculatedData[0] = (int)(_axisData[0] * PwmConversionSlope * _slope + PwmConversionOffset);

        }
    }
}
