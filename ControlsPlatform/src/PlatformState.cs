/*
 * Tracks the platform state in a state machine and keeps it in step with the embedded board. Board
 * reports arrive through OnEmbedDisState and OnEmbedConnectState and are mapped to platform
 * states. Requested changes are acknowledged only when ValidateTransition allows them. After a
 * change, OnStateChanged may ask the board for a matching state, and the WaitForState thread then
 * expects the board to report that state within a second, or else it moves the platform to
 * ControllerFault.
 */
using System;
using System.Threading;
using BranelorLogger;
using Motion.Common;
using SRTA;

namespace Controls.Platform
{
	internal class PlatformState : PlatformStateBase
	{
		/// <summary>
		/// How long WaitForState waits for a board report after a request before falling back to
		/// ControllerFault.
		/// </summary>
		private const int WaitTimeoutMs = 1000;

		private readonly object _embedStateLocker = new object();
		private readonly StateMachine<PlatformStates> _stateMachine;

		/// <summary>
		/// Set on every write of EmbedDisState and consumed by WaitOne in WaitForState; one Set
		/// releases one wait.
		/// </summary>
		private readonly AutoResetEvent _embedStateChanged ;

		private readonly object _waitLocker = new object();
		/// <summary>
		/// Last reported board state, guarded by _embedStateLocker because board event handlers
		/// write it and the wait thread reads it.
		/// </summary>
		private EmbedDisStates _embedDisState;
		private bool _waitShutdownRequest;
		private Thread _waitThread;

		internal override event EventHandler<PlatformStateEventArgs> StateChanged;
		internal override event EventHandler<EmbedStateEventArgs> RequestEmbedState;
		internal override event EventHandler<EmbedCommandEventArgs> RequestEmbedCommand;

		internal override PlatformStates State
		{
			get => _stateMachine.State;
			set
			{
				// Writing only on change keeps a repeated board report, such as a second Standby,
				// from being passed to the state machine again.
				if (_stateMachine.State != value)
				{
					_stateMachine.State = value;
				}
			}
		}

		public EmbedDisStates EmbedDisState
		{
			get { lock(_embedStateLocker) { return _embedDisState; } }
			set
			{
				lock(_embedStateLocker) { _embedDisState = value; }
				// The event is set after the lock is released and on every write, even when the
				// same state is written again.
				_embedStateChanged.Set();
			}
		}


		internal PlatformState()
		{
			_stateMachine = new StateMachine<PlatformStates>();
			_embedStateChanged = new AutoResetEvent(false);
		}

		internal override void Start()
		{
			// first set the state machine, to handle the state requests.
			_stateMachine.NewStateRequested += OnNewStateRequested;
			_stateMachine.StateChanged += OnStateChanged;
			_stateMachine.SetInitialState(PlatformStates.Disconnected);
			_stateMachine.Start();

			// The wait thread idles on _waitLocker until RequestState or Stop pulses it.
			_waitThread = new Thread(WaitForState);
			_waitThread.Start();
		}

		internal override void OnEmbedDisState(object sender, EmbedStateEventArgs e)
		{
			// The cast relies on EmbedDisStates members matching the board's numbering.
			OnEmbedState((EmbedDisStates)e.State);
		}


		internal override void Stop()
		{
			BranelorLog.Log.Debug("Stopping");
			_stateMachine.NewStateRequested -= OnNewStateRequested;
			_stateMachine.StateChanged -= OnStateChanged;
			_stateMachine.Stop();
			// Request wait thread to stop
			lock(_waitLocker)
			{
				// If the wait thread is inside WaitOne rather than Monitor.Wait, the pulse finds
				// no waiter, but the flag is checked before the next Monitor.Wait, so the loop
				// still ends.
				_waitShutdownRequest = true;
				Monitor.Pulse(_waitLocker);
			}

			// Join returns false if the thread has not ended within three seconds; the result is
			// only logged.
			var result = _waitThread.Join(3000);
			BranelorLog.Log.Debug($"Done, _waitThread.Join result: {result}");
		}

		private void OnNewStateRequested(object sender, StateRequestEventArgs<PlatformStates> e)
		{
			// A request is acknowledged only when ValidateTransition returns true; otherwise this
			// handler does nothing.
			if (ValidateTransition(e.RequestState, e.CurrentState))
			{
				_stateMachine.AcknowledgeStateRequest();
			}
		}

