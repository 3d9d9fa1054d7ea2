/*
 * Creates the platform state handler; the version is only logged, and every value gives a
 * PlatformState.
 */
using BranelorLogger;
using System;

namespace Motion.Platform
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
