/*
 * Defines the state and key sets used by the platform code: board states, host platform states,
 * configuration keys and readback channels.
 */
namespace Controls.Platform
{
	/// <summary>
	/// Board states travel to and from the board as ints, so the member order fixes their numbers.
	/// </summary>
	public enum EmbedDisStates { Initialize = 0, Homing, Standby, Ready, SlowDown, Shutdown, Fault, FirmwareUpdateReady, FirmwareUpdateTick, FirmwareUpdateTock, FirmwareUpdateDone, FirmwareUpdateActivated, FirmwareUpdateError, }
	public enum PlatformStates { Disconnected = 0, Off, TurningOn, On, TurningOff, GotoReady, Ready, SlowingDown, ControllerFault, EmbedFault, FirmwareUpdating, FirmwareUpdateError, FirmwareUpdateDone, Rebooting }

	public enum SrtaDisConfiguration
	{
		LtTotalLaps,  // 0
		LtRaceTime,   // 1
		ImuZeroCalPitch, // 2
		ImuZeroCalRoll   // 3
	};

public enum SrtaDisReadbacks
	{
		Info,
		InputState,
		InputFPS,
		ImuPitch,
		ImuRoll,
		ImuHeave,
		ImuSurge,
		ImuSway,
		ImuSpeed,
		LtLapNumberCurrent,
		LtCurrent,
		LtTotal,
		LtBest,
		LtCurrentDone,
		LtTotalDone
	};
}
