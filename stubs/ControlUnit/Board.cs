// Stand-in for the embedded SRTA control units (the rig's motion control unit and the RC car's
// board), which are devices not available here. This file holds what both boards share: the
// SRTA link over UDP (connect, heartbeats, silence), state requests with follow-up states,
// readbacks, configuration printing, the firmware-update handshake, hardware-id update, reset
// and diagnostics entries. Wire rules follow SRTA (SrtaEncoder/SrtaDecoder and friends).
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SRTA;

namespace ControlUnit
{
    public abstract class Board
    {
        private readonly UdpClient _udp;
        private readonly object _locker = new object();
        private IPEndPoint _peer;
        private bool _connected;
        private DateTime _lastReceived = DateTime.MinValue;
        private volatile bool _silent;
        private volatile bool _running = true;
        private int _sequence;
        private byte[] _firmware;
        public byte[] Firmware => _firmware;
        /// <summary>The latest value received for each configuration key.</summary>
        public readonly System.Collections.Concurrent.ConcurrentDictionary<int, double> Configuration = new();
        private int _firmwareReceived;
        private int _firmwareReport;
        private Timer _heartbeatTimer;

        protected readonly string Name;
        protected int State;
        protected int HardwareId;
        protected int FirmwareVersion;
        private int _pendingHardwareId;
        private readonly int _newFirmwareVersion;
        private int _pendingFirmwareVersion;

        // Board numbering of the firmware-update states and the state reported after a reboot.
        protected abstract int FwReady { get; }
        protected int FwTick => FwReady + 1;
        protected int FwTock => FwReady + 2;
        protected int FwDone => FwReady + 3;
        protected int FwActivated => FwReady + 4;
        protected abstract int BootState { get; }
        protected abstract int RebootState { get; }
        protected abstract string StateName(int state);
        protected abstract string ConfigurationName(int key);
        protected abstract void OnStateRequest(int state);
        protected abstract void OnDataStream(byte[] payload);
        protected abstract void OnTick(bool secondElapsed);
        protected abstract int TickMs { get; }

        protected Board(string name, IPEndPoint local, IPEndPoint peer, int hardwareId, int firmwareVersion, int newFirmwareVersion)
        {
            Name = name;
            _peer = peer;
            HardwareId = hardwareId;
            _pendingHardwareId = hardwareId;
            FirmwareVersion = firmwareVersion;
            _newFirmwareVersion = newFirmwareVersion;
            _pendingFirmwareVersion = firmwareVersion;
            State = BootState;
            _udp = new UdpClient(local);
            Print($"listening on {local}, peer {peer}, hardware id {hardwareId}, firmware {firmwareVersion}, state {StateName(State)}");
        }

