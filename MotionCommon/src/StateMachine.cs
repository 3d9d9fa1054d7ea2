using System;

namespace Motion.Common
{
    /// <summary>
    /// A state holder where setting the state is only a request: subscribers of NewStateRequested
    /// acknowledge it (AcknowledgeStateRequest) from inside the callback, and only then the state
    /// changes and StateChanged is raised. Request, acknowledge and change run under one lock; StateChanged
    /// is raised after it.
    /// </summary>
    public class StateMachine<T> where T : struct, Enum
    {
        public event EventHandler<StateRequestEventArgs<T>> NewStateRequested;
        public event EventHandler<StateChangedEventArgs<T>> StateChanged;

        private readonly object _locker = new object();
        private T _state;
        private bool _acknowledged;
        private bool _running;

        public T State
        {
            get
            {
                lock (_locker) { return _state; }
            }
            set
            {
                T previous;
                lock (_locker)
                {
                    if (!_running)
                        return;

                    previous = _state;
                    _acknowledged = false;
                    NewStateRequested?.Invoke(this, new StateRequestEventArgs<T>(value, previous));
                    if (!_acknowledged)
                        return;

                    _acknowledged = false;
                    _state = value;
                }

                // Raised outside the lock: handlers take their own locks (a view model's controls
                // lock), and threads holding those read State.
                StateChanged?.Invoke(this, new StateChangedEventArgs<T>(value, previous));
            }
        }

        public void SetInitialState(T state)
        {
            lock (_locker) { _state = state; }
        }

        public void Start()
        {
            lock (_locker) { _running = true; }
        }

        public void Stop()
        {
            lock (_locker) { _running = false; }
        }

        /// <summary>
        /// Accepts the request being raised; only valid inside a NewStateRequested handler.
        /// </summary>
        public void AcknowledgeStateRequest()
        {
            lock (_locker) { _acknowledged = true; }
        }
    }

    public class StateRequestEventArgs<T> : EventArgs
    {
        public T RequestState { get; }
        public T CurrentState { get; }

        public StateRequestEventArgs(T requestState, T currentState)
        {
            RequestState = requestState;
            CurrentState = currentState;
        }
    }

    public class StateChangedEventArgs<T> : EventArgs
    {
        public T State { get; }
        public T PreviousState { get; }

        public StateChangedEventArgs(T state, T previousState)
        {
            State = state;
            PreviousState = previousState;
        }
    }
}
