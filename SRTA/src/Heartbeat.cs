/*
 * Runs two independent loops that keep the link alive. A timer fires every 200 ms and raises
 * ConnectPulse and/or HeartbeatPulse according to two flags, with ConnectPulse on from the start.
 * A listener thread, idle until ResumeListen, waits up to 600 ms for each PokeListener call and
 * raises Timeout when none arrives in time. Stop ends the listener thread and detaches and stops
 * the timer.
 */
using System;
using System.Threading;
using System.Timers;
using BranelorLogger;
using Timer = System.Timers.Timer;

namespace SRTA
{
    class Heartbeat
    {
        /// <summary>
        /// Guarded by _listenLocker. It starts false, so no Timeout is raised before ResumeListen.
        /// </summary>
        private          bool               _isListenRunning;
        private          bool               _listenShutdownRequest;
        private readonly object             _listenLocker = new object();
        private          Thread             _listenThread;
        /// <summary>
        /// Auto-reset: each wait consumes one poke, and several pokes between two waits count as
        /// one.
        /// </summary>
        private readonly AutoResetEvent     _listenSignal;
        private const    int                ListenTimeoutMs = 600;
        private readonly Timer              _pulseTimer;
        private volatile bool               _isHeartbeatPulse;
        private volatile bool               _isConnectPulse;
        /// <summary>
        /// Raised on the listener thread once per 600 ms without a poke, so it repeats for as long
        /// as the peer stays silent.
        /// </summary>
        public event Action Timeout;

        internal bool IsHeartbeatPulse
        {
            get
            {
                return _isHeartbeatPulse;
            }

            set
            {
                _isHeartbeatPulse = value;
            }
        }

        internal bool IsConnectPulse
        {
            get
            {
                return _isConnectPulse;
            }

            set
            {
                _isConnectPulse = value;
            }
        }

        internal event Action HeartbeatPulse;

        internal event Action ConnectPulse;


        public Heartbeat()
        {
            _isListenRunning       = false;
            _listenShutdownRequest = false;
            _listenSignal          = new AutoResetEvent(false);
            _pulseTimer            = new Timer
            {
                Interval   = 200.0,
                AutoReset = true,
                Enabled    = false
            };
            IsHeartbeatPulse       = false;
            IsConnectPulse         = true;
        }

        /// <summary>
        /// The Elapsed handler is attached here rather than in the constructor, so ResumePulse
        /// before Start raises no events.
        /// </summary>
        public void Start()
        {
            _listenThread = new Thread(HeartbeatListen);
            _listenThread.Start();
            _pulseTimer.Elapsed += OnPulse;
            _pulseTimer.Start();
            BranelorLog.Log.Debug("Done");
        }

        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            lock (_listenLocker)
            {
                _listenShutdownRequest = true;
                Monitor.Pulse(_listenLocker);
            }


            bool res = _listenThread.Join(3000);
            _pulseTimer.Elapsed -= OnPulse;
            _pulseTimer.Stop();
            BranelorLog.Log.Debug($"Done, _listenThread.Join result: {res}");
        }

        public void PokeListener()
        {
            _listenSignal.Set();
        }

        /// <summary>
        /// Takes effect only at the top of the listener's next pass, so one more wait, and possibly
        /// one Timeout, can still follow.
        /// </summary>
        public void PauseListen()
        {
            lock (_listenLocker)
            {
                _isListenRunning = false;
            }
        }

        public void ResumeListen()
        {
            lock (_listenLocker)
            {
                _isListenRunning = true;
                Monitor.Pulse(_listenLocker);
            }
        }

        private void HeartbeatListen()
        {
            while (true)
            {
                lock (_listenLocker)
                {
                    // Waits here while paused; Stop pulses the lock so a paused listener can exit,
                    // and a Stop that came while the listener was busy is seen before waiting.
                    while (!_isListenRunning && !_listenShutdownRequest)
                    {
                        Monitor.Wait(_listenLocker);
                        if (_listenShutdownRequest)
                        {
                            break;
                        }
                    }

                    if (_listenShutdownRequest)
                    {
                        break;
                    }
                }

                // A poke that arrived while paused leaves the event set and satisfies this first
                // wait.
                if (!_listenSignal.WaitOne(ListenTimeoutMs))
                {
                    Timeout?.Invoke();
                }
            }
        }

        public void PausePulse()
        {
            _pulseTimer.Stop();
        }

        public void ResumePulse()
        {
            _pulseTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread; one tick can raise both events, and a slow handler can
        /// overlap with the next tick.
        /// </summary>
        private void OnPulse(object sender, ElapsedEventArgs e)
        {
            if (IsConnectPulse)
            {
                ConnectPulse?.Invoke();
            }

            if (IsHeartbeatPulse)
            {
                HeartbeatPulse?.Invoke();
            }
        }
    }
}
