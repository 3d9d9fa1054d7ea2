/*
 * Wraps an SrtaProcessor and a PlatformState behind one object. Board connection and board-state
 * events from the processor are fed into the state logic, and the state logic's requests for a
 * board state or a board reset are passed back to the processor. Start wires up these events and
 * starts both parts; Stop reverses the wiring. Controls data and configuration go straight to the
 * processor.
 */
using System;
using System.Collections.Generic;
using SRTA;

namespace Controls.Platform
{
	public class PlatformController
	{
		private readonly SrtaProcessor _srtaProcessor;
		private readonly PlatformState _platformState;

		public event EventHandler<PlatformStateEventArgs> StateChanged;
		public event EventHandler<EmbedReadbacksEventArgs> Readbacks;

		public PlatformStates State
		{
			get => _platformState.State;
			// Writes go to PlatformState, which passes a value to its state machine only when it
			// differs from the current state.
			set => _platformState.State = value;
		}

		private void OnStateChanged(object sender, PlatformStateEventArgs e) { StateChanged?.Invoke(this, e); }

		public bool FwUpdateStarted => _srtaProcessor.FwUpdateStarted;

		public PlatformController(SrtaSettings srtaSettings)
		{
			_srtaProcessor = new SrtaProcessor
			{
				PublishDiagnostics = srtaSettings.ActuatorDiagnostics,
				ClientIp = srtaSettings.ClientIp,
				ServerIp = srtaSettings.ServerIp,
				UdpPort = srtaSettings.UdpPort
			};

			_platformState = new PlatformState();
		}

		public void Start()
		{
			// The state logic is subscribed and started before the processor, so board events
			// raised as soon as the processor starts find its state machine already running.
			_platformState.StateChanged += OnStateChanged;
			_platformState.RequestEmbedState += OnRequestEmbedState;
			_platformState.RequestEmbedCommand += OnRequestEmbedCommand;
			_platformState.Start();

			_srtaProcessor.StateChanged += OnEmbedConnectState;
			_srtaProcessor.EmbedStateChanged += OnEmbedState;
			_srtaProcessor.EmbedReadbacks += OnEmbedReadbacks;
			_srtaProcessor.Start();
		}

		public void Stop()
		{
			// The processor is stopped first, so no further board events reach the state logic
			// while it shuts down.
			_srtaProcessor.Stop();
			_srtaProcessor.StateChanged -= OnEmbedConnectState;
			_srtaProcessor.EmbedStateChanged -= OnEmbedState;
			_srtaProcessor.EmbedReadbacks -= OnEmbedReadbacks;

			_platformState.Stop();
			_platformState.StateChanged -= OnStateChanged;
			_platformState.RequestEmbedState -= OnRequestEmbedState;
			_platformState.RequestEmbedCommand -= OnRequestEmbedCommand;
		}

		private void OnRequestEmbedState(object sender, EmbedStateEventArgs e)
		{
			_srtaProcessor.EmbedState = e.State;
		}

		private void OnRequestEmbedCommand(object sender, EmbedCommandEventArgs e)
		{
			// Only ResetBoard is acted on; any other command is ignored.
			if (e.Command == SrtaCommands.ResetBoard)
			{
				_srtaProcessor.ResetBoard();
			}
		}

		private void OnEmbedConnectState(object sender, SrtaProcessorEventArgs e)
		{
			_platformState.OnEmbedConnectState(sender, e);
		}

		private void OnEmbedState(object sender, EmbedStateEventArgs e)
		{
			_platformState.OnEmbedDisState(sender, e);
		}

		private void OnEmbedReadbacks(object sender, EmbedReadbacksEventArgs e)
		{
			// Readbacks are passed on unchanged, with the controller as sender.
			Readbacks?.Invoke(this, e);
		}

		public void Calculate(int[] controlsData)
		{
			_srtaProcessor.AddControlsData(controlsData);
		}

		public void SendConfiguration(Dictionary<SrtaConfiguration, double> configuration)
		{
			_srtaProcessor.SendConfiguration(configuration);
		}
	}

	public class PlatformStateEventArgs : EventArgs
	{
		public PlatformStates State { get; set; }

		public PlatformStateEventArgs(PlatformStates state)
		{
			State = state;
		}
	}
}
