// Stand-in for the RC car's control board (DIS board states = ControlsPlatform EmbedDisStates): it drives a
// simple car model from the steering and pedal values it receives and reports IMU and lap readbacks.
using System.Net;
using Controls.Platform;
using SRTA;

namespace ControlUnit
{
    public class CarBoard : Board
    {
        private const double LapLengthM = 50;
        private const double PwmCenter = 1500;

        private volatile int _steering = 1500, _pedal = 1500;
        private int _controls, _controlsLastSecond, _fps;
        private double _speed, _distance, _surge, _sway, _lapTimeMs, _totalTimeMs;
        private int _laps, _bestLapMs, _lastLapMs, _totalDoneMs;

        public CarBoard(IPEndPoint local, IPEndPoint peer, int hardwareId, int firmwareVersion, int newFirmwareVersion)
            : base("car", local, peer, hardwareId, firmwareVersion, newFirmwareVersion) { }

        protected override int FwReady => (int)EmbedDisStates.FirmwareUpdateReady;
        protected override int BootState => (int)EmbedDisStates.Shutdown;
        protected override int RebootState => (int)EmbedDisStates.Shutdown;
        protected override int TickMs => 50;
        protected override string StateName(int state) => ((EmbedDisStates)state).ToString();
        protected override string ConfigurationName(int key) => ((SrtaDisConfiguration)key).ToString();

        protected override void OnStateRequest(int request)
        {
            switch ((EmbedDisStates)request)
            {
                case EmbedDisStates.Homing:
                    ReportSequence((20, request), (300, (int)EmbedDisStates.Standby));
                    break;
                case EmbedDisStates.SlowDown:
                    ReportSequence((20, request));
                    break;
                case EmbedDisStates.Ready:
                    _lapTimeMs = _totalTimeMs = _distance = 0;
                    _laps = _bestLapMs = _lastLapMs = _totalDoneMs = 0;
                    ReportSequence((20, request));
                    break;
                default:
                    if (Enum.IsDefined(typeof(EmbedDisStates), request))
                        ReportSequence((20, request));
                    else
                        Print($"request {request} is not a state of this board: ignored");
                    break;
            }
        }

        /// <summary>Key 1: count, then int32 values (steering, pedals as 1000..2000 pulse widths).</summary>
        protected override void OnDataStream(byte[] payload)
        {
            if (payload[0] != 1 || payload[1] < 2) return;
            _steering = BitConverter.ToInt32(payload, 2);
            _pedal = BitConverter.ToInt32(payload, 6);
            Interlocked.Increment(ref _controls);
        }

        protected override void OnTick(bool secondElapsed)
        {
            double dt = TickMs / 1000.0;
            double steer = Math.Clamp((_steering - PwmCenter) / 500, -1, 1);
            double pedal = Math.Clamp((_pedal - PwmCenter) / 250, -1, 1);
            var state = (EmbedDisStates)State;

            // Throttle pushes, brake (negative pedal) and drag slow down; only a driving car moves.
            double accel = 0;
            if (state == EmbedDisStates.Ready)
                accel = pedal > 0 ? pedal * 4 : pedal * 8;
            else if (state == EmbedDisStates.SlowDown)
                accel = -3;
            accel -= 0.05 * _speed;
            double speed = Math.Max(0, _speed + accel * dt);
            _surge = (speed - _speed) / dt;
            _speed = speed;
            _sway = _speed * _speed * steer * 0.2;

            if (state == EmbedDisStates.SlowDown && _speed == 0)
                ReportSequence((0, (int)EmbedDisStates.Standby));

            if (state == EmbedDisStates.Ready || state == EmbedDisStates.SlowDown)
            {
                _lapTimeMs += TickMs;
                _totalTimeMs += TickMs;
                _distance += _speed * dt;
                if (_distance >= LapLengthM)
                {
                    _distance -= LapLengthM;
                    _laps++;
                    _lastLapMs = (int)_lapTimeMs;
                    _bestLapMs = _bestLapMs == 0 ? _lastLapMs : Math.Min(_bestLapMs, _lastLapMs);
                    _totalDoneMs = (int)_totalTimeMs;
                    _lapTimeMs = 0;
                    Print($"lap {_laps}: {_lastLapMs} ms, best {_bestLapMs} ms");
                }
            }

            if (secondElapsed)
            {
                int controls = Volatile.Read(ref _controls);
                _fps = controls - _controlsLastSecond;
                _controlsLastSecond = controls;
                if (_fps > 0)
                    Print($"controls {_fps}/s, steering {_steering}, throttle/brake {_pedal}, speed {_speed:0.00} m/s, state {state}");
            }

            if (!Connected) return;
            // Pitch and roll in hundredths of a degree (the car pitches back when it speeds up,
            // rolls out of a turn), accelerations in hundredths of m/s2 (heave holds gravity, as a
            // resting IMU reads it), speed in 1/10000 m/s.
            Send((SrtaPayloadTypes.Readbacks, Readbacks(
                ((int)SrtaDisReadbacks.InputFPS, _fps),
                ((int)SrtaDisReadbacks.ImuPitch, (int)(-_surge * 0.5 * 100)),
                ((int)SrtaDisReadbacks.ImuRoll, (int)(_sway * 0.5 * 100)),
                ((int)SrtaDisReadbacks.ImuHeave, 981),
                ((int)SrtaDisReadbacks.ImuSurge, (int)(_surge * 100)),
                ((int)SrtaDisReadbacks.ImuSway, (int)(_sway * 100)),
                ((int)SrtaDisReadbacks.ImuSpeed, (int)(_speed * 10000)),
                ((int)SrtaDisReadbacks.LtLapNumberCurrent, _laps),
                ((int)SrtaDisReadbacks.LtCurrent, (int)_lapTimeMs),
                ((int)SrtaDisReadbacks.LtTotal, (int)_totalTimeMs),
                ((int)SrtaDisReadbacks.LtBest, _bestLapMs),
                ((int)SrtaDisReadbacks.LtCurrentDone, _lastLapMs),
                ((int)SrtaDisReadbacks.LtTotalDone, _totalDoneMs))));
        }

        public override void Alarm(bool fault) => ReportSequence((0, (int)EmbedDisStates.Fault));
    }
}
