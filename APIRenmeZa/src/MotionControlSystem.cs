using API.FirmwareDiagnostics;
using BranelorLogger;
using Motion.Platform;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.Plugins;
using SRTA;

namespace API.RenmeZa
{
    /// <summary>
    /// Class representing motion control system.
    /// </summary>
    public sealed class MotionControlSystem
    {
        // Singleton instance
        private static readonly MotionControlSystem _instance = new MotionControlSystem();

        /// <summary>
        /// Created in Start; StartMotionAndClusterSignal needs it, so that must run only after
        /// Start.
        /// </summary>
        private MotionSignalProvider? _motionSignalProvider;

        private IMotionSignal? _motionSignal;

        // SRTA control unit communication.
        private PlatformController? _platform;

        /// <summary>
        /// Set by Start or LoadMotionProfile and cleared in Stop, so logs are initialized again
        /// after a stop.
        /// </summary>
        private bool _isLoggingStarted;

        private bool _isMotionSignalStarted;

        private readonly SystemReadbacksEventArgs _readbacks;

        private readonly SystemReadbacksEventArgs _pluginReadbacks;

        private readonly ReadbacksProcessor _readbacksProcessor;

        // Firmware diagnostics configuration.
        private readonly Configuration _firmwareConfiguration;

        // Data of configurations
        readonly Dictionary<SrtaConfiguration, double> _configurationData;

        private bool _firmwareConfigurationStarted;

        /// <summary>
        /// Hardware parameters load once per motion profile; Stop does not reset the flag.
        /// </summary>
        private bool _isHardwareParametersLoaded;

        /// <summary>
        /// Event when Motion Control System state is changed.
        /// </summary>
        public event EventHandler<SystemStateEventArgs>? StateChanged;

        /// <summary>
        /// Event when readbacks are received.
        /// </summary>
        public event EventHandler<SystemReadbacksEventArgs>? Readbacks;

        /// <summary>
        /// Event when plugin readbacks are received.
        /// </summary>
        public event EventHandler<SystemReadbacksEventArgs>? PluginReadbacks;

        /// <summary>
        /// Action which will be called before motion control system is stopping.
        /// </summary>
        public Action? Stopping;

        /// <summary>
        /// Action which will be called when motion signal's first data is received.
        /// </summary>
        public Action? MotionSignalFirstData;

        /// <summary>
        /// Flag to indicating motion signal's first data processing.
        /// </summary>
        public volatile bool IsMotionSignalFirstData;

        /// <summary>
        /// System's firmware version and hardware id information.
        /// </summary>
        public string FwHwInfo;

        /// <summary>
        /// Flag indicating when the FW update is in progress
        /// </summary>
        public bool FwUpdateStarted => _platform.FwUpdateStarted;

        /// <summary>
        /// Private so only the static singleton exists.
        /// </summary>
        private MotionControlSystem()
        {
            _isLoggingStarted = false;
            _isMotionSignalStarted = false;

            _readbacks = new SystemReadbacksEventArgs();
            _pluginReadbacks = new SystemReadbacksEventArgs();
            _readbacksProcessor = new ReadbacksProcessor();

            _firmwareConfiguration = new Configuration();
            // Reused buffer holding the configurations of one SendConfiguration call.
            _configurationData = new Dictionary<SrtaConfiguration, double>(1);

            _firmwareConfigurationStarted = false;

            _isHardwareParametersLoaded = false;
            FwHwInfo = string.Empty;
        }

        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        public static MotionControlSystem Instance => _instance;

        /// <summary>
        /// Gets device system instance.
        /// </summary>
        public static DeviceInputSystem DisInstance => DeviceInputSystem.Instance;

        /// <summary>
        /// Gets/Set motion parameters, see StandardMotionParameters.json for definitions.
        /// </summary>
        public MotionParameters MotionParameters { get; private set; } = default!;

        /// <summary>
        /// Gets/Set motion profile load process tatus
        /// </summary>
        public bool IsMotionProfileLoaded { get; private set; }

        /// <summary>
        /// Gets/Sets motion control system's state.
        /// Setting has no effect when rebalancing or scanning.
        /// </summary>
        public SystemStates State
        {
            // Throws before Start and after Stop, because Stop sets the controller to null.
            get => (SystemStates)_platform.State;
            set => _platform.State = (PlatformStates)value;
        }

        /// <summary>
        /// Gets motion signal's algorithms.
        /// </summary>
        public IDictionary<string, IAlgorithm>? Algorithms => _motionSignal?.Algorithms;

        /// <summary>
        /// Gets motion signal source.
        /// </summary>
        public IMotionSignal? MotionSignal => _motionSignal;

        /// <summary>
        /// Gets configuration setting.
        /// </summary>
        public Settings Settings { get; private set; } = default!;

