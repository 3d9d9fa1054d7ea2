/*
 * Holds a motion platform's settings in memory and keeps them in step with a parameter store
 * reached through MotionParameters. Property setters write a value to the store and then either
 * rebuild the platform data with Calculate, pass it to the real-time slider calculator, or
 * recompute the engine-vibration entries and raise Data. Calculate rebuilds
 * ConfigurationParameters and a new RealTimeSliders from fresh platform settings, so the slider
 * setters only work once a Calculate call has succeeded. UdpPorts probes whether each game's
 * telemetry port can be bound on loopback and records a pass or fail status per key. It also keeps
 * a latched flag that reports once when a failing set of ports has recovered.
 */
using System;
using System.Collections.Generic;

using SRTA;

using BranelorLogger;

using Motion.Signal.Common;

using API.FirmwareDiagnostics;

namespace API.RenmeZa
{
    public class Settings
    {
        /// <summary>
        /// Keyed configuration values filled by Calculate and patched in place by the
        /// engine-vibration calculations. Calculate clears and refills it, so references to its
        /// entries from before a recalculation hold old values.
        /// </summary>
        public Dictionary<SrtaConfiguration, double> ConfigurationParameters;

        private readonly MotionParameters _motionParameters;

        /// <summary>
        /// Replaced with a new instance on each successful Calculate, so slider setters always act
        /// on the platform settings built most recently.
        /// </summary>
        private RealTimeSliders _realTimeSliders;

        /// <summary>
        /// Null after a failed Calculate; the engine-vibration setters read it directly.
        /// </summary>
        private PlatformSettings _platformSettings;

        /// <summary>
        /// One event object reused for every Data raise; its Names list is cleared and refilled
        /// each time, so a subscriber that keeps it sees later contents.
        /// </summary>
        private readonly ConfigurationListEvent _event;
        private readonly UdpPorts _udpPorts;

        /// <summary>
        /// Cached copies of the automation flags, loaded in the constructor and written by the
        /// matching setters, so the getters never go back to the store.
        /// </summary>
        private volatile bool _isAutoReset;
        private volatile bool _isAutoPower;
        private volatile bool _isAutoPowerOff;
        private int _autoPowerOffTimeMin;
        private volatile bool _isAutoMinimize;

        public event EventHandler<ConfigurationListEvent> Data;

        public bool IsError
        {
            get { return _motionParameters.IsError; }
        }

        /// <summary>
        /// Write-only: Calculate runs between the store write and Save, which refreshes
        /// ConfigurationParameters and the slider calculator.
        /// </summary>
        public double PostConfiguration
        {
            set
            {
                _motionParameters.SetParameterDouble("PlatformPostConfiguration", value, AccessLevel.Advanced);
                Calculate();
                _motionParameters.Save();
            }
        }

        /// <summary>
        /// Besides the wheelbase, the PlatformDimensions flag is set to true, the same as
        /// TrackWidth does.
        /// </summary>
        public double Wheelbase
        {
            set
            {
                _motionParameters.SetParameterDouble("PlatformWheelbase", value, AccessLevel.Advanced);
                _motionParameters.SetParameterBoolean("PlatformDimensions", true, AccessLevel.Advanced);
                Calculate();
                _motionParameters.Save();
            }
        }

        public double TrackWidth
        {
            set
            {
                _motionParameters.SetParameterDouble("PlatformTrack", value, AccessLevel.Advanced);
                _motionParameters.SetParameterBoolean("PlatformDimensions", true, AccessLevel.Advanced);
                Calculate();
                _motionParameters.Save();
            }
        }

        public double GlobalSliderValue
        {
            set
            {
                _realTimeSliders.Calculate(SliderType.GlobalIntensity, value);
            }
        }

