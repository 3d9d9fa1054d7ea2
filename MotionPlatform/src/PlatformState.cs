/*
 * Turns motion states reported by the embed board into platform states and drives the board toward
 * the motion state each platform state needs. Every change to State goes through a StateMachine,
 * and OnNewStateRequested acknowledges it only when ValidateTransition accepts the pair of states.
 * Entering TurningOn, TurningOff or Rebooting makes OnStateChanged raise RequestEmbedState or
 * RequestEmbedCommand. A background thread started by Start then times each state request and sets
 * ControllerFault if the board does not report the requested state within WaitTimeoutMs. Board
 * reports, state requests and the wait thread share _expectedState, _embedStateChanged and the
 * flags guarded by _waitLocker.
 */
using BranelorLogger;
using Motion.Common;
using SRTA;
using System;

namespace Motion.Platform
{
    internal class PlatformState : PlatformStateBase
    {
        internal override event EventHandler<PlatformStateEventArgs> StateChanged;
        internal override event EventHandler<EmbedStateEventArgs> RequestEmbedState;
        internal override event EventHandler<EmbedCommandEventArgs> RequestEmbedCommand;

        /// <summary>
        /// Assigning the current value does nothing, so it raises no state request.
        /// </summary>
        internal override PlatformStates State {
            get => _stateMachine.State;
            set {
                if (_stateMachine.State != value)
                    _stateMachine.State = value;
            }
        }

        /// <summary>
        /// Holds the last motion state reported by the board; it is locked because board callbacks
        /// write it while the wait thread and state handlers read it.
        /// </summary>
        public SRTA.EmbedMotionStates EmbedMotionState {
            get {
                lock (_embedStateLocker) { return _embedMotionState; }
            }
            set {
                lock (_embedStateLocker) { _embedMotionState = value; }
                // Wakes the wait thread only for the requested state, after the lock is released; the
                // event stays set until a wait consumes it or RequestState resets it.
                if (value == _expectedState)
                    _embedStateChanged.Set();
            }
        }
        private readonly object _embedStateLocker = new object();

        internal PlatformState()
        {
            _stateMachine = new StateMachine<PlatformStates>();
            // Starts unsignaled, so a wait only succeeds after a matching board report.
            _embedStateChanged = new System.Threading.AutoResetEvent(false);
        }

        internal override void Start()
        {
            _stateMachine.NewStateRequested += OnNewStateRequested;
            _stateMachine.StateChanged += OnStateChanged;
            // The platform starts as Disconnected until the board reports a motion state.
            _stateMachine.SetInitialState(PlatformStates.Disconnected);
            _stateMachine.Start();

            // The wait thread is started after the state machine, and it runs until Stop sets the
            // shutdown flag.
            _waitThread = new System.Threading.Thread(new System.Threading.ThreadStart(WaitForState));
            _waitThread.Start();
        }

        internal override void OnEmbedMotionState(object sender, EmbedStateEventArgs e)
        {
            // The board sends the state as an int, which is cast straight to EmbedMotionStates.
            OnEmbedMotionState((SRTA.EmbedMotionStates)e.State);
        }

        internal override void Stop()
        {
            BranelorLog.Log.Debug($"Stopping");
            _stateMachine.NewStateRequested -= OnNewStateRequested;
            _stateMachine.StateChanged -= OnStateChanged;
            _stateMachine.Stop();

            // The flag is set and pulsed under the same lock the wait thread uses, so the thread
            // either leaves Monitor.Wait or sees the flag at its next check.
            lock (_waitLocker)
            {
                _waitShutdownRequest = true;
                System.Threading.Monitor.Pulse(_waitLocker);
            }
            // Join gives up after 3000 ms and returns false if the thread is still inside a timed
            // wait; the result is only logged.
            var result = _waitThread.Join(3000);
            BranelorLog.Log.Debug($"Done, _waitThread.Join result: {result}");
        }

