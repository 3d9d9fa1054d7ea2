/*
 * The contract each plug-in device implements: it takes a joystick state and exposes its raw and
 * calculated axis values.
 */
using Motion.Signal.Common.Algorithms;
using Vortice.DirectInput;

namespace Controls.Common
{
    public interface IDevice
    {
        IAlgorithmDictionary<string, double> Parameters { get; }

        int NumberOfAxisData { get; }
        int[] AxisData { get; }

        int []CalculatedData { get; }

        string DeviceKey { get; }

        void AddData(JoystickState joystickState);
    }
}
