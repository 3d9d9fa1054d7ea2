/*
 * Runs two heartbeat halves that share only the lock and flags. A timer raises HeartbeatPulse
 * every interval, and a listener thread raises Timeout whenever no PokeListener call arrives
 * within the timeout. The listener starts paused, so ResumeListen must follow Start before any
 * Timeout can fire, and PauseListen parks it again under the shared lock. Stop sets the shutdown
 * flag, wakes the thread from both its monitor wait and its signal wait, then waits up to three
 * seconds for it to end.
 */
using System;
using System.Timers;
using System.Threading;

namespace API.ViewModelCommon
{
    public class UdpHeartbeat
    {
        public const int PulseByte = 0xde;

        private readonly object _listenLocker = new object();
        private bool _isListenRunning;
        private bool _listenShutdownRequest;
        private Thread _listenThread;
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne and then clears, and one poke counts toward
        /// one timeout window only.
        /// </summary>
        private readonly AutoResetEvent _listenSignal;
        private readonly int _listenTimeoutMs;
        
        private readonly System.Timers.Timer _pulseTimer;
        
        public event Action Timeout;
        public event Action HeartbeatPulse;

        public UdpHeartbeat(int intervalMs, int timeoutMs = 2500)
        {
            _listenTimeoutMs = timeoutMs;
            _isListenRunning = false;
            _listenShutdownRequest = false;
            _listenSignal = new AutoResetEvent(false);
            
            _pulseTimer = new System.Timers.Timer
            {
                Interval = intervalMs,
                AutoReset = true,
                Enabled = false
            };
        }

        public void Start()
        {
            _listenThread = new Thread(HeartbeatListen);
            _listenThread.Start();
            
            // The handler is attached here and detached in Stop, so each Start/Stop pair keeps a
            // single subscription.
            _pulseTimer.Elapsed += OnPulse;
            _pulseTimer.Start();
        }

        public void Stop()
        {
            lock (_listenLocker)
            {
                _listenShutdownRequest = true;
                Monitor.Pulse(_listenLocker);
            }
            // Wakes a listener in the middle of its signal wait, so it checks the flag at once.
            _listenSignal.Set();
            // Waits at most 3000 ms; if the thread is still running after that, Stop carries on
            // and stops the timer anyway.
            _listenThread.Join(3000);
            
            _pulseTimer.Elapsed -= OnPulse;
            _pulseTimer.Stop();
        }

        public void PokeListener()
        {
            _listenSignal.Reset();
            // Leaves the signal set, so the listener's current WaitOne returns true and a new
            // window begins; a poke while the listener isn't waiting makes its next WaitOne return
            // at once.
            _listenSignal.Set();
        }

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
                    // A Stop that came while the listener was in its signal wait is seen here, before
                    // waiting again.
                    while (!_isListenRunning && !_listenShutdownRequest)
                    {
                        // Wait releases the lock while paused, and both ResumeListen and Stop call
                        // Pulse to wake it.
                        Monitor.Wait(_listenLocker);
                        if (_listenShutdownRequest)
                            break;
                    }

                    if (_listenShutdownRequest)
                        break;
                }

                // Waited outside the lock so that Pause, Resume and Stop can take it meanwhile,
                // which also means a pause only takes effect after this wait ends. With the 2500
                // ms default, 2.5 s without a poke raises Timeout, and the loop waits again, so
                // Timeout repeats every 2.5 s while no pokes come.
                if (!_listenSignal.WaitOne(_listenTimeoutMs))
                    Timeout?.Invoke();
            }
        }

        public void PausePulse()
        {
            // Timer.Start in ResumePulse begins a full interval again.
            _pulseTimer.Stop();
        }

        public void ResumePulse()
        {
            _pulseTimer.Start();
        }
        
        /// <summary>
        /// With no synchronizing object set, the timer raises Elapsed on a thread-pool thread, so
        /// HeartbeatPulse handlers run there.
        /// </summary>
        private void OnPulse(object? sender, ElapsedEventArgs e)
        {
            HeartbeatPulse?.Invoke();
        }
    }
}
