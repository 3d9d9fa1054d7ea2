namespace SRTA
{
    /// <summary>
    /// The expected states from SRTA embedded device.
    /// This enum should match the MasterController state enumeration
    /// </summary>
    public enum EmbedMotionStates
    {
        /// <summary>
        /// Values are compared with the device's raw state number, so the order must match the
        /// device's and must not change.
        /// </summary>
        Initialize,
        DrivePowerOff,
        DrivePowerOn,
        Homing,
        Homed,
        Stancing,
        Stanced,
        Motion,
        Landing,
        Landed,
        Alarm,
        Fault,
        Shutdown,
        FirmwareUpdateReady,
        FirmwareUpdateTick,
        FirmwareUpdateTock,
        FirmwareUpdateDone,
        FirmwareUpdateActivated,
        FirmwareUpdateError,
        HomingAlmostDone
    }

    /// <summary>
    /// State requests sent to the device: the number of the requested EmbedMotionStates state.
    /// </summary>
    public static class SrtaMotionStateRequests
    {
        public const int Shutdown = (int)EmbedMotionStates.Shutdown;
        public const int FirmwareUpdateStarted = (int)EmbedMotionStates.FirmwareUpdateReady;
    }
}
