// Stand-in for the rig's motion control unit (SRTA board states = SRTA EmbedMotionStates).
using System.Net;
using SRTA;

namespace ControlUnit
{
    public class MotionBoard : Board
    {
        private int _frames;
        private int _framesLastSecond;
        private int _fps;
        private int _pitch, _roll, _heave, _rpm;
        private int _rows;

        public MotionBoard(IPEndPoint local, IPEndPoint peer, int hardwareId, int firmwareVersion, int newFirmwareVersion)
            : base("motion", local, peer, hardwareId, firmwareVersion, newFirmwareVersion) { }

        protected override int FwReady => (int)EmbedMotionStates.FirmwareUpdateReady;
        protected override int BootState => (int)EmbedMotionStates.Homed;
        protected override int RebootState => (int)EmbedMotionStates.Landed;
        protected override int TickMs => 100;
        protected override string StateName(int state) => ((EmbedMotionStates)state).ToString();
        protected override string ConfigurationName(int key) => Enum.IsDefined(typeof(SrtaConfiguration), key) ? ((SrtaConfiguration)key).ToString() : $"key{key}";

        protected override void OnConnected()
        {
            // After a reboot the board reports Landed, then homes by itself, so a power-on starts from Homed.
            if (State == (int)EmbedMotionStates.Landed)
                ReportSequence((300, (int)EmbedMotionStates.Homed));
        }

        protected override void OnStateRequest(int request)
        {
            var moving = State == (int)EmbedMotionStates.Stanced || State == (int)EmbedMotionStates.Motion;
            switch ((EmbedMotionStates)request)
            {
                case EmbedMotionStates.Stancing:
                    ReportSequence((20, request), (400, (int)EmbedMotionStates.Stanced));
                    break;
                case EmbedMotionStates.Landing:
                    ReportSequence((20, request), (400, (int)EmbedMotionStates.Landed), (200, (int)EmbedMotionStates.Homed));
                    break;
                case EmbedMotionStates.Homing:
                    ReportSequence((20, request), (400, (int)EmbedMotionStates.Homed));
                    break;
                case EmbedMotionStates.Shutdown when moving:
                    ReportSequence((20, (int)EmbedMotionStates.Landing), (400, (int)EmbedMotionStates.Landed));
                    break;
                default:
                    ReportSequence((20, request));
                    break;
            }
        }

        /// <summary>Key 0: delta time, reserve, pitch/roll/heave int32 (x1e6), vibration rows, rpm.</summary>
        protected override void OnDataStream(byte[] payload)
        {
            if (payload[0] != 0) return;
            _rows = payload[1] - 16;
            _pitch = BitConverter.ToInt32(payload, 6);
            _roll = BitConverter.ToInt32(payload, 10);
            _heave = BitConverter.ToInt32(payload, 14);
            _rpm = BitConverter.ToInt32(payload, 18 + _rows * 12);
            Interlocked.Increment(ref _frames);
        }

        protected override void OnTick(bool secondElapsed)
        {
            if (!secondElapsed) return;
            int frames = Volatile.Read(ref _frames);
            _fps = frames - _framesLastSecond;
            _framesLastSecond = frames;
            if (_fps > 0)
                Print($"frames {_fps}/s (total {frames}), pitch {_pitch / 1e6:0.000000}, roll {_roll / 1e6:0.000000}, heave {_heave / 1e6:0.000000}, rows {_rows}, rpm {_rpm / 1000.0}");
            if (Connected)
                Send((SrtaPayloadTypes.Readbacks, Readbacks(((int)SrtaReadbacks.MotionFPS, _fps))));
        }

        public override void Alarm(bool fault)
        {
            if (fault)
                ReportSequence((0, (int)EmbedMotionStates.Fault));
            else
                // The rig lands after an alarm.
                ReportSequence((0, (int)EmbedMotionStates.Alarm), (1000, (int)EmbedMotionStates.Shutdown));
        }
    }
}
