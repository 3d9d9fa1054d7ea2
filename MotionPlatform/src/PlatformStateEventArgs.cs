/*
 * Carries the new platform state when a StateChanged event is raised.
 */
using System;

namespace Motion.Platform
{
    public class PlatformStateEventArgs : EventArgs
    {
        public PlatformStates State { get; set; }

        public PlatformStateEventArgs(PlatformStates state)
        {
            State = state;
        }
    }
}