        private void OnNewStateRequested(object sender, StateRequestEventArgs<PlatformStates> e)
        {
            // Only transitions accepted by ValidateTransition are acknowledged.
            if (ValidateTransition(e.RequestState, e.CurrentState))
                _stateMachine.AcknowledgeStateRequest();
        }

        private void OnStateChanged(object sender, StateChangedEventArgs<PlatformStates> e)
        {
            BranelorLog.HighFreqLog.Debug($"PlatformState::OnStateChanged, Current state: {e.State}, previous state: {e.PreviousState}");
            // The public event is raised before the entry actions, so listeners see the new state
            // before any board request goes out.
            StateChanged?.Invoke(this, new PlatformStateEventArgs(e.State));
            OnStateChanged(e.PreviousState, e.State);
        }

        private void RequestState(SRTA.EmbedMotionStates state)
        {
            // The expected state is stored and the event reset before the request is sent, so a
            // very fast board reply is not discarded.
            _expectedState = state;
            _embedStateChanged.Reset();
            // PlatformController handles this event by setting the processor's EmbedState.
            RequestEmbedState?.Invoke(this, new EmbedStateEventArgs((int)state));
            lock (_waitLocker)
            {
                // The flag keeps the request for the wait thread when it is not in Wait at this
                // moment, so every request is timed.
                _stateRequested = true;
                System.Threading.Monitor.Pulse(_waitLocker);
            }
        }

        /// <summary>
        /// Runs on its own thread; each round takes one pending request and waits up to
        /// WaitTimeoutMs for the board to report it.
        /// </summary>
        private void WaitForState()
        {
            while (true)
            {
                lock (_waitLocker)
                {
                    // Blocks until a request or shutdown; spurious wakeups also start a timed
                    // check. The flag is checked first, so a Stop while the thread was busy is not missed.
                    if (!_waitShutdownRequest && !_stateRequested)
                        System.Threading.Monitor.Wait(_waitLocker);
                    if (_waitShutdownRequest)
                        break;
                    _stateRequested = false;
                }

                var signaled = _embedStateChanged.WaitOne(WaitTimeoutMs);
                // Success needs the requested board state reported within WaitTimeoutMs, even if
                // the board has moved on since. Each request resets the event, so a signal answers
                // the latest one; a request made during a wait that timed out is timed anew.
                lock (_waitLocker)
                {
                    if (signaled)
                        _stateRequested = false;
                    if (signaled || _stateRequested)
                        continue;
                }

                // ControllerFault passes validation from every state except Disconnected, so a
                // timeout while disconnected leaves the state as it is.
                State = PlatformStates.ControllerFault;
                
                if (!signaled)
                    BranelorLog.Log.Error("Timeout occured");

                BranelorLog.Log.Error($"Failed to change state to: {_expectedState}, current state: {EmbedMotionState}");
            }
        }

        private void RequestCommand(SRTA.SrtaCommands command)
        {
            // PlatformController acts only on ResetBoard and ignores other commands.
            RequestEmbedCommand?.Invoke(this, new EmbedCommandEventArgs(command));
        }