        public void Start()
        {
            new Thread(Receive) { IsBackground = true }.Start();
            _heartbeatTimer = new Timer(_ => Heartbeat(), null, 200, 200);
            new Thread(TickLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _running = false;
            _heartbeatTimer?.Dispose();
            _udp.Close();
        }

        protected void Print(string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{Name}] {text}");

        protected bool Connected
        {
            get { lock (_locker) return _connected && !_silent && DateTime.UtcNow - _lastReceived < TimeSpan.FromMilliseconds(700); }
        }

        #region Sending

        /// <summary>Unit to PC: count byte, then per packet type, big-endian size and payload.</summary>
        public void Send(params (SrtaPayloadTypes type, byte[] payload)[] packets)
        {
            if (_silent) return;
            var datagram = new List<byte> { (byte)packets.Length };
            foreach (var (type, payload) in packets)
            {
                datagram.Add((byte)type);
                datagram.Add((byte)(payload.Length >> 8));
                datagram.Add((byte)payload.Length);
                datagram.AddRange(payload);
            }
            try { _udp.Send(datagram.ToArray(), datagram.Count, _peer); }
            catch (Exception ex) { Print($"send failed: {ex.Message}"); }
        }

        /// <summary>Readback entries: header (size code 3 = 4 bytes) | key, then the value little-endian.</summary>
        protected static byte[] Readbacks(params (int key, int value)[] entries)
        {
            var payload = new List<byte>();
            foreach (var (key, value) in entries)
            {
                payload.Add((byte)(3 << 6 | key));
                payload.AddRange(BitConverter.GetBytes(value));
            }
            return payload.ToArray();
        }

        protected int Info => HardwareId << 16 | (FirmwareVersion & 0xFF);

        /// <summary>Key 1 (motion state) is sent only on a change.</summary>
        protected void ReportState(int state)
        {
            lock (_locker) State = state;
            Print($"state -> {state} {StateName(state)}");
            Send((SrtaPayloadTypes.Readbacks, Readbacks(((int)SrtaReadbacks.MotionState, state))));
        }

        /// <summary>Reports states one after another, dropped when a newer request arrives meanwhile.</summary>
        protected void ReportSequence(params (int delayMs, int state)[] steps)
        {
            int sequence = Interlocked.Increment(ref _sequence);
            Task.Run(async () =>
            {
                foreach (var (delayMs, state) in steps)
                {
                    await Task.Delay(delayMs);
                    if (sequence != Volatile.Read(ref _sequence)) return;
                    ReportState(state);
                }
            });
        }

        private void Heartbeat()
        {
            if (Connected)
                Send((SrtaPayloadTypes.Heartbeat, Array.Empty<byte>()));
        }

        private void TickLoop()
        {
            var second = DateTime.UtcNow;
            while (_running)
            {
                Thread.Sleep(TickMs);
                bool secondElapsed = DateTime.UtcNow - second >= TimeSpan.FromSeconds(1);
                if (secondElapsed) second = DateTime.UtcNow;
                OnTick(secondElapsed);
                if (secondElapsed && Connected)
                    Send((SrtaPayloadTypes.Readbacks, Readbacks((0, Info))));
            }
        }

        #endregion

        #region Receiving

        private void Receive()
        {
            while (_running)
            {
                byte[] datagram;
                IPEndPoint from = null;
                try { datagram = _udp.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                if (_silent || datagram.Length < 3) continue;
                lock (_locker)
                {
                    // A program that went quiet (or restarted) has to connect again.
                    if (DateTime.UtcNow - _lastReceived > TimeSpan.FromMilliseconds(700))
                        _connected = false;
                    _peer = from;
                    _lastReceived = DateTime.UtcNow;
                }
                // PC to unit: one packet, type then little-endian size.
                var type = (SrtaPayloadTypes)datagram[0];
                int size = datagram[1] | datagram[2] << 8;
                var payload = datagram.Skip(3).Take(size).ToArray();
                try
                {
                    switch (type)
                    {
                        case SrtaPayloadTypes.Commands: OnCommand(payload); break;
                        case SrtaPayloadTypes.DataStream: OnDataStream(payload); break;
                        case SrtaPayloadTypes.Configuration: OnConfiguration(payload); break;
                        case SrtaPayloadTypes.FirmwareUpdate: OnFirmwareUpdate(payload); break;
                    }
                }
                catch (Exception ex)
                {
                    Print($"bad {type} packet: {ex.Message}");
                }
            }
        }

        private void OnCommand(byte[] payload)
        {
            var command = (SrtaCommands)(payload[0] & 0x3F);
            int parameter = payload.Length > 1 ? payload[1] : 0;
            switch (command)
            {
                case SrtaCommands.Connect:
                    bool wasConnected;
                    lock (_locker) { wasConnected = _connected; _connected = true; }
                    // The program asks to connect only while it has no link, so it gets the state again.
                    Send((SrtaPayloadTypes.Commands, new byte[] { (byte)SrtaEmbedCommands.Connect }));
                    Send((SrtaPayloadTypes.Heartbeat, Array.Empty<byte>()));
                    Send((SrtaPayloadTypes.Readbacks, Readbacks((0, Info), ((int)SrtaReadbacks.MotionState, State))));
                    if (!wasConnected)
                        Print("connected");
                    OnConnected();
                    break;
                case SrtaCommands.Disconnect:
                    lock (_locker) _connected = false;
                    Print("program disconnected");
                    break;
                case SrtaCommands.MotionStateRequest:
                    Print($"state request {parameter} {StateName(parameter)} (now {StateName(State)})");
                    if (parameter == FwReady)
                        StartFirmwareUpdate();
                    else
                        OnStateRequest(parameter);
                    break;
                case SrtaCommands.ResetBoard:
                    Print("reset");
                    Reboot();
                    break;
                case SrtaCommands.ActivateFirmware:
                    _pendingFirmwareVersion = _newFirmwareVersion;
                    Print($"firmware activated, version {_newFirmwareVersion} after reset");
                    ReportSequence((20, FwActivated));
                    break;
                case SrtaCommands.UpdateHwId:
                    _pendingHardwareId = parameter;
                    Print($"hardware id update to {parameter} after reset");
                    break;
                default:
                    Print($"command {command} {parameter}");
                    break;
            }
        }

        protected virtual void OnConnected() { }

        private void OnConfiguration(byte[] payload)
        {
            int count = payload[0] | payload[1] << 8;
            var text = new StringBuilder($"configuration, {count} entries:");
            for (int i = 0; i < count; i++)
            {
                int offset = 2 + i * 6;
                int key = payload[offset] | payload[offset + 1] << 8;
                int value = BitConverter.ToInt32(payload, offset + 2);
                text.Append($" {ConfigurationName(key)}={value / 1000.0}");
                Configuration[key] = value / 1000.0;
            }
            Print(text.ToString());
        }

        #endregion

        #region Firmware update, reset and diagnostics

        private void StartFirmwareUpdate()
        {
            _firmware = null;
            _firmwareReceived = 0;
            ReportSequence((20, FwReady));
        }

        private void OnFirmwareUpdate(byte[] payload)
        {
            if (payload[0] == 0)
            {
                int size = BitConverter.ToInt32(payload, 1);
                _firmware = new byte[size];
                _firmwareReceived = 0;
                _firmwareReport = FwTick;
                Print($"firmware size {size}");
                ReportSequence((20, FwTick));
                return;
            }
            if (_firmware == null) return;
            int length = Math.Min(payload.Length - 1, _firmware.Length - _firmwareReceived);
            Array.Copy(payload, 1, _firmware, _firmwareReceived, length);
            _firmwareReceived += length;
            if (_firmwareReceived >= _firmware.Length)
            {
                Print($"firmware received {_firmwareReceived} bytes, sha256 {Convert.ToHexString(SHA256.HashData(_firmware)).ToLowerInvariant()}");
                ReportSequence((20, FwDone));
                return;
            }
            _firmwareReport = _firmwareReport == FwTick ? FwTock : FwTick;
            ReportSequence((20, _firmwareReport));
        }

        /// <summary>Goes silent as a rebooting board does, then comes back with the pending id and version.</summary>
        public void Reboot()
        {
            Interlocked.Increment(ref _sequence);
            _silent = true;
            lock (_locker) _connected = false;
            Task.Delay(1500).ContinueWith(_ =>
            {
                HardwareId = _pendingHardwareId;
                FirmwareVersion = _pendingFirmwareVersion;
                lock (_locker) State = RebootState;
                _silent = false;
                Print($"rebooted: hardware id {HardwareId}, firmware {FirmwareVersion}, state {StateName(State)}");
            });
        }

        public void SetSilent(bool silent)
        {
            _silent = silent;
            if (silent) lock (_locker) _connected = false;
            Print(silent ? "silent" : "speaking");
        }

        /// <summary>A text entry: type, length, ASCII text, signedness, parameter length, parameter.</summary>
        public void SendDiagnostics(SrtaDiagnostics type, string text, int? parameter)
        {
            var payload = new List<byte> { (byte)type, (byte)text.Length };
            payload.AddRange(Encoding.ASCII.GetBytes(text));
            payload.Add(1);
            payload.Add((byte)(parameter.HasValue ? 4 : 0));
            if (parameter.HasValue) payload.AddRange(BitConverter.GetBytes(parameter.Value));
            Send((SrtaPayloadTypes.Diagnostics, payload.ToArray()));
            Print($"diagnostics {type} \"{text}\" {parameter}");
        }

        /// <summary>Velocity-trap entries: type 5, count of ints (92), then 92 little-endian ints.</summary>
        public void SendVelocityTrap(int entries)
        {
            for (int e = 0; e < entries; e++)
            {
                var payload = new List<byte> { (byte)SrtaDiagnostics.VelocityTrap, 92 };
                for (int i = 0; i < 92; i++) payload.AddRange(BitConverter.GetBytes(e * 1000 + i));
                Send((SrtaPayloadTypes.Diagnostics, payload.ToArray()));
            }
            Print($"sent {entries} velocity-trap entries");
        }

        #endregion

        public abstract void Alarm(bool fault);

        public void ForceState(int state) => ReportSequence((0, state));
    }
}
