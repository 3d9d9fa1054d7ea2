using Controls.Common;
using Controls.Platform;
using Motion.Signal.Common;
using SRTA;

namespace API.RenmeZa
{
    /// <summary>
    /// Class representing device input system.
    /// </summary>
    public sealed class DeviceInputSystem
    {
        /// <summary>
        /// Positions in _axisData and _controlsData; both arrays are sized 2 in Start, so these
        /// indices must stay 0 and 1.
        /// </summary>
        private const int SteeringDeviceIndex = 0;
        private const int PedalsDeviceIndex = 1;

        /// <summary>
        /// Keys tried in order for the steering wheel; the first one the reader accepts becomes
        /// SteeringDeviceName, which OnReaderData matches against incoming data keys.
        /// </summary>
        private readonly List<string> SteeringDeviceKeys = new List<string> { "Simucube", "FANATEC Wheel" };
        /// <summary>
        /// Class names tried in order for pedals; the first created device whose DeviceKey the
        /// reader accepts wins.
        /// </summary>
        private readonly List<string> PedalsClassNames = new List<string> { "HeusinkveldSprint", "SimCoachesP1Pro", "FanatecPedals" };

        /// <summary>
        /// Event args objects are created once and reused for every raise, so handlers must not
        /// keep a reference past the call.
        /// </summary>
        private readonly DisSystemStateEventArgs _disSystemStateEventArgs;
        private readonly SystemReadbacksEventArgs _readbacksEventArgs;
        private readonly DataEventArgs _dataEventArgs;

        private bool _isLoggingStarted;

        // SRTA control unit communication
        private PlatformController? _platform;

        // Driving devices group maintainer
        private DeviceProvider _deviceProvider;

        // Steering and pedals devices
        private IDevice? _steeringDevice;
        private IDevice? _pedalsDevice;

        // Device reader
        private readonly DeviceReader _reader;

        // Axis and pesudo controls data
        private int[] _axisData;
        private int[] _controlsData;

        // Readback formatter
        private readonly DisReadbacksProcessor _readbacksProcessor;

        /// <summary>
        /// Event when device input's state is changed.
        /// </summary>
        public event EventHandler<DisSystemStateEventArgs>? StateChanged;

        /// <summary>
        /// Event when readbacks are received.
        /// </summary>
        public event EventHandler<SystemReadbacksEventArgs>? Readbacks;

        /// <summary>
        /// Event when axis and pseudo controls data are calculated.
        /// </summary>
        public event EventHandler<DataEventArgs>? Data;

        /// <summary>
        /// System's firmware version and hardware id information.
        /// </summary>
        public string FwHwInfo { get; private set; }

        /// <summary>
        /// Name of steering wheel device.
        /// </summary>
        public string SteeringDeviceName { get; private set; }

        /// <summary>
        /// Name of pedals device.
        /// </summary>
        public string PedalsDeviceName { get; private set; }

        /// <summary>
        /// Names of all detected devices.
        /// </summary>
        public List<string> DrivingDevices { get; private set; }

        /// <summary>
        /// Private so the only instance is the static singleton.
        /// </summary>
        private DeviceInputSystem()
        {
            // Names start as "Not detected" so OnReaderData matches no incoming data key until a
            // device is found.
            FwHwInfo = string.Empty;
            SteeringDeviceName = "Not detected";
            PedalsDeviceName = "Not detected";

            _disSystemStateEventArgs = new DisSystemStateEventArgs();
            _readbacksEventArgs = new SystemReadbacksEventArgs();
            _dataEventArgs = new DataEventArgs();

            _isLoggingStarted = false;

            _deviceProvider = new DeviceProvider();

            _reader = new DeviceReader();

            _readbacksProcessor = new DisReadbacksProcessor();
        }

        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        public static DeviceInputSystem Instance => _instance;

        /// <summary>
        /// Built by the static initializer, so the constructor runs once on first use of the type.
        /// </summary>
        private static readonly DeviceInputSystem _instance = new DeviceInputSystem();

        /// <summary>
        /// Gets/Sets device input system's state.
        /// Setting has no effect when controls are reindexing or scanning.
        /// </summary>
        public DisSystemStates State
        {
            // Throws if read before Start has created the platform controller.
            get => (DisSystemStates)_platform.State;

            set => _platform.State = (PlatformStates)value;
        }