		private void OnStateChanged(object sender, StateChangedEventArgs<PlatformStates> e)
		{
			BranelorLog.HighFreqLog.Debug($"PlatformState::OnStateChanged, Current state: {e.State}, previous state: {e.PreviousState}");
			StateChanged?.Invoke(this, new PlatformStateEventArgs(e.State));
			// Listeners are told of the new state before any board request for it is sent.
			OnStateChanged(e.PreviousState, e.State);
		}

		private void RequestState(EmbedDisStates state)
		{
			// The expected state is stored and the event reset before the request is sent, so a
			// very fast board reply is not discarded.
			_expectedState = state;
			_embedStateChanged.Reset();
			RequestEmbedState?.Invoke(this, new EmbedStateEventArgs((int)state));
			// The pulse frees WaitForState from Monitor.Wait so the one-second wait for this
			// request starts; it has an effect only while that thread is in Monitor.Wait.
			lock(_waitLocker) { Monitor.Pulse(_waitLocker); }
		}

		/// <summary>
		/// Board state last asked for; WaitForState compares the next report against it.
		/// </summary>
		private EmbedDisStates _expectedState;
		private void WaitForState()
		{
			while(true)
			{
				lock(_waitLocker)
				{
					if(!_waitShutdownRequest) { Monitor.Wait(_waitLocker); }
					if(_waitShutdownRequest) { break; }
				}

				// Any recorded board state releases this wait, so the first report after the
				// request decides the outcome. For example, after a Homing request, a Fault report
				// within 1000 ms fails the comparison and leads to ControllerFault.
				var gotSignal = _embedStateChanged.WaitOne(WaitTimeoutMs);
				if (gotSignal)
				{
					if(EmbedDisState == _expectedState)
					{
						// Excactly what expected, continue to next expectation.
						continue;
					}
				}
				
				// ValidateTransition accepts ControllerFault from every state except Disconnected.
				State = PlatformStates.ControllerFault;
				if (!gotSignal)
				{
					BranelorLog.Log.Error("Timeout occured");
				}
				BranelorLog.Log.Error($"Failed to change state to: {_expectedState}, current state: {EmbedDisState}");
			}
		}

		private void RequestCommand(SrtaCommands command)
		{
			RequestEmbedCommand?.Invoke(this, new EmbedCommandEventArgs(command));
		}

		// Block invalid request
		protected virtual bool ValidateTransition(PlatformStates requestState, PlatformStates currentState)
		{
			bool result = false;

			// Disconnected is accepted as a source for most targets, so a board that reconnects
			// mid-operation can move the platform straight to the state it reports, such as
			// Disconnected to Ready.
			switch(requestState)
			{
				case PlatformStates.TurningOn:
					if (currentState == PlatformStates.Off || currentState == PlatformStates.Disconnected)
					{
						result = true;
					}
					break;

				case PlatformStates.On:
					if (currentState == PlatformStates.TurningOn || currentState == PlatformStates.SlowingDown || currentState == PlatformStates.Disconnected)
					{
						result = true;
					}
					break;

				case PlatformStates.TurningOff:
					if (currentState == PlatformStates.On || currentState == PlatformStates.TurningOn || currentState == PlatformStates.Disconnected)
					{
						result = true;
					}
					break;

				case PlatformStates.Off:
					// Off is reachable from Rebooting or FirmwareUpdateError, so a board that
					// restarts into Initialize or Shutdown brings the platform back to Off.
					if (currentState == PlatformStates.TurningOff || currentState == PlatformStates.Disconnected || currentState == PlatformStates.Rebooting || currentState == PlatformStates.FirmwareUpdateError)
					{
						result = true;
					}
					break;

				case PlatformStates.GotoReady:
					if (currentState == PlatformStates.On || currentState == PlatformStates.Disconnected)
					{
						result = true;
					}
					break;

				case PlatformStates.Ready:
					if (currentState == PlatformStates.GotoReady || currentState == PlatformStates.Disconnected)
					{
						result = true;
					}
					break;

				case PlatformStates.SlowingDown:
					if (currentState == PlatformStates.Ready || currentState == PlatformStates.Disconnected)
					{
						result = true;
					}
					break;
				case PlatformStates.ControllerFault:
					// While Disconnected, a ControllerFault raised by a wait timeout is refused,
					// so the lost connection stays visible.
					if (currentState != PlatformStates.Disconnected)
					{
						result = true;
					}
					break;
				case PlatformStates.Disconnected:
				case PlatformStates.EmbedFault:
					// Disconnected and EmbedFault are accepted from every state.
					result = true;
					break;

				case PlatformStates.FirmwareUpdating:
					// A FirmwareUpdateReady report outside Off is refused, so a firmware update
					// can only start from Off.
					if (currentState == PlatformStates.Off)
					{
						result = true;
					}
					break;

				case PlatformStates.FirmwareUpdateError:
					if (currentState == PlatformStates.FirmwareUpdating)
					{
						result = true;
					}
					break;
				case PlatformStates.Rebooting:
					if (currentState == PlatformStates.FirmwareUpdating || currentState == PlatformStates.FirmwareUpdateError || currentState == PlatformStates.Off)
					{
						result = true;
					}
					break;
			}
			// A target state with no case, such as FirmwareUpdateDone, leaves result false and is
			// refused.
			return result;
		}

