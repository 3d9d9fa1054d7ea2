/*
 * Start launches a background thread of highest priority that waits for each due time on a
 * Stopwatch and raises Elapsed on that thread; due times are spaced one interval apart, counted
 * from Start. Stop clears the flag the loop checks, so the loop ends after its current pass.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Motion.Common
{
    public class HighResolutionTimerElapsedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A managed timer on its own thread, timed by a Stopwatch: raises Elapsed every interval.
    /// </summary>
    public class HighResolutionTimer
    {
        public event EventHandler<HighResolutionTimerElapsedEventArgs> Elapsed;

        private readonly double _intervalMs;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private Thread _thread;
        private volatile bool _running;

        public HighResolutionTimer(float intervalMs)
        {
            _intervalMs = intervalMs;
        }

        /// <summary>
        /// Milliseconds since Start; never goes back.
        /// </summary>
        public double ElapsedHiRes()
        {
            return _stopwatch.Elapsed.TotalMilliseconds;
        }

        public void Start()
        {
            if (_running)
                return;
            _running = true;
            _stopwatch.Restart();
            _thread = new Thread(Run) { IsBackground = true, Priority = ThreadPriority.Highest };
            _thread.Start();
        }

        public void Stop(bool joinThread)
        {
            _running = false;
            // The join is skipped on the timer thread itself, as when Stop is called from an
            // Elapsed handler, because a thread waiting for its own end would never return.
            if (joinThread && _thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
        }

        private void Run()
        {
            var next = _intervalMs;
            while (_running)
            {
                var remaining = next - ElapsedHiRes();
                // Sleep(1) can oversleep, so the loop sleeps only while more than 1.5 ms remain
                // and spins for the rest.
                if (remaining > 1.5)
                {
                    Thread.Sleep(1);
                    continue;
                }
                if (remaining > 0)
                {
                    Thread.SpinWait(20);
                    continue;
                }

                var now = ElapsedHiRes();
                // Handlers run on the timer thread, so a slow handler delays the next tick.
                Elapsed?.Invoke(this, new HighResolutionTimerElapsedEventArgs());
                // The next due time counts from the last due time, not from the firing. For
                // example, with interval 10, due 20 and firing at 35, next is 30, which is already
                // behind, so it becomes 45.
                next += _intervalMs;
                // A late tick does not fire a burst to catch up.
                if (next < now)
                    next = now + _intervalMs;
            }
        }
    }
}