        /// <summary>
        /// Motion parameters, see StandardMotionParameters.json for definitions.
        /// </summary>
        public static MotionParameters MotionParameters => MotionControlSystem.Instance.MotionParameters;

        /// <summary>
        /// Method to start device input system.
        /// </summary>
        /// <returns>True or False.</returns>
        public bool Start()
        {
            // Start logging
            if (!_isLoggingStarted)
            {
                // Logging is initialized only on the first Start; Stop closes the log but leaves
                // this flag set, so a later Start does not initialize it again.
                BranelorLogger.DisLog.Initialize();
                _isLoggingStarted = true;
            }

            BranelorLogger.DisLog.Log.Debug("Starting");

            // Communication with SRTA control unit uses DIS settings,
            // most of settings will be send to SRTA control unit
            // when platform start successfully.
            // in order to support enable/disable purpose.
            SrtaSettings srtaSettings = MotionParametersHelper.BuildSrtaSettingsDeviceInput();

            // A new controller is created on every call; a previous one is stopped and
            // unsubscribed first.
            StopPlatform();
            _platform = new(srtaSettings);
            try
            {
                // Handlers are attached before Start so states and readbacks raised during
                // start-up are not missed.
                _platform.StateChanged += OnPlatformStateChanged;
                _platform.Readbacks += OnReadbacks;

                _platform.Start();
            }
            catch (Exception ex)
            {
                BranelorLogger.BranelorLog.Log.Error("Exception, message: " + ex.Message);
                // On failure the reader is not subscribed and devices are not initialized, so no
                // data reaches the platform.
                return false;
            }

            // Arrays must exist before the reader delivers data; OnReaderData writes into them at
            // the two device indices.
            _controlsData = new int[2];
            _axisData = new int[2];
            _reader.Data -= OnReaderData;
            _reader.Data += OnReaderData;

            // Initializing after subscribing means the first reader data is already routed to
            // OnReaderData.
            InitializeDevices();

            return true;
        }

        /// <summary>
        /// Method to start and initialize devices.
        /// </summary>
        public void InitializeDevices()
        {
            // Stop device reader and release steering and pedals devices.
            _reader.Stop();

            // Device settings are rebuilt on each call, so parameter changes take effect on
            // reinitialization.
            DeviceSettings settings = MotionParametersHelper.BuildDisDeviceSettings();

            // Detect steering wheel devices and pedals device
            // by finding searching device list.
            IDevice? device = _deviceProvider.CreateInstance("Steering", "SteeringAxisX", settings);

            // The steering device is created once and then offered to the reader under each key
            // until one is accepted.
            if (device is not null)
            {
                foreach (var key in SteeringDeviceKeys)
                {
                    // Only a key the reader accepts becomes the steering name; if none is accepted
                    // the previous device and name are kept.
                    if (_reader.AddDrivingDevice(key))
                    {
                        _steeringDevice = device;
                        SteeringDeviceName = key;
                        break;
                    }
                }
            }

            // Pedal candidates are created in list order; break stops at the first one the reader
            // accepts.
            foreach (string className in PedalsClassNames)
            {
                device = _deviceProvider.CreateInstance("Pedals", className, settings);

                if (device is not null)
                {
                    if (_reader.AddDrivingDevice(device.DeviceKey))
                    {
                        _pedalsDevice = device;
                        PedalsDeviceName = device.DeviceKey;
                        break;
                    }
                }
            }

            // Start device reader to read real steering and pedals devices.
            _reader.Start();

            // Provide device list to GUI to let user to choose
            // when there is more than one device which be qualified as steering wheel or pedals device.
            DrivingDevices = DIInputDevice.Instance.GetDevices();
        }

        /// <summary>
        /// Readbacks are converted from integer ids to named string values before being forwarded.
        /// </summary>
        private void OnReadbacks(object? sender, EmbedReadbacksEventArgs e)
        {
            _readbacksEventArgs.Readbacks = _readbacksProcessor.Process(e.Readbacks);
            Readbacks?.Invoke(this, _readbacksEventArgs);
        }

