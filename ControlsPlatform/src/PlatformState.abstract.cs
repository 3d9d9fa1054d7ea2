/*
 * Declares the contract for platform state logic: events that report state and ask for board
 * states or commands, a settable state, start and stop, and handlers for board reports.
 */
using System;
using SRTA;

namespace Controls.Platform
{
	internal abstract class PlatformStateBase
	{
		internal abstract event EventHandler<PlatformStateEventArgs> StateChanged;
		internal abstract event EventHandler<EmbedStateEventArgs> RequestEmbedState;
		internal abstract event EventHandler<EmbedCommandEventArgs> RequestEmbedCommand;

		internal abstract PlatformStates State { get; set; }

		internal abstract void Start();

		internal abstract void Stop();
		internal abstract void OnEmbedConnectState(object sender, SrtaProcessorEventArgs e);


		internal abstract void OnEmbedDisState(object sender, EmbedStateEventArgs e);
	}
}