        /// <summary>
        /// Method to start motion control system.
        /// Can only be started by standalone.
        /// </summary>
        /// <returns>True or False.</returns>
        public bool Start()
        {
            // A profile must be loaded first; Start reads MotionParameters and Settings
            // throughout.
            if (!IsMotionProfileLoaded)
                return false;

            // Start logging
            if (!_isLoggingStarted)
            {
                BranelorLog.Initialize();
                EmbedLog.Initialize();

                _isLoggingStarted = true;
            }

            // Attached on every Start and removed in Stop, so a Start without Stop attaches the
            // handler twice.
            _readbacksProcessor.HardwareId += OnHardwareId;

            _motionSignalProvider = new MotionSignalProvider();

            SrtaSettings srtaSettings = MotionParametersHelper.BuildSrtaSettingsMotion();

            // Readback, state and configuration handlers below all use this controller, so it must
            // exist before they can fire.
            _platform = new(srtaSettings);

            try
            {
                _platform.StateChanged += OnPlatformStateChanged;
                _platform.Readbacks += OnReadbacks;

                _platform.Start();
            }
            catch (Exception ex)
            {
                BranelorLog.Log.Error("Exception, message: " + ex.Message);
                return false;
            }

            // Runs only after the platform started, because configuration handlers send through
            // _platform.
            StartFirmwareConfiguration();

            return true;
        }

        /// <summary>
        /// Method to start motion signal and cluster signal.
        /// This method will be called by API or Vehicle Sim ECU.
        /// </summary>
        public bool StartMotionAndClusterSignal()
        {
            // Guard against repeated starts; state changes to Off and On both call this.
            if (_isMotionSignalStarted)
                return true;

            // Motion algorithms, cannot re-create device or generate an error
            _isMotionSignalStarted = true;

            if (MotionParameters.IsError)
                return false;

            string motionSignalSource = MotionParameters.GetParameterString(
                "MotionSignalSource",
                AccessLevel.Advanced);

            PlatformSettings? settings = MotionParametersHelper.BuildPlatformSettings(motionSignalSource);

            string info = settings is not null ? "OK" : "Failed";
            BranelorLog.Log.Debug("Building platform settings for motion signal provider: " + info);

            // Settings may be null here; the provider receives it as is.
            _motionSignal = _motionSignalProvider.CreateInstance(motionSignalSource, settings);

            if (_motionSignal is null)
            {
                // Cleared only when creation fails, allowing a later retry.
                _isMotionSignalStarted = false;
                return false;
            }

            BranelorLog.Log.Debug("Motion signal created: " + motionSignalSource);

            // Subscribed before Start so the first data sample is handled.
            _motionSignal.Data += OnMotionSignalData;

            if (_motionSignal is IPlugin plugin)
                plugin.PluginStatus += OnPluginStatus;

            _motionSignal.Start();

            return true;
        }

        /// <summary>
        /// Method to stop motion control system.
        /// </summary>
        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping");

            if (_platform is not null)
            {
                try
                {
                    // Stopped before handlers are removed, so state events raised while stopping
                    // still reach OnPlatformStateChanged.
                    _platform.Stop();

                    _platform.StateChanged -= OnPlatformStateChanged;
                    _platform.Readbacks -= OnReadbacks;
                }
                catch (Exception ex)
                {
                    BranelorLog.Log.Error("Exception, message: " + ex.Message);
                }
            }

            // Configuration stops before the signal and before _platform is cleared, since its
            // handlers send through _platform.
            StopFirmwareConfiguration();

            StopMotionAndClusterSignal();

            // Parameters are saved only if a profile was ever loaded.
            MotionParameters?.Save();

            // Cleared after the signal is stopped so OnMotionSignalData never sees a null
            // controller.
            _platform = null;

            _readbacksProcessor.HardwareId -= OnHardwareId;

            BranelorLog.Log.Debug("Done");

            BranelorLog.Close();
            EmbedLog.Close();

            _isLoggingStarted = false;
        }