        // Hardware id and firmware version are parsed from Vehicle Sim ECU readback.
        private void OnHardwareId(object? sender, SystemReadbacksEventArgs e)
        {
            // Reads "HardwareId" and "FirmwareVer"; both are added together by
            // DisReadbacksProcessor when readback key 0 arrives.
            const string c_HardwareId = "HardwareId";

            string hardwareId = e.Readbacks[c_HardwareId];
            FwHwInfo = "Firmware: " + e.Readbacks["FirmwareVer"] + ", Hardware: " + hardwareId;
        }

        /// <summary>
        /// The platform state is cast to DisSystemStates, so the two enums must keep matching
        /// numeric values.
        /// </summary>
        private void OnPlatformStateChanged(object? sender, PlatformStateEventArgs e)
        {
            _disSystemStateEventArgs.State = (DisSystemStates)e.State;
            StateChanged?.Invoke(this, _disSystemStateEventArgs);
        }

        // Get data from steering and pedals devices.
        private void OnReaderData(object? sender, ControlsDataEventArgs e)
        {
            // Only entries whose key equals a detected device name are used; other devices in the
            // data are ignored.
            foreach (KeyValuePair<string, Vortice.DirectInput.JoystickState> item in e.Data)
            {
                if (item.Key == SteeringDeviceName)
                {
                    // Fails when the matching device is null; names only change together with the
                    // device in InitializeDevices.
                    _steeringDevice.AddData(item.Value);
                    _axisData[SteeringDeviceIndex] = _steeringDevice.AxisData[0];
                    _controlsData[SteeringDeviceIndex] = _steeringDevice.CalculatedData[0];
                }

                if (item.Key == PedalsDeviceName)
                {
                    _pedalsDevice.AddData(item.Value);
                    _axisData[PedalsDeviceIndex] = _pedalsDevice.AxisData[0];
                    _controlsData[PedalsDeviceIndex] = _pedalsDevice.CalculatedData[0];
                }
            }

            // Values for a device missing from this batch keep their last value, so the platform
            // always gets both entries.
            _platform.Calculate(_controlsData);

            _dataEventArgs.AddData(_axisData, _controlsData);
            Data?.Invoke(this, _dataEventArgs);
        }

        /// <summary>
        /// Method to stop device input system.
        /// </summary>
        public void Stop()
        {
            BranelorLogger.DisLog.Log.Debug("Stopping");

            StopPlatform();

            _reader.Data -= OnReaderData;
            _reader.Stop();

            BranelorLogger.DisLog.Log.Debug("Done");

            // Closes the device input log; Start will not reinitialize it because
            // _isLoggingStarted stays true.
            BranelorLogger.DisLog.Close();
        }

        private void StopPlatform()
        {
            if (_platform is not null)
            {
                // Handlers are removed before stopping so no state or readback event reaches this
                // object during shutdown.
                _platform.StateChanged -= OnPlatformStateChanged;
                _platform.Readbacks -= OnReadbacks;
                _platform.Stop();
            }
        }

        /// <summary>
        /// Method to process motion signal data which are only used by SRTA air ball.
        /// </summary>
        /// <param name="e">Motion signal data event.</param>
        public void OnMotionData(MotionDataEventArgs e)
        {
        }

        /// <summary>
        /// Method to update device parameter to be used for next calculation.
        /// </summary>
        /// <param name="parameterKey">Parameter key.</param>
        /// <param name="value">Parameter value.</param>
        public void UpdateDeviceParameter(string parameterKey, double value)
        {
            // Only the two pedal limit keys are handled; any other key is silently ignored.
            if (parameterKey == "ThrottleMax" ||
                parameterKey == "BrakesMax")
            {
                // Updates the live pedal device first, then persists the value under the matching
                // Dis-prefixed parameter.
                if (_pedalsDevice is not null)
                {
                    _pedalsDevice.Parameters[parameterKey] = value;
                }

                if (parameterKey == "ThrottleMax")
                {
                    MotionParameters.SetParameterDouble(
                       "DisThrottleMax",
                       value,
                        AccessLevel.Advanced);
                }
                else
                {
                    MotionParameters.SetParameterDouble(
                       "DisBrakesMax",
                       value,
                       AccessLevel.Advanced);
                }

                // Saves on every update, so each calibration change is written immediately.
                MotionParameters.Save();
            }
        }
    }
}
