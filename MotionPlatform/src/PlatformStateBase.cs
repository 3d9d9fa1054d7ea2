/*
 * Abstract contract for platform state handling: a State property, Start and Stop, handlers for
 * board connection and motion-state reports, and events announcing state changes and asking for a
 * board state or command.
 */
using System;

namespace Motion.Platform
{
    internal abstract class PlatformStateBase
    {
        internal abstract event EventHandler<PlatformStateEventArgs> StateChanged;
        internal abstract event EventHandler<SRTA.EmbedStateEventArgs> RequestEmbedState;
        internal abstract event EventHandler<SRTA.EmbedCommandEventArgs> RequestEmbedCommand;

        internal abstract PlatformStates State { get; set; }
        internal abstract void Start();
        internal abstract void Stop();
        internal abstract void OnEmbedConnectState(object sender, SRTA.SrtaProcessorEventArgs e);
        internal abstract void OnEmbedMotionState(object sender, SRTA.EmbedStateEventArgs e);
    }
}
