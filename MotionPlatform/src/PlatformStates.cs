/*
 * Platform-level states that PlatformState moves between, each change checked by
 * ValidateTransition.
 */
namespace Motion.Platform
{
    public enum PlatformStates
    {
        Disconnected,
        Off,
        TurningOn,
        On,
        TurningOff,
        ControllerFault,
        EmbedFault,
        Alarm,
        AlarmLanded,
        FirmwareUpdating,
        FirmwareUpdateError,
        FirmwareUpdateDone,
        Rebooting
    }

}
