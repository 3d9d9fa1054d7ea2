namespace API.RenmeZa
{
    /// <summary>
    /// Class containing readback keys which are in Vehicle Sim ECU DIS case.
    /// </summary>
    public class DisReadbackKeys
    {
        /// <summary>
        /// Hardware Id.
        /// </summary>
        public const string HardwareId = "HardwareId";

        /// <summary>
        /// Firmware Version.
        /// </summary>
        public const string FirmwareVer = "FirmwareVer";

        /// <summary>
        /// Input state.
        /// </summary>
        public const string InputState = "InputState";

        /// <summary>
        /// Input FPS.
        /// </summary>
        public const string InputFPS = "InputFPS";

        /// <summary>
        /// Vehicle simulation imu pitch.
        /// </summary>
        public const string ImuPitch = "ImuPitch";

        /// <summary>
        /// Vehicle simulation imu roll.
        /// </summary>
        public const string ImuRoll = "ImuRoll";

        /// <summary>
        /// Vehicle simulation imu heave.
        /// </summary>
        public const string ImuHeave = "ImuHeave";

        /// <summary>
        /// Vehicle simulation imu surge.
        /// </summary>
        public const string ImuSurge = "ImuSurge";

        /// <summary>
        /// Vehicle simulation imu sway.
        /// </summary>
        public const string ImuSway = "ImuSway";

        /// <summary>
        /// Vehicle simulation imu speed.
        /// </summary>
        public const string ImuSpeed = "ImuSpeed";

        /// <summary>
        /// Vehicle simulation lap time - lap number.
        /// </summary>
        public const string LtLapNumberCurrent = "LtLapNumberCurrent";

        /// <summary>
        /// Vehicle simulation lap time - current.
        /// </summary>
        public const string LtCurrent = "LtCurrent";

        /// <summary>
        /// Vehicle simulation lap time - total.
        /// </summary>
        public const string LtTotal = "LtTotal";

        /// <summary>
        /// Vehicle simulation lap time - best.
        /// </summary>
        public const string LtBest = "LtBest";

        /// <summary>
        /// Vehicle simulation lap time - current done.
        /// </summary>
        public const string LtCurrentDone = "LtCurrentDone";

        /// <summary>
        /// Vehicle simulation lap time - total done.
        /// </summary>
        public const string LtTotalDone = "LtTotalDone";
    }
}