		// Change Embedd state according changes in the Game-interface
		protected virtual void OnStateChanged(PlatformStates previousState, PlatformStates currentState)
		{
			// Requests are sent only when the recorded board state precedes the one requested. A
			// user-set TurningOn while the board is in Shutdown asks for Homing. A TurningOn
			// reached because the board reported Homing finds Homing already recorded and sends
			// nothing.
			var state = EmbedDisState;
			switch(currentState)
			{
				case PlatformStates.TurningOn:
					if(state == EmbedDisStates.Shutdown) { RequestState(EmbedDisStates.Homing); }
					break;
				case PlatformStates.TurningOff:
					if(state == EmbedDisStates.Standby) { RequestState(EmbedDisStates.Shutdown); }
					break;
				case PlatformStates.GotoReady:
					if(state == EmbedDisStates.Standby) { RequestState(EmbedDisStates.Ready); }
					break;
				case PlatformStates.SlowingDown:
					if(state == EmbedDisStates.Ready) { RequestState(EmbedDisStates.SlowDown); }
					break;
				case PlatformStates.Rebooting:
					// Rebooting asks for a reset whatever the recorded board state; the controller
					// turns this into ResetBoard on the processor.
					RequestCommand(SrtaCommands.ResetBoard);
					break;
			}
		}

		// Translate SRTA connection state into platform states
		internal override void OnEmbedConnectState(object sender, SrtaProcessorEventArgs e)
		{
			// Only a lost connection is handled. During Rebooting or FirmwareUpdateError the state
			// is kept, a disconnect during FirmwareUpdating becomes FirmwareUpdateError, and any
			// other state becomes Disconnected.
			if(e.State == SrtaProcessorState.EmbedDisconnected)
				if (State != PlatformStates.Rebooting && State != PlatformStates.FirmwareUpdateError)
					State = State == PlatformStates.FirmwareUpdating ? PlatformStates.FirmwareUpdateError : PlatformStates.Disconnected;
		}

		protected virtual void OnEmbedState(EmbedDisStates state)
		{
			BranelorLog.Log.Debug(state.ToString());
			// The board state is recorded before the platform state changes, so OnStateChanged and
			// the wait thread both see this report.
			EmbedDisState = state;

			switch(state)
			{
				case EmbedDisStates.Fault:
					State = PlatformStates.EmbedFault;
					break;
				case EmbedDisStates.Homing:
					State = PlatformStates.TurningOn;
					break;
				case EmbedDisStates.Standby:
					State = PlatformStates.On;
					break;
				case EmbedDisStates.Ready:
					State = PlatformStates.Ready;
					break;
				case EmbedDisStates.SlowDown:
					State = PlatformStates.SlowingDown;
					break;
				case EmbedDisStates.Initialize:
				case EmbedDisStates.Shutdown:
					State = PlatformStates.Off;
					break;
				case EmbedDisStates.FirmwareUpdateReady:
					State = PlatformStates.FirmwareUpdating;
					break;
				case EmbedDisStates.FirmwareUpdateError:
					State = PlatformStates.FirmwareUpdateError;
					break;
				// Progress and completion reports only update the recorded board state; the
				// platform stays in FirmwareUpdating until FirmwareUpdateActivated moves it to
				// Rebooting.
				case EmbedDisStates.FirmwareUpdateTick:
				case EmbedDisStates.FirmwareUpdateTock:
				case EmbedDisStates.FirmwareUpdateDone:
					break;
				case EmbedDisStates.FirmwareUpdateActivated:
					State = PlatformStates.Rebooting;
					break;
			}
		}
	}
}
