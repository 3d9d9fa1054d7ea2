/*
 * Holds the names of the pedal parameters and their maximum throttle and brake values, which
 * DeviceProvider passes to each created device.
 */
namespace Controls.Common
{
    public class DeviceParameterKeys
    {
        public const string ThrottleMax = "ThrottleMax";
        public const string BrakesMax = "BrakesMax";
    }

    public class PedalsSettings
    {
        public double ThrottleMax { get; set; }
        public double BrakesMax { get; set; }
    }

    public class DeviceSettings
    {
        public PedalsSettings Pedals { get; private set; } = new ();
    }
}
