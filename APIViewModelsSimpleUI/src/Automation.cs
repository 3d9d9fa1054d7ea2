/*
 * Runs two one-second countdowns. One is an automatic reset, started by EvaluateState after an
 * alarm landing or a firmware update error. The other is an automatic power-off, started by
 * MotionFpsUpdate while motion reads "0" with the system on. Each countdown has its own timer and
 * one reused AutomationEventArgs. On every tick the Elapsed handler decrements the count, sets
 * IsReady and stops at zero, and raises AlarmErrorReset or PowerOff with that same object. The
 * Cancel methods zero the count, set Cancel and stop the timer, but raise nothing themselves.
 */
using System;
using API.RenmeZa;

namespace API.ViewModels.SimpleUI
{
    internal class Automation
    {
        /// <summary>
        /// Reset countdown length: the starting event carries 5, then the ticks report 4, 3, 2, 1
        /// and 0, the last with IsReady true.
        /// </summary>
        private const int AlarmErrorTimeSec = 5;
        private const double UpdateIntervalMs = 1000;

        private readonly System.Timers.Timer _alarmErrorTimer;
        private readonly System.Timers.Timer _powerOffTimer;

        /// <summary>
        /// Each args object is reused for every event of its countdown, so later ticks change the
        /// instance a subscriber already received.
        /// </summary>
        private readonly AutomationEventArgs _alarmErrorArgs;
        private readonly AutomationEventArgs _powerOffArgs;

        private bool _powerOffStarted;
        private int _powerOffTimeSec;
        
        internal event EventHandler<AutomationEventArgs> AlarmErrorReset;
        internal event EventHandler<AutomationEventArgs> PowerOff;

        /// <summary>
        /// Write-only, and minutes are stored as seconds, e.g. 15 becomes 900. The value is read
        /// only when a power-off countdown starts.
        /// </summary>
        internal int PowerOffTimeMin { set => _powerOffTimeSec = value * 60; }

        internal Automation()
        {
            // AutoReset keeps each timer firing every second until its handler or a Cancel method
            // stops it. No SynchronizingObject is set, so the Elapsed handlers, and the events
            // they raise, run on thread-pool threads.
            _alarmErrorTimer = new System.Timers.Timer(UpdateIntervalMs) {AutoReset = true};
            _powerOffTimer = new System.Timers.Timer(UpdateIntervalMs) { AutoReset = true };

            _alarmErrorTimer.Elapsed += OnAlarmErrorElapsed;
            _powerOffTimer.Elapsed += OnPowerOffElapsed;

            _alarmErrorArgs = new AutomationEventArgs();
            _powerOffArgs = new AutomationEventArgs() { TimeRemaining = "..."};

            _powerOffStarted = false;
        }

        ~Automation()
        {
            _alarmErrorTimer.Elapsed -= OnAlarmErrorElapsed;
            _powerOffTimer.Elapsed -= OnPowerOffElapsed;
        }

        private void OnAlarmErrorElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _alarmErrorArgs.TimeRemainingSeconds -= 1;

            if (_alarmErrorArgs.TimeRemainingSeconds <= 0)
            {
                _alarmErrorArgs.IsReady = true;
                _alarmErrorTimer.Stop();
            }

            AlarmErrorReset?.Invoke(this, _alarmErrorArgs);
        }

        private string GetFormattedRemainingTime()
        {
            // Splits the count into minutes and zero-padded seconds: 125 gives minute 2 and
            // seconds 5, so the text is "2:05".
            int minute = (int)(_powerOffArgs.TimeRemainingSeconds / 60.0);
            int seconds = _powerOffArgs.TimeRemainingSeconds - minute * 60;
            string secondsFormat = seconds >= 10 ? $"{seconds}" : $"0{seconds}";

            return $"{minute}:{secondsFormat}";
        }

        private void OnPowerOffElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _powerOffArgs.TimeRemainingSeconds -= 1;
            _powerOffArgs.TimeRemaining = GetFormattedRemainingTime();

            if (_powerOffArgs.TimeRemainingSeconds <= 0)
            {
                _powerOffArgs.IsReady = true;
                _powerOffTimer.Stop();
                _powerOffStarted = false;
            }

            PowerOff?.Invoke(this, _powerOffArgs);
        }

        internal void CancelReset()
        {
            _alarmErrorArgs.TimeRemainingSeconds = 0;
            _alarmErrorArgs.IsReady = false;
            _alarmErrorArgs.Cancel = true;
            _alarmErrorTimer.Stop();
        }

        internal void EvaluateState(SystemStates state)
        {
            // Automatic full system reset when alarm or error.
            if (state == SystemStates.AlarmLanded && !MotionControlSystem.Instance.Settings.IsAutoReset)
            {
                return;
            }

            // FirmwareUpdateError always starts the reset countdown, while AlarmLanded gets here
            // only with IsAutoReset on. Any other state leaves a running countdown alone.
            if (state == SystemStates.AlarmLanded || state == SystemStates.FirmwareUpdateError)
            {
                _alarmErrorArgs.State = state;
                _alarmErrorArgs.TimeRemainingSeconds = AlarmErrorTimeSec;
                _alarmErrorArgs.IsReady = false;
                _alarmErrorArgs.Cancel = false;
                
                _alarmErrorTimer.Start();
                AlarmErrorReset?.Invoke(this, _alarmErrorArgs);
            }
        }

        internal void CancelPowerOff()
        {
            _powerOffArgs.TimeRemainingSeconds = 0;
            _powerOffArgs.TimeRemaining = "...";
            _powerOffArgs.IsReady = false;
            _powerOffArgs.Cancel = true;

            _powerOffTimer.Stop();
            _powerOffStarted = false;
        }

        internal void MotionFpsUpdate(string fps, SystemStates state)
        {
            // If auto power-off is off or the state is not On, the call returns without touching a
            // countdown that is already running.
            if (!MotionControlSystem.Instance.Settings.IsAutoPowerOff ||
                state != SystemStates.On)
            {
                return;
            }

            // Only the exact string "0" counts as stopped motion; any other text, including "0.0",
            // is treated as motion.
            if (fps == "0")
            {
                if (!_powerOffStarted)
                {
                    // The first event carries whatever TimeRemaining text was left before ("..."
                    // at first or after a cancel), because the text is only reformatted on ticks.
                    _powerOffArgs.TimeRemainingSeconds = _powerOffTimeSec;
                    _powerOffArgs.IsReady = false;
                    _powerOffArgs.Cancel = false;

                    _powerOffTimer.Start();
                    _powerOffStarted = true;
                    PowerOff?.Invoke(this, _powerOffArgs);
                }
            }
            else if (_powerOffStarted)
            {
                // Motion resumed during the countdown, so it is cancelled and PowerOff is raised
                // so subscribers see Cancel set to true.
                CancelPowerOff();
                PowerOff?.Invoke(this, _powerOffArgs);
            }
        }
    }
}
