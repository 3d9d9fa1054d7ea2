using BranelorLogger;
using System;
using System.Collections.Generic;

namespace SRTA
{
    /// <summary>
    /// Message processor handles packet payloads
    /// </summary>
    public class SrtaProcessor
    {
        /// <summary>
        /// Processor state holder
        /// </summary>
        private readonly object _stateLocker = new object();
        private SrtaProcessorState _state;

        /// <summary>
        /// Notifies on processor state changed
        /// </summary>
        public event EventHandler<SrtaProcessorEventArgs> StateChanged;

        /// <summary>
        /// Notifies on embedded system state changed
        /// </summary>
        public event EventHandler<EmbedStateEventArgs> EmbedStateChanged;

        /// <summary>
        /// Notifies on embedded readbacks changed
        /// </summary>
        public event EventHandler<EmbedReadbacksEventArgs> EmbedReadbacks;
        readonly object _embedStateLocker = new object();

        /// <summary>
        /// Request data publishing of diagnostics
        /// </summary>
        public bool PublishDiagnostics { set => _decoder.PublishDiagnostics = value; }

        /// <summary>
        /// Sets client IP Address
        /// </summary>
        public string ClientIp { set => _udpClient.ClientIp = value; }

        /// <summary>
        /// Sets server IP Address
        /// </summary>
        public string ServerIp { set => _udpClient.ServerIp = value; }

        /// <summary>
        /// Sets the UDP port number. This method must be called before Start().
        /// </summary>
        public int UdpPort { set => _udpClient.UdpPort = value; }

        /// <summary>
        /// Request SRTA processor state
        /// </summary>
        public SrtaProcessorState State
        {
            get
            {
                lock (_stateLocker)
                {
                    return _state;
                }
            }
            set
            {
                lock (_stateLocker)
                {
                    // Handlers run inside the lock, so a StateChanged subscriber that reads State
                    // on another thread will wait.
                    if (_state != value)
                    {
                        _state = value;
                        StateChanged?.Invoke(this, new SrtaProcessorEventArgs(value));
                    }
                }
            }
        }

        /// <summary>
        /// Request SRTA embedded state
        /// </summary>
        public int EmbedState
        {
            get
            {
                lock (_embedStateLocker)
                {
                    return _embedState;
                }
            }
            set
            {
                lock (_embedStateLocker)
                {
                    // Setting the state only sends a request; _embedState changes when the device
                    // reports back.
                    if (_embedState != value)
                    {
                        _encoder.StateRequest(value);
                    }
                }
            }
        }
        private int _embedState;

