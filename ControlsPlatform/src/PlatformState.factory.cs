/*
 * Logs the requested version and returns a new PlatformState whatever that version is.
 */
using BranelorLogger;

namespace Controls.Platform
{
	internal static class PlatformStateFactory
	{
		internal static PlatformStateBase Create(int stateMachineVersion)
		{
			BranelorLog.Log.Debug($"Platform State Machine Version: {stateMachineVersion}");
			return new PlatformState();
		}
	}
}