        /// <summary>
        /// Allows only the listed pairs and returns false for anything else; FirmwareUpdateDone has
        /// no case, so a request for it is never accepted.
        /// </summary>
        protected virtual bool ValidateTransition(PlatformStates requestState, PlatformStates currentState)
        {
            bool returnValue = false;
            switch (requestState)
            {
                case PlatformStates.TurningOn:
                    // For example, TurningOn is rejected from On or Alarm.
                    if (currentState == PlatformStates.Off || currentState == PlatformStates.Disconnected)
                        returnValue = true;
                    break;
                case PlatformStates.On:
                    // On is accepted from Disconnected, so a board that reconnects while already
                    // Stanced or in Motion can go straight to On.
                    if (currentState == PlatformStates.TurningOn || currentState == PlatformStates.Disconnected)
                        returnValue = true;
                    break;
                case PlatformStates.TurningOff:
                    if (currentState == PlatformStates.On ||
                        currentState == PlatformStates.TurningOn ||
                        currentState == PlatformStates.Disconnected ||
                        currentState == PlatformStates.AlarmLanded ||
                        currentState == PlatformStates.EmbedFault)
                        returnValue = true;
                    break;
                case PlatformStates.Off:
                    // Off is not accepted from TurningOn or Alarm, so a Landed or Shutdown report
                    // in those states leaves the platform state unchanged.
                    if (currentState == PlatformStates.TurningOff ||
                        currentState == PlatformStates.Disconnected ||
                        currentState == PlatformStates.Rebooting ||
                        currentState == PlatformStates.FirmwareUpdateError)
                        returnValue = true;
                    break;

                case PlatformStates.ControllerFault:
                    // ControllerFault is accepted from every state except Disconnected.
                    if (currentState != PlatformStates.Disconnected)
                        returnValue = true;
                    break;

                case PlatformStates.EmbedFault:
                    // EmbedFault is accepted from every state, so a board fault is always shown.
                    returnValue = true;
                    break;

                case PlatformStates.Disconnected:
                case PlatformStates.Alarm:
                    // Disconnected and Alarm are accepted from every state.
                    returnValue = true;
                    break;

                case PlatformStates.AlarmLanded:
                    if (currentState == PlatformStates.Alarm)
                        returnValue = true;
                    break;

                case PlatformStates.FirmwareUpdating:
                    if (currentState == PlatformStates.Off)
                        returnValue = true;
                    break;

                case PlatformStates.FirmwareUpdateError:
                    if (currentState == PlatformStates.FirmwareUpdating)
                        returnValue = true;
                    break;

                case PlatformStates.Rebooting:
                    if (currentState == PlatformStates.FirmwareUpdating ||
                        currentState == PlatformStates.FirmwareUpdateError ||
                        currentState == PlatformStates.Off)
                        returnValue = true;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Runs the entry action for the new state, chosen by the board's last reported motion
        /// state; other states, and board states not listed, send no request and start no timer.
        /// </summary>
        protected virtual void OnStateChanged(PlatformStates previousState, PlatformStates currentState)
        {
            var embedState = EmbedMotionState;
            switch (currentState)
            {
                case PlatformStates.TurningOn:
                    // For example, entering TurningOn while the board reports Shutdown requests
                    // Homing; when Homed arrives, OnEmbedMotionState requests Stancing, and
                    // Stanced then sets On.
                    if(embedState == SRTA.EmbedMotionStates.Homed)
                        RequestState(SRTA.EmbedMotionStates.Stancing);
                    else if(embedState == SRTA.EmbedMotionStates.Shutdown || embedState == SRTA.EmbedMotionStates.Initialize)
                        RequestState(SRTA.EmbedMotionStates.Homing);
                    break;
                case PlatformStates.TurningOff:
                    // A moving or stanced board is landed; a board in Shutdown or Fault is homed,
                    // and the later Homed report then sets Off.
                    if(embedState == SRTA.EmbedMotionStates.Motion || embedState == SRTA.EmbedMotionStates.Stanced)
                        RequestState(SRTA.EmbedMotionStates.Landing);
                    else if(embedState == SRTA.EmbedMotionStates.Shutdown || embedState == SRTA.EmbedMotionStates.Fault)
                        RequestState(SRTA.EmbedMotionStates.Homing);
                    break;
                case PlatformStates.Rebooting:
                    // Resets the board without a timed request, so no ControllerFault follows if
                    // the board stays silent.
                    RequestCommand(SRTA.SrtaCommands.ResetBoard);
                    break;
            }
        }

        internal override void OnEmbedConnectState(object sender, SRTA.SrtaProcessorEventArgs e)        {
            // EmbedDisconnected is ignored while rebooting or already in update error, since the board is
            // expected to drop out then.
            if (e.State == SRTA.SrtaProcessorState.EmbedDisconnected && State != PlatformStates.Rebooting && State != PlatformStates.FirmwareUpdateError)
            {
                // Losing the board during a firmware update counts as an update error instead of a
                // plain disconnect.
                if(State == PlatformStates.FirmwareUpdating)
                    State = PlatformStates.FirmwareUpdateError;
                else
                    State = PlatformStates.Disconnected;
            }
        }

        /// <summary>
        /// Stores the reported state before mapping it, so a matching report wakes the wait thread
        /// even if the platform state then stays the same.
        /// </summary>
        protected virtual void OnEmbedMotionState(SRTA.EmbedMotionStates state)
        {
            BranelorLog.Log.Debug(state.ToString());
            // Each State assignment below still goes through ValidateTransition; for example,
            // Fault always gives EmbedFault, but Stanced moves to On only from TurningOn or
            // Disconnected.
            EmbedMotionState = state;
            switch (state)
            {
                case SRTA.EmbedMotionStates.Alarm:
                    State = PlatformStates.Alarm;
                    break;
                case SRTA.EmbedMotionStates.Fault:
                    State = PlatformStates.EmbedFault;
                    break;
                case SRTA.EmbedMotionStates.Stancing:
                    State = PlatformStates.TurningOn;
                    break;
                case SRTA.EmbedMotionStates.Stanced:
                case SRTA.EmbedMotionStates.Motion:
                    State = PlatformStates.On;
                    break;
                case SRTA.EmbedMotionStates.Landing:
                    // Landing only becomes TurningOff from On or Disconnected; otherwise the
                    // platform state is kept.
                    if (State == PlatformStates.On || State == PlatformStates.Disconnected)
                        State = PlatformStates.TurningOff;
                    break;
                case SRTA.EmbedMotionStates.Landed:
                case SRTA.EmbedMotionStates.Initialize:
                    State = PlatformStates.Off;
                    break;
                case SRTA.EmbedMotionStates.Shutdown:
                    // Shutdown after Alarm is kept apart as AlarmLanded, and TurningOff is the way
                    // out of it.
                    if (State == PlatformStates.Alarm)
                        State = PlatformStates.AlarmLanded;
                    else
                        State = PlatformStates.Off;
                    break;
                case SRTA.EmbedMotionStates.Homing:
                    if(State == PlatformStates.Disconnected)
                        State = PlatformStates.Off;
                    break;
                case SRTA.EmbedMotionStates.Homed:
                    // Continues power-on by stepping the board on from Homed, without
                    // changing the platform state.
                    if(State == PlatformStates.TurningOn)
                        RequestState(SRTA.EmbedMotionStates.Stancing);
                    else if(State == PlatformStates.TurningOff || State == PlatformStates.Disconnected)
                        State = PlatformStates.Off;
                    break;
                case SRTA.EmbedMotionStates.FirmwareUpdateReady:
                    // The firmware update reports move the platform from FirmwareUpdating to
                    // FirmwareUpdateError or to Rebooting.
                    State = PlatformStates.FirmwareUpdating;
                    break;
                case SRTA.EmbedMotionStates.FirmwareUpdateError:
                    State = PlatformStates.FirmwareUpdateError;
                    break;
                case SRTA.EmbedMotionStates.FirmwareUpdateActivated:
                    State = PlatformStates.Rebooting;
                    break;
            }
        }
        
        private readonly StateMachine<PlatformStates> _stateMachine;
        private SRTA.EmbedMotionStates _embedMotionState;
        /// <summary>
        /// Both flags are read and written only under _waitLocker.
        /// </summary>
        private bool _waitShutdownRequest;
        private bool _stateRequested;
        private System.Threading.Thread _waitThread;
        private readonly System.Threading.AutoResetEvent _embedStateChanged;
        private readonly object _waitLocker = new object();
        /// <summary>
        /// Holds the last requested board state; a report of any other state does not signal the
        /// wait.
        /// </summary>
        private SRTA.EmbedMotionStates _expectedState;
        /// <summary>
        /// A timeout here leads to ControllerFault in WaitForState.
        /// </summary>
        private const int WaitTimeoutMs = 1000;
    }
}