        /// <summary>
        /// Method to stop motion signal and cluster signal.
        /// </summary>
        public void StopMotionAndClusterSignal()
        {
            BranelorLog.Log.Debug("Stopping");

            if (_motionSignal is not null)
            {
                // Stopped before unsubscribing so late data still goes to the handler instead of
                // being lost mid-stop.
                _motionSignal.Stop();
                _motionSignal.Data -= OnMotionSignalData;

                if (_motionSignal is IPlugin plugin)
                    plugin.PluginStatus -= OnPluginStatus;

                // Dropping the instance makes the next start create a fresh signal source.
                _motionSignal = null!;
            }

            // Reset even when no signal existed, so the next state change can start one.
            _isMotionSignalStarted = false;

            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Method to load motion profile.
        /// </summary>
        public bool LoadMotionProfile(string motionProfile)
        {
            // Start logging
            if (!_isLoggingStarted)
            {
                BranelorLog.Initialize();
                EmbedLog.Initialize();

                _isLoggingStarted = true;
            }

            // Load motion control parameters
            MotionParameters = new MotionParameters();
            _isHardwareParametersLoaded = false;

            // Cleared before loading so a failed load leaves Start refusing to run.
            IsMotionProfileLoaded = false;
            bool isMotionProfileLoaded = MotionParameters.Load(motionProfile);

            if (isMotionProfileLoaded)
            {
                // Initialize configurations' data.
                Settings = new Settings(MotionParameters);

                // A profile that loads but reports an error counts as not loaded.
                IsMotionProfileLoaded = !MotionParameters.IsError;

                return IsMotionProfileLoaded;
            }

            return isMotionProfileLoaded;
        }

        // Call Platform controller's calculation method.
        private void OnMotionSignalData(object? sender, Motion.Signal.Common.MotionDataEventArgs e)
        {
            // Throws if data arrives after Stop cleared the controller.
            _platform.Calculate(e);
            _readbacksProcessor.SignalProcessingTimeMs = e.ProcessingTimeMs;

            // The flag is never cleared here; whoever sets it must clear it to stop repeated
            // callbacks.
            if (IsMotionSignalFirstData)
            {
                MotionSignalFirstData?.Invoke();
            }
        }

        // Plugin status are received from Api.WebApi.Plugin project.
        private void OnPluginStatus(object? sender, PluginStatusEventArgs e)
        {
            _pluginReadbacks.Readbacks = _readbacksProcessor.ProcessPluginStatus(e);
            PluginReadbacks?.Invoke(this, _pluginReadbacks);
        }

        // When SRTA platform state is changed do the following actions:
        // If the state is TurningOn:
        //   - Send motion related configurations to SRTA control unit.
        // If the state is On or Off:
        //   - Start motion signal (while Off its first data can power the platform on).
        // If the state is TurningOff, an alarm, a fault, a firmware update or Disconnected:
        //   - Stop motion signal.
        private void OnPlatformStateChanged(object? sender, PlatformStateEventArgs e)
        {
            switch (e.State)
            {
                case PlatformStates.TurningOn:

                    _platform.SendConfiguration(Settings.ConfigurationParameters);
                    break;

                case PlatformStates.On:
                case PlatformStates.Off:

                    StartMotionAndClusterSignal();
                    break;

                case PlatformStates.TurningOff:
                case PlatformStates.Alarm:
                case PlatformStates.AlarmLanded:
                case PlatformStates.ControllerFault:
                case PlatformStates.EmbedFault:
                case PlatformStates.FirmwareUpdating:
                case PlatformStates.Disconnected:

                    StopMotionAndClusterSignal();
                    break;
            }

            // Raised after the per-state actions, so listeners see the signal already started or
            // stopped; the cast requires SystemStates to match PlatformStates numerically.
            StateChanged?.Invoke(this, new SystemStateEventArgs((SystemStates)e.State));
        }

        private void OnReadbacks(object? sender, SRTA.EmbedReadbacksEventArgs e)
        {
            _readbacks.Readbacks = _readbacksProcessor.Process(e.Readbacks);
            Readbacks?.Invoke(this, _readbacks);
        }

        private void OnHardwareId(object? sender, SystemReadbacksEventArgs e)
        {
            const string c_HardwareId = "HardwareId";

            string hardwareId = e.Readbacks[c_HardwareId];
            // FwHwInfo is refreshed on every hardware id readback; the steps below run only once.
            FwHwInfo = "Firmware: " + e.Readbacks["FirmwareVer"] + " Hardware: " + hardwareId;

            if (_isHardwareParametersLoaded)
                return;

            _isHardwareParametersLoaded = true;

            BranelorLog.Log.Debug("HW Id detected: " + hardwareId);

            // ActuatorsHardwareId is stored only when hardware parameters were found for this id;
            // settings are recalculated either way.
            if (MotionParameters.LoadHardwareParameters(hardwareId))
            {
                MotionParameters.SetParameterString(
                    "ActuatorsHardwareId",
                    hardwareId,
                    AccessLevel.Advanced);
            }

            Settings.Calculate();
            Settings.CalculateMotionCalibrations(hardwareId);
        }

        private void StartFirmwareConfiguration()
        {
            // Diagnostics run only when EvDiagnostics is enabled; the Settings subscription below
            // happens regardless.
            if (MotionParameters.GetParameterBoolean("EvDiagnostics", AccessLevel.Advanced))
            {
                // Firmware diagnostics configuration.
                _firmwareConfiguration.Data += OnConfigurationData;

                _firmwareConfiguration.Start();

                _firmwareConfigurationStarted = true;
            }

            Settings.Data += OnConfigurationList;
        }

        private void StopFirmwareConfiguration()
        {
            if (_firmwareConfigurationStarted)
            {
                _firmwareConfiguration.Stop();
                _firmwareConfiguration.Data -= OnConfigurationData;

                _firmwareConfigurationStarted = false;
            }

            if (Settings is not null)
                Settings.Data -= OnConfigurationList;
        }

        private void OnConfigurationData(object? sender, ConfigurationEvent e)
        {
            // Each diagnostics value is sent alone, as a one-entry dictionary.
            _configurationData.Clear();
            _configurationData.Add(e.Name, e.Value);

            _platform.SendConfiguration(_configurationData);
        }

        private void OnConfigurationList(object? sender, ConfigurationListEvent e)
        {
            _configurationData.Clear();

            foreach (var name in e.Names)
            {
                // Throws if a listed name is missing from ConfigurationParameters.
                _configurationData.Add(name, Settings.ConfigurationParameters[name]);
            }

            _platform.SendConfiguration(_configurationData);
        }
    }
}
