using Motion.Signal.Common;
using BranelorLogger;
using System;
using System.Collections.Generic;
using SRTA;

namespace Motion.Platform
{
    /// <summary>
    /// A class for controlling the embed board and motion state. Wrapping SRTA processor calls to state manager
    /// Handling of board reboot
    /// </summary>
    public class PlatformController
    {
        /// <summary>
        /// Raised with this controller as sender, not the inner state object, so subscribers never
        /// see PlatformState.
        /// </summary>
        public event EventHandler<PlatformStateEventArgs> StateChanged;
        /// <summary>
        /// Forwards board readbacks unchanged; only raised between Start and Stop while the
        /// processor handlers are attached.
        /// </summary>
        public event EventHandler<EmbedReadbacksEventArgs> Readbacks;

        /// <summary>
        /// Gets or sets the embed state
        /// </summary>
        public PlatformStates State {
            get => _platformState.State;
            set => _platformState.State = value;
        }

        private void OnStateChanged(object sender, PlatformStateEventArgs e) => StateChanged?.Invoke(this, e);

        /// <summary>
        /// Gets if firmware update process has been initiated
        /// </summary>
        public bool FwUpdateStarted { get => _srtaProcessor.FwUpdateStarted; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="srtaSettings">Encapuslates ip, port and board information settings</param>
        public PlatformController(SrtaSettings srtaSettings)
        {
            _srtaProcessor = new SrtaProcessor()
            {
                PublishDiagnostics = srtaSettings.ActuatorDiagnostics,
                ClientIp = srtaSettings.ClientIp,
                ServerIp = srtaSettings.ServerIp,
                UdpPort = srtaSettings.UdpPort
            };

            // Reused on every Calculate call to avoid allocating per sample; slots are pitch,
            // roll, heave in that order.
            _dofPositionsConverted = new int[3];
            _platformState = new PlatformState();
        }

        /// <summary>
        /// Starts udp communictaion and state management
        /// </summary>
        public void Start()
        {
            // Platform state handlers are attached and started before the processor starts, so no
            // board event arrives with nobody listening.
            _platformState.StateChanged += OnStateChanged;
            _platformState.RequestEmbedState += OnRequestEmbedState;
            _platformState.RequestEmbedCommand += OnRequestEmbedCommand;
            _platformState.Start();

            _srtaProcessor.StateChanged += OnEmbedConnectState;
            _srtaProcessor.EmbedStateChanged += OnEmbedMotionState;
            _srtaProcessor.EmbedReadbacks += OnEmbedReadbacks;
            _srtaProcessor.Start();
        }

        /// <summary>
        /// Stops udp communictaion and state management
        /// </summary>
        public void Stop()
        {
           // The processor is stopped first so no more board events reach the state machine while
           // it is being torn down.
           _srtaProcessor.Stop();

            _srtaProcessor.StateChanged -= OnEmbedConnectState;
            _srtaProcessor.EmbedStateChanged -= OnEmbedMotionState;
            _srtaProcessor.EmbedReadbacks -= OnEmbedReadbacks;

            _platformState.Stop();
            _platformState.StateChanged -= OnStateChanged;
            _platformState.RequestEmbedState -= OnRequestEmbedState;
            _platformState.RequestEmbedCommand -= OnRequestEmbedCommand;
        }

        private void OnRequestEmbedState(object sender, EmbedStateEventArgs e)
        {
            _srtaProcessor.EmbedState = e.State;
        }

        private void OnRequestEmbedCommand(object sender, EmbedCommandEventArgs e)
        {
            // Only a software reset is acted on; any other command is ignored.
            if (e.Command == SrtaCommands.ResetBoard)
            {
                _srtaProcessor.ResetBoard();
                return;
            }
        }

        private void OnEmbedConnectState(object sender, SrtaProcessorEventArgs e)
        {
            _platformState.OnEmbedConnectState(sender, e);
        }

        private void OnEmbedMotionState(object sender, EmbedStateEventArgs e)
            => _platformState.OnEmbedMotionState(sender, e);

        private void OnEmbedReadbacks(object sender, EmbedReadbacksEventArgs e)
        => Readbacks?.Invoke(this, e);


        /// <summary>
        /// Forwards the motion signal to the embed board with the converted data types
        /// </summary>
        /// <param name="e">Motion signal</param>
        public void Calculate(MotionDataEventArgs e)
        {
            try
            {
                // Positions are sent as millionths, e.g. 0.0125 becomes 12500. Values beyond about
                // ±2147 overflow Int32 and throw, which the catch below absorbs.
                _dofPositionsConverted[0] = Convert.ToInt32(e.PitchPosition * 1000000);
                _dofPositionsConverted[1] = Convert.ToInt32(e.RollPosition * 1000000);
                _dofPositionsConverted[2] = Convert.ToInt32(e.Heave * 1000000);
                // Negative RPM is clamped to 0; otherwise scaled by 1000, e.g. 850.5 becomes
                // 850500.
                _engineRpm = e.EngineRpm < 0 ? 0 : Convert.ToInt32(e.EngineRpm * 1000);
                // A negative DeltaTimeMs is cast unchecked to uint and wraps to a large value.
                _srtaProcessor.AddMotionData((uint)e.DeltaTimeMs, _dofPositionsConverted, e.RoadVibrations, _engineRpm);
            }
            catch
            {
                // Any conversion or send failure drops this single sample and logs only at debug
                // level, so motion continues with the next call.
                BranelorLog.HighFreqLog.Debug($"Unable to to convert DOF data, P:{e.PitchPosition}, R:{e.RollPosition}, H:{e.Heave}");
            }
        }

        /// <summary>
        /// Send board configuration values
        /// </summary>
        /// <param name="configuration"></param>
        public void SendConfiguration(Dictionary<SrtaConfiguration, double> configuration)
        {
            _srtaProcessor.SendConfiguration(configuration);
        }

        private readonly SrtaProcessor _srtaProcessor;
        private readonly int[] _dofPositionsConverted;
        private int _engineRpm;
        private readonly PlatformStateBase _platformState;
    }
}