        public double EnvironmentSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.Environment, value); }
        }

        /// <summary>
        /// The getter reads the stored parameter, while the setter only passes the value to the
        /// slider calculator and does not save it, so a set is not seen by a later get.
        /// </summary>
        public double GasPitchEnabled
        {
            set
            {
                _realTimeSliders.Calculate(SliderType.GasPitchEnabled, value);
            }
            get
            {
                return _motionParameters.GetParameterDouble("AlgorithmsMotionGasPitchEnabled", AccessLevel.Advanced);
            }
        }

        public double GasPitchSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.GasPitch, value); }
        }

        public double PitchSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.Pitch, value); }
        }

        public double ShiftSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.Shift, value); }
        }

        public double RollSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.Roll, value); }
        }

        public double HeaveSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.Heave, value); }
        }

        public double SuspensionImpactsSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.SuspensionImpacts, value); }
        }

        public double SuspensionImpactsSensitivityValue
        {
            set { _realTimeSliders.Calculate(SliderType.SensitivityImpacts, value); }
        }

        public double SuspensionImpactsBoostValue
        {
            set { _realTimeSliders.Calculate(SliderType.BoostImpacts, value); }
        }

        public double RoadVibrationsSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.RoadVibrations, value); }
        }

        public double RoadVibrationsSensitivityValue
        {
            set { _realTimeSliders.Calculate(SliderType.SensitivityRoad, value); }
        }

        public double RoadVibrationsBoostValue
        {
            set { _realTimeSliders.Calculate(SliderType.BoostRoad, value); }
        }

        public double SmoothingEnvironmentSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.SmoothingEnvironment, value); }
        }

        public double SmoothingPitchSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.SmoothingPitch, value); }
        }

        public double SmoothingShiftSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.SmoothingShift, value); }
        }

        public double SmoothingRollSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.SmoothingRoll, value); }
        }

        public double SmoothingHeaveSliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.SmoothingHeave, value); }
        }

        public double InclinationsDK2SliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.InclinationsDK2, value); }
        }

        public double InclinationsDK6SliderValue
        {
            set { _realTimeSliders.Calculate(SliderType.InclinationsDK6, value); }
        }

        /// <summary>
        /// Order matters: the in-memory HighFrequencySettings is updated first because
        /// CalculateEvIntensities reads it; if the store were only written, the recalculation would
        /// use the old value. Calculate is not called, so the rest of ConfigurationParameters is
        /// left as it was.
        /// </summary>
        public double EvIntensity
        {
            set
            {
                _platformSettings.HighFrequencySettings.EvIntensity = value;
                _motionParameters.SetParameterDouble("EvIntensity", value, AccessLevel.Advanced);
                _motionParameters.Save();
                CalculateEvIntensities();
                PublishEvIntensities();
            }
        }

        /// <summary>
        /// Only the four-post calculation uses the distribution; on a three-post platform changing
        /// it still saves and publishes, but the published values do not change.
        /// </summary>
        public double EvDistribution
        {
            set
            {
                _platformSettings.HighFrequencySettings.EvDistribution = value;
                _motionParameters.SetParameterDouble("EvDistribution", value, AccessLevel.Advanced);
                _motionParameters.Save();
                CalculateEvIntensities();
                PublishEvIntensities();
            }
        }
        public bool IsAutoReset
        {
            get { return _isAutoReset; }
            set
            {
                _isAutoReset = value;
                _motionParameters.SetParameterBoolean("AutomationIsAutoReset", value, AccessLevel.Advanced);
                _motionParameters.Save();
            }
        }

        public bool IsAutoPower
        {
            get { return _isAutoPower; }
            set
            {
                _isAutoPower = value;
                _motionParameters.SetParameterBoolean("AutomationIsAutoPower", value, AccessLevel.Advanced);
                _motionParameters.Save();
            }
        }

        public bool IsAutoPowerOff
        {
            get { return _isAutoPowerOff; }
            set
            {
                _isAutoPowerOff = value;
                _motionParameters.SetParameterBoolean("AutomationIsAutoPowerOff", value, AccessLevel.Advanced);
                _motionParameters.Save();
            }
        }

        /// <summary>
        /// Stored as a double in the parameter store; the constructor truncates it back to an int
        /// when loading.
        /// </summary>
        public int AutoPowerOffTimeMin
        {
            get { return _autoPowerOffTimeMin; }
            set
            {
                _autoPowerOffTimeMin = value;
                _motionParameters.SetParameterDouble("AutomationAutoPowerOffTime", value, AccessLevel.Advanced);
                _motionParameters.Save();
            }
        }

        public bool IsAutoMinimize
        {
            get { return _isAutoMinimize; }
            set
            {
                _isAutoMinimize = value;
                _motionParameters.SetParameterBoolean("AutomationIsAutoMinimize", value, AccessLevel.Advanced);
                _motionParameters.Save();
            }
        }

        /// <summary>
        /// Updates the previous-status memory inside UdpPorts, so calling it is what arms the
        /// one-shot resolved flag read by CheckStatusResolved.
        /// </summary>
        public bool CheckOverallStatusUdpPorts()
        {
            return _udpPorts.CheckOverallStatus();
        }

        public bool CheckStatusResolvedUdpPorts()
        {
            return _udpPorts.CheckStatusResolved();
        }

        /// <summary>
        /// Returns null, not an empty list, when every recorded port is bound.
        /// </summary>
        public List<int> GetInvalidPorts()
        {
            return _udpPorts.GetInvalidPorts();
        }

        /// <summary>
        /// Returns 0 for a key that was never set.
        /// </summary>
        public int GetUdpPort(string key)
        {
            return _udpPorts.GetPort(key);
        }

        /// <summary>
        /// The key is used both as the parameter name in the store and as the UdpPorts key. The
        /// port is saved before it is probed, so a port that fails to bind is still persisted and
        /// the call returns false.
        /// </summary>
        public bool SetUdpPort(string key, int port)
        {
            _motionParameters.SetParameterDouble(key, port, AccessLevel.Advanced);
            _motionParameters.Save();
            return _udpPorts.SetUdpPort(key, port);
        }

        public bool GetUdpPortStatus(string key)
        {
            return _udpPorts.GetPortStatus(key);
        }

        /// <summary>
        /// Calculate runs first so ConfigurationParameters and the slider calculator exist before
        /// any property is used. Each game port is then read from the store, truncated to an int
        /// and probed with a bind attempt, which sets its initial status.
        /// </summary>
        public Settings(MotionParameters motionParameters)
        {
            _motionParameters = motionParameters;
            ConfigurationParameters = new Dictionary<SrtaConfiguration, double>();

            _event = new ConfigurationListEvent();

            Calculate();

            _isAutoReset = _motionParameters.GetParameterBoolean("AutomationIsAutoReset", AccessLevel.Advanced);
            _isAutoPower = _motionParameters.GetParameterBoolean("AutomationIsAutoPower", AccessLevel.Advanced);
            _isAutoPowerOff = _motionParameters.GetParameterBoolean("AutomationIsAutoPowerOff", AccessLevel.Advanced);
            _autoPowerOffTimeMin = (int)_motionParameters.GetParameterDouble("AutomationAutoPowerOffTime", AccessLevel.Advanced);
            _udpPorts = new UdpPorts();

            var port = (int)_motionParameters.GetParameterDouble("MotionSignalDr2UdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalDr2UdpPort", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalF12021UdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalF12021UdpPort", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalF123UdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalF123UdpPort", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalKkUdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalKkUdpPort", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalBeamNgUdpPort1", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalBeamNgUdpPort1", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalBeamNgUdpPort2", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalBeamNgUdpPort2", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalWrcgUdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalWrcgUdpPort", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalFH5UdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalFH5UdpPort", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalFM8UdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalFM8UdpPort", port);

            port = (int)_motionParameters.GetParameterDouble("MotionSignalWrcUdpPort", AccessLevel.Advanced);
            _udpPorts.SetUdpPort("MotionSignalWrcUdpPort", port);
        }

        /// <summary>
        /// The two engine-vibration types go through their properties so they are saved and
        /// published; every other type only reaches the slider calculator and is not saved here.
        /// </summary>
        public void UpdateSlider(SliderType type, double value)
        {
            switch (type)
            {
                case SliderType.EvIntensity:
                    EvIntensity = value;
                    break;
                case SliderType.EvDistribution:
                    EvDistribution = value;
                    break;
                default:
                    _realTimeSliders.Calculate(type, value);
                    break;
            }
        }

        /// <summary>
        /// Pushes the saved algorithm values back through the slider setters. The hardware id must
        /// equal "DK6" exactly (case-sensitive) to choose the DK6 inclination value; any other id,
        /// null included, uses the DK2 one.
        /// </summary>
        public void CalculateMotionCalibrations(string hardwareId)
        {
            GasPitchSliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionGasPitch", AccessLevel.Advanced);
            PitchSliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionPitch", AccessLevel.Advanced);
            ShiftSliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionShift", AccessLevel.Advanced);
            RollSliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionRoll", AccessLevel.Advanced);
            EnvironmentSliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionRoadTexture", AccessLevel.Advanced);

            if (hardwareId == "DK6")
            {
                InclinationsDK6SliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionRoadIncAllocDK6", AccessLevel.Advanced);
            }
            else
            {
                InclinationsDK2SliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionRoadIncAllocDK2", AccessLevel.Advanced);
            }

            HeaveSliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionHeave", AccessLevel.Advanced);
            RoadVibrationsSliderValue = _motionParameters.GetParameterDouble("AlgorithmsMotionRoadVibrations", AccessLevel.Advanced);
        }

        /// <summary>
        /// Rebuilds everything derived from platform settings. On failure _platformSettings is set
        /// to null and the method returns, leaving ConfigurationParameters and the previous slider
        /// calculator as they were.
        /// </summary>
        public void Calculate()
        {
            _platformSettings = MotionParametersHelper.BuildPlatformSettings(string.Empty);
            if (_platformSettings == null)
            {
                BranelorLog.Log.Debug("Failed to build platform settings.");
                return;
            }

            _realTimeSliders = new RealTimeSliders(_platformSettings);

            // Clearing first is required because Add throws on a key that already exists; without
            // it a second Calculate would fail on the first Add.
            ConfigurationParameters.Clear();
            ConfigurationParameters.Add(SrtaConfiguration.PlatformPostConfiguration, _platformSettings.PostConfiguration);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformWheelbase, _platformSettings.Wheelbase);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformTrack, _platformSettings.Track);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformPitchPercent, _platformSettings.PitchPercent);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformRollPercent, _platformSettings.RollPercent);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformPitchRollPercent, _platformSettings.PitchRollPercent);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformHeavePercent, _platformSettings.HeavePercent);

            // A post configuration of exactly 3 picks the three-post split; every other value,
            // including 0 or a value not yet set, uses the four-post split.
            if (_platformSettings.PostConfiguration == 3)
            {
                CalculateEvIntensitiesThreePost();
            }
            else
            {
                CalculateEvIntensitiesFourPost();
            }
            
            ConfigurationParameters.Add(SrtaConfiguration.PlatformFreqLimitEvensePitch, 0.004);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformFreqLimitEvenseRoll, 0.002);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformFreqLimitOddsePitch, 0.004);
            ConfigurationParameters.Add(SrtaConfiguration.PlatformFreqLimitOddseRoll, 0.002);
        }

        /// <summary>
        /// Picks the same three-post or four-post branch as Calculate, based on the
        /// PostConfiguration already held in _platformSettings.
        /// </summary>
        private void CalculateEvIntensities()
        {
            if (_platformSettings.PostConfiguration == 3)
            {
                CalculateEvIntensitiesThreePost();
            }
            else
            {
                CalculateEvIntensitiesFourPost();
            }
        }

        /// <summary>
        /// All intensity goes to the two odd-roll entries and the even-pitch entries are zeroed;
        /// the distribution is ignored. Example: intensity 50 gives 0.05 for both roll entries and
        /// 0 for both pitch entries.
        /// </summary>
        private void CalculateEvIntensitiesThreePost()
        {
            var evIntensity = _platformSettings.HighFrequencySettings.EvIntensity;
            ConfigurationParameters[SrtaConfiguration.PlatformHfEvenPitchFl] = 0;
            ConfigurationParameters[SrtaConfiguration.PlatformHfEvenPitchFr] = 0;
            ConfigurationParameters[SrtaConfiguration.PlatformHfOddRollLeft] = evIntensity / 1000;
            ConfigurationParameters[SrtaConfiguration.PlatformHfOddRollRight] = evIntensity / 1000;
        }

        /// <summary>
        /// EvDistribution, times 10, is the rear share in percent and the rest is the front share.
        /// Example: distribution 3 and intensity 50 give front 70 and rear 30, so the front value
        /// is 35 and the rear value 15, stored as 0.035 and 0.015.
        /// </summary>
        private void CalculateEvIntensitiesFourPost()
        {
            var front = 100 - (_platformSettings.HighFrequencySettings.EvDistribution * 10);
            var rear = _platformSettings.HighFrequencySettings.EvDistribution * 10;

            var evenPitchFront = _platformSettings.HighFrequencySettings.EvIntensity * front / 100;
            // A positive result below 1 is raised to 1 so a small but non-zero share is not lost.
            // Example: intensity 1 with distribution 5 gives 0.5, raised to 1 and stored as 0.001.
            // Zero and negative results are left as they are.
            if (evenPitchFront > 0 && evenPitchFront < 1)
            {
                evenPitchFront = 1;
            }

            var evenPitchRear = _platformSettings.HighFrequencySettings.EvIntensity * rear / 100;
            if (evenPitchRear > 0 && evenPitchRear < 1)
            {
                evenPitchRear = 1;
            }

            // The front share goes to both even-pitch entries and the rear share to both odd-roll
            // entries, each scaled down by 1000.
            ConfigurationParameters[SrtaConfiguration.PlatformHfEvenPitchFl] = evenPitchFront / 1000;
            ConfigurationParameters[SrtaConfiguration.PlatformHfEvenPitchFr] = evenPitchFront / 1000;
            ConfigurationParameters[SrtaConfiguration.PlatformHfOddRollLeft] = evenPitchRear / 1000;
            ConfigurationParameters[SrtaConfiguration.PlatformHfOddRollRight] = evenPitchRear / 1000;
        }

        /// <summary>
        /// Only the four key names are sent; subscribers read the values from
        /// ConfigurationParameters, so the values must be recalculated before this is called.
        /// </summary>
        private void PublishEvIntensities()
        {
            _event.Names.Clear();
            _event.Names.Add(SrtaConfiguration.PlatformHfEvenPitchFl);
            _event.Names.Add(SrtaConfiguration.PlatformHfEvenPitchFr);
            _event.Names.Add(SrtaConfiguration.PlatformHfOddRollLeft);
            _event.Names.Add(SrtaConfiguration.PlatformHfOddRollRight);

            Data?.Invoke(this, _event);
        }
    }

    /// <summary>
    /// Tracks a port number and a bind result per key in two dictionaries that SetUdpPort always
    /// updates together, so both always hold the same keys.
    /// </summary>
    internal class UdpPorts
    {
        private readonly Dictionary<string, int> _ports;
        private readonly Dictionary<string, bool> _status;
        /// <summary>
        /// Starts true so the first check that passes does not count as a recovery.
        /// </summary>
        private bool _prevOverallStatus;
        private bool _isResolved;

        internal UdpPorts()
        {
            _ports = new Dictionary<string, int>();
            _status = new Dictionary<string, bool>();
            _prevOverallStatus = true;
        }

        /// <summary>
        /// The status is true only if every recorded port bound, and is also true when none are
        /// recorded. A change from failing to passing sets the resolved flag. Example: statuses
        /// {true, false} return false; once both are true the next call returns true and sets the
        /// flag.
        /// </summary>
        internal bool CheckOverallStatus()
        {
            bool overallStatus = true;
            foreach (var status in _status)
            {
                if (!status.Value)
                {
                    overallStatus = false;
                }
            }

            if (!_prevOverallStatus && overallStatus)
            {
                _isResolved = true;
            }

            _prevOverallStatus = overallStatus;
            return overallStatus;
        }

        /// <summary>
        /// Read-and-clear: returns true once after a recovery, then false until CheckOverallStatus
        /// sees another change from failing to passing.
        /// </summary>
        internal bool CheckStatusResolved()
        {
            var isResolved = _isResolved;
            if (_isResolved)
            {
                _isResolved = false;
            }

            return isResolved;
        }

        internal List<int> GetInvalidPorts()
        {
            List<int> invalidPorts = null;
            foreach (var port in _ports)
            {
                // Indexing _status with keys from _ports works because SetUdpPort keeps both
                // dictionaries in sync.
                if (!_status[port.Key])
                {
                    if (invalidPorts == null)
                    {
                        invalidPorts = new List<int>();
                    }

                    invalidPorts.Add(port.Value);
                }
            }

            return invalidPorts;
        }

        internal int GetPort(string key)
        {
            if (_ports.ContainsKey(key))
            {
                return _ports[key];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Tests whether the port is free by binding a UDP socket on the IPv4 loopback address and
        /// releasing it right away; the port is not kept open. Any exception, such as a port in use
        /// or out of range, marks the port as failed.
        /// </summary>
        internal bool SetUdpPort(string key, int port)
        {
            System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            System.Net.IPEndPoint ipEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port);

            var isBound = true;
            try
            {
                socket.Bind(ipEndPoint);
                var udpClient = new System.Net.Sockets.UdpClient();
                // The bound socket is handed to a UdpClient so that closing the client also closes
                // the socket; on failure the socket is disposed in the catch instead.
                udpClient.Client = socket;
                udpClient.Close();
                udpClient.Dispose();
            }
            catch
            {
                isBound = false;
                socket.Dispose();
            }

            // A repeated key overwrites both the port and its status, so only the latest probe
            // counts.
            if (!_status.ContainsKey(key))
            {
                _ports.Add(key, port);
                _status.Add(key, isBound);
            }
            else
            {
                _ports[key] = port;
                _status[key] = isBound;
            }

            return isBound;
        }

        /// <summary>
        /// Returns false for a key that was never set, so an unknown key looks like a port that
        /// failed to bind.
        /// </summary>
        internal bool GetPortStatus(string key)
        {
            if (_status.ContainsKey(key))
            {
                return _status[key];
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Every store access in Settings uses Advanced.
    /// </summary>
    public enum AccessLevel
    {
        User,
        Advanced,
        Constant,
        EndUser,
        Service,
        Configuration,
    }

    public enum DisSystemStates
    {
        Disconnected,
        Off,
        TurningOn,
        On,
        TurningOff,
        GotoReady,
        Ready,
        SlowingDown,
        ControllerFault,
        EmbedFault,
        FirmwareUpdating,
        FirmwareUpdateError,
        FirmwareUpdateDone,
        Rebooting,
    };

    public enum LinkParameterType
    {
        Minimum,
        Maximum
    };

    public enum MotionParametersType
    {
        Default,
        Active
    };

    public enum ParameterGroup
    {
        Actuators,
        Platform,
        Algorithms,
        EngineVibration,
        DK2,
        DK6,
        DIS,
    }

    public enum ParameterType
    {
        Integer,
        Double,
        Boolean,
        String
    };

    /// <summary>
    /// UpdateSlider handles EvIntensity and EvDistribution itself and passes every other member to
    /// the slider calculator.
    /// </summary>
    public enum SliderType
    {
        GlobalIntensity,
        Environment,
        GasPitchEnabled,
        GasPitch,
        Pitch,
        Shift,
        Roll,
        Heave,
        SuspensionImpacts,
        SensitivityImpacts,
        BoostImpacts,
        RoadVibrations,
        SensitivityRoad,
        BoostRoad,
        SmoothingEnvironment,
        SmoothingPitch,
        SmoothingShift,
        SmoothingRoll,
        SmoothingHeave,
        InclinationsDK2,
        InclinationsDK6,
        EvIntensity,
        EvDistribution,
    }

    public enum SystemStates
    {
        Disconnected,
        Off,
        TurningOn,
        On,
        TurningOff,
        ControllerFault,
        EmbedFault,
        Alarm,
        AlarmLanded,
        FirmwareUpdating,
        FirmwareUpdateError,
        FirmwareUpdateDone,
        Rebooting
    }
}