        /// <summary>
        /// Notifies on SRTA embedded state
        /// </summary>
        private void OnEmbedState(object sender, EmbedStateEventArgs e)
        {
            lock (_embedStateLocker)
            {
                _embedState = e.State;
            }
            EmbedStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Notifies on embedded information updates
        /// </summary>
        private void OnEmbedInformation(object sender, EmbedInformationEventArgs e)
        {
            _firmwareUpdate.OnFirmwareVersion(e.FirmwareVersion);
        }

        /// <summary>
        /// Notifies on readbacks update
        /// </summary>
        private void OnEmbedReadbacks(object sender, EmbedReadbacksEventArgs e)
        {
            EmbedReadbacks?.Invoke(this, e);
        }

        /// <summary>
        /// Communication, encoding, decoding and firmware update components
        /// </summary>
        readonly object _udpLocker;
        readonly AsyncUdpClient _udpClient;
        readonly SrtaEncoder _encoder;
        readonly SrtaDecoder _decoder;
        readonly Heartbeat _heartbeat;
        readonly Dictionary<SrtaPayloadTypes, SrtaHandler> _payloadTypeHandler; // Payload handlers
        readonly FirmwareUpdateManager _firmwareUpdate;

        /// <summary>
        /// Notifies on firmware update state
        /// </summary>
        public bool FwUpdateStarted { get { return _firmwareUpdate.FwUpdateStarted; } }

        /// <summary>
        /// Instantiate the SRTA processor
        /// </summary>
        public SrtaProcessor()
        {
            // Instances
            _udpLocker = new object();
            _udpClient = new AsyncUdpClient();
            _encoder = new SrtaEncoder();
            _decoder = new SrtaDecoder();
            _heartbeat = new Heartbeat();
            // The firmware manager shares the encoder so its requests go out over the same link.
            _firmwareUpdate = new FirmwareUpdateManager(_encoder);

            // Create a handler per each payload type
            State = SrtaProcessorState.EmbedDisconnected;
            _payloadTypeHandler = new Dictionary<SrtaPayloadTypes, SrtaHandler>(5)
            {
                { SrtaPayloadTypes.Heartbeat, OnEmbedHeartbeat },
                { SrtaPayloadTypes.Commands, _decoder.DecodeCommands },
                { SrtaPayloadTypes.DataStream, _decoder.DecodeStream },
                { SrtaPayloadTypes.Configuration, _decoder.DecodeConfiguration },
                { SrtaPayloadTypes.Readbacks, _decoder.DecodeReadbacks },
                { SrtaPayloadTypes.Diagnostics, _decoder.DecodeDiagnostics }
            };
        }

        /// <summary>
        /// Request the SRTA processor to start
        /// </summary>
        public void Start()
        {
            BranelorLog.Log.Debug("Starting");

            // Every subscription is made before the internal tasks start, so no early event is
            // lost.
            _udpClient.Data += OnPayloadData;
            _encoder.UdpPacket += OnUdpEncoderPacket;
            _decoder.EmbedConnected += OnEmbedConnected;
            _decoder.EmbedDisconnected += OnEmbedDisconnected;
            _decoder.EmbedState += OnEmbedState;
            _decoder.EmbedInformation += OnEmbedInformation;
            _decoder.EmbedReadbacks += OnEmbedReadbacks;
            _heartbeat.HeartbeatPulse += OnHeartbeatPulse;
            _heartbeat.ConnectPulse += OnConnectPulse;
            _heartbeat.Timeout += OnEmbedDisconnected;
            EmbedStateChanged += _firmwareUpdate.OnEmbedMotionState;
            StateChanged += _firmwareUpdate.OnSrtaProcessorState;

            // Start internal tasks
            _decoder.Start();
            _udpClient.Start();
            _heartbeat.Start();
            _firmwareUpdate.Start();

            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Notifies that the SRTA processor should stop
        /// </summary>
        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping");

            // Velocity trap data is saved first, while the history is still intact.
            _decoder.SaveVelocityTrapData();

            _heartbeat.Stop();

            // Clean active connections
            _encoder.Disconnect();

            // Unsubscribe
            _udpClient.Data -= OnPayloadData;
            _encoder.UdpPacket -= OnUdpEncoderPacket;

            _decoder.Stop();
            _decoder.EmbedConnected -= OnEmbedConnected;
            _decoder.EmbedDisconnected -= OnEmbedDisconnected;
            _decoder.EmbedState -= OnEmbedState;
            _decoder.EmbedInformation -= OnEmbedInformation;
            _decoder.EmbedReadbacks -= OnEmbedReadbacks;
            _heartbeat.HeartbeatPulse -= OnHeartbeatPulse;
            _heartbeat.ConnectPulse -= OnConnectPulse;
            _heartbeat.Timeout -= OnEmbedDisconnected;
            EmbedStateChanged -= _firmwareUpdate.OnEmbedMotionState;
            StateChanged -= _firmwareUpdate.OnSrtaProcessorState;

            // Stop sub services
            _udpClient?.Stop();
            _firmwareUpdate.Stop();
        }

        /// <summary>
        /// Pauses the heartbeat publishing loop
        /// </summary>
        internal void TestOnly_PausePulse()
        {
            _heartbeat.PausePulse();
        }

        /// <summary>
        /// Notifies on embedded disconnected
        /// </summary>
        private void OnEmbedDisconnected()
        {
            BranelorLog.Log.Debug("Embed disconnected");
            State = SrtaProcessorState.EmbedDisconnected;
            // The State setter already raises StateChanged on change, so this fires a second,
            // unconditional notification.
            StateChanged?.Invoke(this, new SrtaProcessorEventArgs(SrtaProcessorState.EmbedDisconnected));

            // After a timeout the heartbeat switches back to connect pulses and stops listening
            // until the device reconnects.
            _heartbeat.IsHeartbeatPulse = false;
            _heartbeat.IsConnectPulse = true;
            _heartbeat.PauseListen();
        }

        /// <summary>
        /// Notifies on embedded connected
        /// </summary>
        private void OnEmbedConnected()
        {
            // Repeated connect commands are ignored once connected, so the heartbeat is not reset.
            if (State == SrtaProcessorState.EmbedConnected)
            {
                return;
            }

            BranelorLog.Log.Debug("Embed connected");
            State = SrtaProcessorState.EmbedConnected;
            StateChanged?.Invoke(this, new SrtaProcessorEventArgs(SrtaProcessorState.EmbedConnected));

            _heartbeat.IsHeartbeatPulse = true;
            _heartbeat.ResumeListen();
        }

        /// <summary>
        /// Handles payload data from UDP client
        /// </summary>
        /// <param name="payload">the payload data</param>
        private void OnPayloadData(object sender, PayloadEventArgs payload)
        {
            // Handle payload by packet type, only for packets that were fully extracted
            int packetCount = Math.Min(payload.NumberPackets, Math.Min(payload.Type.Count, payload.Data.Count));
            for (int i = 0; i < packetCount; i++)
            {
                if (_payloadTypeHandler.TryGetValue(payload.Type[i], out SrtaHandler handler))
                {
                    handler.Invoke(payload.Data[i]);
                }
                else
                {
                    // Types with no handler, such as FirmwareUpdate or Invalid, are logged and
                    // skipped.
                    BranelorLog.HighFreqLog.Debug($"No handler for payload type: {payload.Type[i]}");
                }
            }
        }

        /// <summary>
        /// Handles packets to be sent
        /// </summary>
        /// <param name="packet">the packet to send</param>
        private void OnUdpEncoderPacket(object sender, PacketEventArgs packet)
        {
            // Sends from the heartbeat, motion and firmware paths are serialized through this
            // lock.
            lock (_udpLocker)
            {
                _udpClient.Send(packet.Data);
            }
        }

        /// <summary>
        /// Gets a heartbeat payload from connected embedded device
        /// </summary>
        private void OnEmbedHeartbeat(byte[] payload)
        {
            // Any heartbeat from the device refreshes the timeout and stops connect pulses.
            _heartbeat.PokeListener();
            _heartbeat.IsConnectPulse = false;
        }

        /// <summary>
        /// Heartbeat pulse time up indication
        /// </summary>
        private void OnHeartbeatPulse()
        {
            _encoder.HeartbeatPulse();
        }

        /// <summary>
        /// Connection pulse time up indication
        /// </summary>
        private void OnConnectPulse()
        {
            _encoder.Connect();
        }

        /// <summary>
        /// Add motion data to be streamed to embedded device
        /// </summary>
        /// <param name="dofPositions">DOF degrees in 24bit fixed point format</param>
        /// <param name="roadVibrations">road vibration in 24bit fixed point format</param>
        /// <param name="engineRpm">engine in 24bit fixed point format</param>
        public void AddMotionData(uint deltaTimeMs, int[] dofPositions, short[,] roadVibrations, int engineRpm)
        {
            _encoder.AddMotionData(deltaTimeMs, dofPositions, roadVibrations, engineRpm);
        }

        /// <summary>
        /// Add controls data
        /// </summary>
        public void AddControlsData(int[] controlsData)
        {
            _encoder.AddControlsData(controlsData);
        }

        /// <summary>
        /// Request firmware update
        /// </summary>
        public bool FirmwareUpdate(string firmwareFileName) => _firmwareUpdate.Update(firmwareFileName);

        /// <summary>
        /// Forces a embed board reboot
        /// </summary>
        public void ResetBoard()
        {
            _encoder.ResetBoard();
        }

        /// <summary>
        /// Send new configuration
        /// </summary>
        public void SendConfiguration(Dictionary<SrtaConfiguration, double> configuration)
        {
            _encoder.PublishConfiguration(configuration);
        }
    }
}
