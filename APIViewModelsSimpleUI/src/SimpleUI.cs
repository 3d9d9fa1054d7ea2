/*
 * Drives a keyed set of UI controls for a motion platform: it builds buttons, labels, numericals,
 * selections and toggles, redraws them from the system state, and turns user actions into settings
 * writes and profile updates. Initialize creates the automation helper, starts the profiles
 * manager, builds the controls and the Contents texts, evaluates the current state and then
 * subscribes to game detection and first-data events. EvaluateUserAction sends each action to a
 * Process* method and then either publishes the changed controls or undoes them. Readbacks,
 * automation countdowns and game detection also write into the same Controls collection, some of
 * them under ControlsLocker. Contents maps state names to title and message pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using API.Profiles;
using API.RenmeZa;
using API.ViewModelCommon;
using API.ViewModelServer;
using BranelorLogger;

namespace API.ViewModels.SimpleUI
{
    /// <summary>
    /// Every control lives in Controls under one of the string constants declared below and is
    /// found again by that exact string. The constants therefore act as control identities:
    /// changing a value changes the key that incoming user actions must carry.
    /// </summary>
    public class SimpleUI : ViewModelBase
    {
        /// <summary>
        /// Created in Initialize rather than in a constructor, so it is null until Initialize has
        /// run. EvaluateState, ProcessReadbacks, OnPowerOff and the auto power off numerical all
        /// call into it.
        /// </summary>
        private Automation _automation;

        /// <summary>
        /// Allocated in Initialize. It is cleared and refilled with axis names from HLFB readbacks
        /// while the state is Alarm, and it also feeds the hidden alarms selection.
        /// </summary>
        private List<string> _alarmLocations;
        /// <summary>
        /// Holds either a parenthesised, comma-joined axis list with a leading space, for example "
        /// (Axis1,Axis3)", or an empty string. It is emptied when TurningOff is evaluated, and it
        /// is shown as secondary text for Alarm and AlarmLanded and appended to the AlarmLanded log
        /// line.
        /// </summary>
        private string _alarmLocationsLabel;
        /// <summary>
        /// Compared as a string with the four HLFB readback values. A readback counts as an alarm
        /// only on an exact string match.
        /// </summary>
        private const string AlarmCode = "2048";
        /// <summary>
        /// Latch that makes the alarm locations get built once per alarm. It is set when at least
        /// one axis matches and cleared by the first readback batch that arrives in TurningOff.
        /// </summary>
        private bool _alarmProcessed;

        /// <summary>
        /// Prefix text that UpdateSwVersion joins with the firmware and hardware info. It is
        /// assigned in Initialize.
        /// </summary>
        private string _labelSwVersion;
        /// <summary>
        /// Read from the motion parameters in Initialize, before CreateControls uses it, and
        /// replaced when a HardwareId readback arrives. Only the three values listed in
        /// UpdateControlsBasedOnHwId change which slider is visible.
        /// </summary>
        private string _hardwareId;

        #region Profiles

        /// <summary>
        /// Owned by this view model. ProfileLoaded is subscribed in both constructors, GameDetected
        /// at the end of Initialize, and both are removed in the finalizer.
        /// </summary>
        private readonly ProfilesManager _profiles;
        /// <summary>
        /// Provides the default parameter set passed to the profiles manager and the maps that
        /// OnProfileLoaded uses from profile parameter keys to control keys and slider types.
        /// </summary>
        private readonly ProfileParameters _profilesParameters;
        /// <summary>
        /// The game last reported by detection. OnGameDetected compares each report against it so
        /// that repeated reports of the same game do nothing.
        /// </summary>
        private Games _gameDetected;

        #endregion

        #region Definitions

        /// <summary>
        /// Each of these constants equals its own name through nameof. That lets them match
        /// SystemStates.ToString() for members with the same name, which is how EvaluateState and
        /// the Goto helpers find Contents entries with state.ToString().
        /// </summary>
        internal const string Disconnected = nameof(Disconnected);

        internal const string Off = nameof(Off);

        internal const string TurningOn = nameof(TurningOn);

        internal const string On = nameof(On);

        internal const string TurningOff = nameof(TurningOff);

        internal const string ControllerFault = nameof(ControllerFault);

        internal const string EmbedFault = nameof(EmbedFault);

        internal const string Alarm = nameof(Alarm);

        internal const string AlarmLanded = nameof(AlarmLanded);

        internal const string FirmwareUpdating = nameof(FirmwareUpdating);

        internal const string FirmwareUpdateError = nameof(FirmwareUpdateError);

        internal const string Rebooting = nameof(Rebooting);

        /// <summary>
        /// These three are Contents keys with no SystemStates case in this class. PostConfiguration
        /// holds tooltip texts, and DynamicContent is replaced through AddDynamicContent.
        /// </summary>
        internal const string ErrorMotionProfile = nameof(ErrorMotionProfile);

        internal const string PostConfiguration = nameof(PostConfiguration);

        internal const string DynamicContent = nameof(DynamicContent);

        /// <summary>
        /// Appears in the initial LabelSwVersion text and in the _labelSwVersion prefix.
        /// UpdateSwVersion overwrites the initial text.
        /// </summary>
        internal const string SwVersion = "2.2.159.1";
        #endregion

        #region Controls

        #region Buttons

        /// <summary>
        /// The main button is a single control whose text, visibility and enabled flag
        /// EvaluateState and the automation handlers rewrite for each state. Its click meaning
        /// depends on BranelorInstance.State in ProcessButtonClick.
        /// </summary>
        internal const string ButtonMain = "Button1Main";
        internal const string ButtonClose = "Button2Close";

        #endregion

        #region Selections

        /// <summary>
        /// Protected rather than internal, so subclasses that override CreateControls or
        /// ProcessButtonClick can reach the game selection.
        /// </summary>
        protected const string SelectionGame = "Selection1Game";
        internal const string SelectionPostConfiguration = "Selection2PostConfiguration";
        internal const string SelectionAlarms = "Selection3Alarms";
        /// <summary>
        /// These strings are both the items of the post configuration selection and the values that
        /// EvControls and ProcessPostConfiguration compare against. They must stay identical in all
        /// three places.
        /// </summary>
        internal const string ThreePostConfiguration = "Three Post";
        internal const string FourPostConfiguration = "Four Post";

        #endregion

        #region Toggles

        /// <summary>
        /// A hidden, disabled toggle used as a flag. EvaluateState turns it off first on every call
        /// and turns it on again for the alarm and fault states.
        /// </summary>
        internal const string ToggleRedFlag = "Toggle1RedFlag";

        internal const string ToggleAutoReset = "Toggle2AutoReset";
        internal const string ToggleAutoPower = "Toggle3AutoPower";
        internal const string ToggleAutoPowerOff = "Toggle7AutoPowerOff";

        /// <summary>
        /// The UDP toggles carry no labels. Their IsOn shows whether the port that belongs to them
        /// is valid: it starts from GetUdpPortStatus and is then set from each SetUdpPort result.
        /// </summary>
        internal const string ToggleUdpDr2 = "Toggle4UdpDr2";
        internal const string ToggleUdpF1 = "Toggle5UdpF1";
        internal const string ToggleUdpKk = "Toggle6UdpKk";

        internal const string ToggleAutoMinimize = "Toggle8AutoMinimize";
        internal const string ToggleWebUiCustomPort = "Toggle9WebUiCustomPort";

        internal const string ToggleUdpBngMotion = "Toggle10UdpBngMotion";
        internal const string ToggleUdpBngGauges = "Toggle11UdpBngGauges";

        internal const string ToggleUdpWrcg = "Toggle12UdpWrcg";

        internal const string ToggleUdpF123 = "Toggle13UdpF123";

        internal const string ToggleGasPitch = "Toggle14GasPitch";

        internal const string ToggleUdpFH5 = "Toggle15UdpFH5";

        internal const string ToggleUdpFM8 = "Toggle16UdpFM8";

        internal const string ToggleUdpWrc = "Toggle17UdpWrc";
        #endregion

        #region Labels

        /// <summary>
        /// Label keys. The digit inside a value is part of the key string and does not set any
        /// order.
        /// </summary>
        internal const string LabelSwVersion = "Label1SwVersion";

        internal const string LabelMain = "Label2Main";

        internal const string LabelMessage = "Label3Message";

        /// <summary>
        /// A plain control whose visibility alone is switched: GotoWaiting shows it, and the button
        /// and message helpers hide it.
        /// </summary>
        internal const string ProgressRing = "ProgressRing1";

        internal const string LabelFps = "Label4Fps";

        internal const string LabelFpsToolTip = "Label4FpsToolTip";

        internal const string LabelSwConvert = "Label5SwConvert";
        internal const string LabelSwConvertToolTip = "Label5SwConvertToolTip";

        internal const string LayerEnvironment = "Label6Environment";

        internal const string LayerPitch = "Label7Pitch";

        internal const string LayerRoll = "Label8Roll";

        internal const string LayerHeave = "Label9Heave";

        internal const string LayerRoadVibrations = "Label10RoadVibrations";

        internal const string LayerEngineVibrations = "Label11EngineVibrations";

        internal const string LayerGlobal = "Label13Global";

        internal const string LayerMediumVibrations = "Label14MediumVibrations";

        internal const string LayerHighVibrations = "Label15HighVibrations";

        internal const string LabelVisualLog = "Label12VisualLog";

        /// <summary>
        /// Receives the integer value of the evaluated SystemStates member as text, set at the end
        /// of EvaluateState.
        /// </summary>
        internal const string BranelorState = "BranelorState";

        internal const string Actuator1Alarm = "Act1";
        internal const string Actuator2Alarm = "Act2";
        internal const string Actuator3Alarm = "Act3";
        internal const string Actuator4Alarm = "Act4";

        #endregion

        #region Numericals

        /// <summary>
        /// Keys for numericals. Wheelbase and track width change Settings dimensions; the UDP port
        /// keys call SetUdpPort and update the matching toggle.
        /// </summary>
        internal const string NumericalWheelbase = "Numerical1Wheelbase";
        internal const string NumericalTrackWidth = "Numerical2TrackWidth";
        internal const string NumericalDr2UdpPort = "Numerical3Dr2UdpPort";
        internal const string NumericalF12021UdpPort = "Numerical4F12021UdpPort";
        internal const string NumericalKkUdpPort = "Numerical5KkUdpPort";
        internal const string NumericalAutoPowerOff = "Numerical6AutoPowerOff";
        internal const string NumericalWebUiPort = "Numerical7WebUiPort";

        internal const string NumericalBngUdpPortMotion = "Numerical8BngUdpPortMotion";
        internal const string NumericalBngUdpPortGauges = "Numerical9BngUdpPortGauges";

        internal const string NumericalWrcgUdpPort = "Numerical10WrcgUdpPort";

        internal const string NumericalF123UdpPort = "Numerical11F123UdpPort";

        internal const string NumericalFH5UdpPort = "Numerical12FH5UdpPort";

        internal const string NumericalFM8UdpPort = "Numerical13FM8UdpPort";

        internal const string NumericalWrcUdpPort = "Numerical14WrcUdpPort";
        #endregion

        #region Sliders
        /// <summary>
        /// Slider keys. The number inside each value follows no order that the code relies on; only
        /// the full string matters.
        /// </summary>
        internal const string SliderEnvironment = "Slider1Environment";
        internal const string SliderGasPitch = "Slider22GasPitch";
        internal const string SliderPitch = "Slider2Pitch";
        internal const string SliderShift = "Slider20Shift";
        internal const string SliderRoll = "Slider3Roll";
        internal const string SliderHeave = "Slider4Heave";
        internal const string SliderRoadVibrations = "Slider5RoadVibrations";
        internal const string SliderGlobal = "Slider12Global";
        internal const string SliderSuspensionImpacts = "Slider15SuspensionImpacts";
        internal const string SliderSensitivitySuspensionImpacts = "Slider16SensitivitySuspensionImpacts";
        internal const string SliderSensitivityRoadVibrations = "Slider17SensitivityRoadVibrations";
        internal const string SliderBoostSuspensionImpacts = "Slider18BoostSuspensionImpacts";
        internal const string SliderBoostRoadVibrations = "Slider19BoostRoadVibrations";
        internal const string SliderSmoothingEnvironment = "Slider6SmoothingEnvironment";
        internal const string SliderSmoothingPitch = "Slider7SmoothingPitch";
        internal const string SliderSmoothingShift = "Slider21SmoothingShift";
        internal const string SliderSmoothingRoll = "Slider8SmoothingRoll";
        internal const string SliderSmoothingHeave = "Slider9SmoothingHeave";
        internal const string SliderEvIntensity = "Slider10EvIntensity";
        internal const string SliderEvDistribution = "Slider11EvDistribution";
        internal const string SliderRoadIncAllocDK2 = "Slider13RoadIncAllocDK2";
        internal const string SliderRoadIncAllocDK6 = "Slider14RoadIncAllocDK6";

        /// <summary>
        /// Upper bounds read by GetHWParameterLimits in AddSliders. GenerateInclinationsToolTip
        /// multiplies them with the slider value to show degrees.
        /// </summary>
        private double _roadIncAllocDK2HwMax;
        private double _roadIncAllocDK6HwMax;

        #endregion

        #region Profiles
        /// <summary>
        /// Controls for the profile browser: the current directory label, the editable file and
        /// rename labels, and the four selections that ProcessItemSelection handles.
        /// </summary>
        internal const string LabelProfilesDirectory = "Label14ProfilesDirectory";
        internal const string LabelProfilesFile = "Label15ProfilesFile";
        internal const string LabelProfilesDirectoryRename = "Label16ProfilesDirectoryRename";
        internal const string SelectionProfilesDirectory = "Selection4ProfilesDirectory";
        internal const string SelectionProfilesFile = "Selection5ProfilesFile";
        internal const string SelectionProfilesRecent = "Selection6ProfilesRecent";
        internal const string SelectionProfilesCommands = "Selection7ProfilesCommands";

        #endregion

        #endregion

        /// <summary>
        /// Parses the selected text as a Commands member. Text that fails to parse returns false,
        /// so EvaluateUserAction undoes the change and reports an error. Enum.TryParse also accepts
        /// numeric text such as "0", which maps to the member with that value. Commands that can
        /// change which profile files exist or are open refresh the recent list on success.
        /// NewFolder, UpDirectory and GotoDirectory only move or change directories, so they skip
        /// that refresh.
        /// </summary>
        private bool ProcessCommandSelection(string itemSelected)
        {
            if (!Enum.TryParse(itemSelected, out Commands command)) return false;

            var publish = false;
            switch (command)
            {
                case Commands.NewProfile:
                    publish = _profiles.Create();
                    if (publish) ProfilesRefreshRecent();
                    break;
                case Commands.Open:
                    publish = _profiles.Open();
                    if (publish) ProfilesRefreshRecent();
                    break;
                case Commands.OpenRecent:
                    publish = _profiles.OpenRecent();
                    if (publish) ProfilesRefreshRecent();
                    break;
                case Commands.SaveAs:
                    publish = _profiles.SaveAs();
                    if (publish) ProfilesRefreshRecent();
                    break;
                case Commands.NewFolder:
                    publish = _profiles.CreateNewDirectory();
                    break;
                case Commands.Delete:
                    publish = _profiles.Delete();
                    if (publish) ProfilesRefreshRecent();
                    break;
                case Commands.Rename:
                    publish = _profiles.Rename();
                    if (publish) ProfilesRefreshRecent();
                    break;
                case Commands.UpDirectory:
                    publish = _profiles.UpDirectory();
                    break;
                case Commands.GotoDirectory:
                    publish = _profiles.GotoDirectory();
                    break;
            }

            // The directory and file views are synced only on success, so a failed command leaves
            // the browser controls as they were.
            if (publish) ProfilesSync();
            return publish;
        }

        /// <summary>
        /// Copies the profiles manager view into the browser controls. Each list is loaded before
        /// its selection is set, so the selected value is written after its items.
        /// </summary>
        private void ProfilesSync()
        {
            Controls[LabelProfilesDirectory].Text = _profiles.CurrentDirectoryPath;

            // Strips the extension from the new file name, for example "Rally.sqlite3" gives a
            // period index of 5 and "Rally". No period (-1) or a leading period (0) leaves the
            // label empty.
            var period = _profiles.NewFile.LastIndexOf('.');
            var fileName = string.Empty;
            if (period > 0) fileName = _profiles.NewFile.Substring(0, period);
            Controls[LabelProfilesFile].Text = fileName;

            ((ControlSelection)Controls[SelectionProfilesDirectory]).AddItems(_profiles.Directories);
            ((ControlSelection)Controls[SelectionProfilesFile]).AddItems(_profiles.Files);

            ((ControlSelection)Controls[SelectionProfilesDirectory]).ItemSelected = _profiles.SelectedDirectory;
            ((ControlSelection)Controls[SelectionProfilesFile]).ItemSelected = _profiles.SelectedFile;
        }

        /// <summary>
        /// Reloads the recent selection from RecentNames. ProcessCommandSelection calls it after
        /// successful commands that affect files.
        /// </summary>
        private void ProfilesRefreshRecent()
        {
            ((ControlSelection)Controls[SelectionProfilesRecent]).AddItems(_profiles.RecentNames);
        }

        /// <summary>
        /// Update motion platform based on profile loaded. This is fired when new profile is open/created or
        /// recent profile is opened.
        /// </summary>
        private void OnProfileLoaded()
        {
            // Runs through every parameter that has a slider type. Controls that are not numerical
            // go to UpdateNonNumerical. Hidden numericals are skipped, so after a flight game
            // hides the pitch and roll sliders a profile load leaves those controls and their
            // Settings values unchanged. Nothing is published here; the action that caused the
            // load publishes later.
            foreach (var converter in _profilesParameters.ConverterSliderType)
            {
                var value = _profiles.Parameters[converter.Key];
                var key = _profilesParameters.ConverterControls[converter.Key];
                if (!(Controls[key] is ControlNumerical))
                {
                    UpdateNonNumerical(key, value);
                    continue;
                }

                var control = (ControlNumerical)Controls[key];
                // Hidden numericals are not updated, either on screen or in Settings.
                if (!control.IsVisible) continue;

                control.Value = value;
                // converter.Value is the SliderType that Settings uses to route the value to the
                // right setting.
                BranelorInstance.Settings.UpdateSlider(converter.Value, value);
            }
        }

        /// <summary>
        /// Maps a profile value onto a control that is not numerical. Only the gas pitch toggle is
        /// handled: exactly 1 turns it on and any other value turns it off. Other keys are ignored.
        /// </summary>
        private void UpdateNonNumerical(string controlKey, double value)
        {
            switch (controlKey)
            {
                case ToggleGasPitch:
                    ((ControlToggle)Controls[ToggleGasPitch]).IsOn = value == 1;
                    BranelorInstance.Settings.UpdateSlider(SliderType.GasPitchEnabled, value);
                    break;
            }
        }

        /// <summary>
        /// Pairs each Games key with the title shown in the game selection. Every reverse lookup
        /// (GetGameKey, ProcessGameSelection, OnGameDetected) compares titles as exact strings, and
        /// the same titles are passed to the profiles manager. A renamed title therefore changes
        /// which profile and selection item match.
        /// </summary>
        private readonly Dictionary<Games, string> _gameDictionary = new Dictionary<Games, string>
        {
            {Games.AC, "Assetto Corsa" },
            {Games.ACC, "Assetto Corsa Competizione"},
            {Games.AMS2, "Automobilista 2"},
            {Games.ATS, "American Truck Simulator"},
            {Games.BeamNG, "BeamNG.drive"},
            {Games.DCS, "DCS"},
            {Games.DR2, "DiRT Rally 2.0"},
            {Games.WRC, "EA SPORTS™ WRC"},
            {Games.ETS, "Euro Truck Simulator 2"},
            {Games.F1_2021, "F1 2021"},
            {Games.F1_22, "F1 22"},
            {Games.F1_23, "F1 23"},
            {Games.FH4, "Forza Horizon 4"},
            {Games.FH5, "Forza Horizon 5"},
            {Games.FM8, "Forza Motorsport"},
            {Games.iRacing, "iRacing.com Simulator"},
            {Games.KartKraft, "KartKraft"},
            {Games.MSFS, "Microsoft Flight Simulator"},
            {Games.PCars2, "Project CARS 2"},
            {Games.PCars3, "Project CARS 3"},
            {Games.R3E, "RaceRoom Racing Experience" },
            {Games.RF2, "rFactor 2"},
            {Games.WRCG, "WRC Generations" },
            {Games.XPlane, "X-Plane 11"}
        };

        #region Constructors

        /// <summary>
        /// Both constructors subscribe ProfileLoaded and build the parameter map. Controls,
        /// Contents and the automation helper do not exist until Initialize runs.
        /// </summary>
        public SimpleUI() : base("SimpleUI")
        {
            _profiles = new ProfilesManager();
            _profiles.ProfileLoaded += OnProfileLoaded;
            _profilesParameters = new ProfileParameters();
        }

        /// <summary>
        /// Lets a subclass pass its own view model name to the base class. Otherwise it is the same
        /// as the default constructor.
        /// </summary>
        public SimpleUI(string name) : base(name)
        {
            _profiles = new ProfilesManager();
            _profiles.ProfileLoaded += OnProfileLoaded;
            _profilesParameters = new ProfileParameters();
        }

        #endregion

        /// <summary>
        /// The order here matters. The hardware id and profiles manager must be ready before
        /// CreateControls, which reads them. Contents must exist before EvaluateState, which
        /// indexes it. The events come last.
        /// </summary>
        public override List<ViewBasic> Initialize()
        {
            // Initialize control that require a connection to the controller.
            _automation = new Automation
            {
                PowerOffTimeMin = BranelorInstance.Settings.AutoPowerOffTimeMin
            };
            // These two handlers receive the automation countdown ticks for alarm or firmware
            // recovery and for auto power off.
            _automation.AlarmErrorReset += OnAlarmErrorReset;
            _automation.PowerOff += OnPowerOff;
            // Read before CreateControls because UpdateControlsBasedOnHwId, called from there,
            // switches on this value.
            _hardwareId =
                BranelorInstance.MotionParameters.GetParameterString("ActuatorsHardwareId", AccessLevel.EndUser);

            // Isolate the list of names from the dictionary.
            var gameNames = _gameDictionary.Values.ToList();

            // Started before CreateControls because AddControlsForProfiles reads the directory
            // path, directories, files and recent names, and CreateControls ends with
            // LoadParameters.
            _profiles.Start(gameNames, _profilesParameters.GenerateDefaultParameters(), true);

            // Create the controls when the SimpleUIInterface initializes; define the controls that will be visible to customers.
            CreateControls();
            // Must come before EvaluateState: every Goto helper and the log text index Contents by
            // state name.
            InitializeContents();

            // The first evaluation passes publish false, so nothing is published from inside
            // Initialize.
            SystemState = BranelorInstance.State;
            EvaluateState(BranelorInstance.State, false);

            // Called after the first evaluation, the same base method that EvaluateUserAction uses
            // to drop control changes it rejects.
            UndoControlsChanged();

            // Allocated before the readback and detection paths can run. EvaluateState only uses
            // the label string, not this list.
            _alarmLocations = new List<string>();

            _alarmProcessed = false;

            // The prefix is assigned here, after the first EvaluateState. Later UpdateSwVersion
            // calls combine it with the hardware info.
            _labelSwVersion = $"Software: {SwVersion}";
            _gameDetected = Games.None;

            // Subscribed last, so a first-data or game-detected event cannot arrive before the
            // controls, the contents and the state exist. Detection reports again on every tick.
            _profiles.GameDetected += OnGameDetected;
            BranelorInstance.MotionSignalFirstData += OnMotionSignalFirstData;

            // This must be last
            return base.Initialize();
        }

        /// <summary>
        /// Handles the first motion data after the flag was armed. In Off with auto power enabled
        /// it requests TurningOn and logs that. In Off or On it clears IsMotionSignalFirstData, so
        /// only CheckMotionSignalFirstData can arm it again. In any other state the flag stays set.
        /// </summary>
        private void OnMotionSignalFirstData()
        {
            if (SystemState == SystemStates.Off)
            {
                if (BranelorInstance.Settings.IsAutoPower)
                {
                    BranelorInstance.State = SystemStates.TurningOn;

                    // Only the log write is locked. The state checks above and the publish below
                    // run outside ControlsLocker.
                    lock (ControlsLocker)
                    {
                        Controls[LabelVisualLog].Text = "Auto power on activated.";
                    }

                    PublishControlsChanged();
                }

                // Cleared in Off even when auto power is disabled, so telemetry that starts while
                // auto power is off does not keep the flag set.
                BranelorInstance.IsMotionSignalFirstData = false;
            }
            else if (SystemState == SystemStates.On)
            {
                BranelorInstance.IsMotionSignalFirstData = false;
            }
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, not at a known time. It
        /// removes this object's handlers from the automation, BranelorInstance and profiles
        /// manager events.
        /// </summary>
        ~SimpleUI()
        {
            _automation.AlarmErrorReset -= OnAlarmErrorReset;
            BranelorInstance.MotionSignalFirstData -= OnMotionSignalFirstData;
            _profiles.ProfileLoaded -= OnProfileLoaded;
            _profiles.GameDetected -= OnGameDetected;
        }

        #region Automation

        /// <summary>
        /// Called on each tick of the alarm or firmware recovery countdown. If the system is in
        /// neither recovery state, the timer is cancelled. Otherwise the main button shows the
        /// countdown, and when the event reports ready the state is pushed on. Branch selection
        /// uses e.State, the state carried by the event, not SystemState.
        /// </summary>
        private void OnAlarmErrorReset(object sender, AutomationEventArgs e)
        {
            if (SystemState != SystemStates.AlarmLanded && SystemState != SystemStates.FirmwareUpdateError)
            {
                _automation.CancelReset();
                return;
            }

            lock (ControlsLocker)
            {
                switch (e.State)
                {
                    case SystemStates.AlarmLanded:
                        {
                            // For example, 7 seconds remaining gives "Reset (7 s)".
                            // e.State.ToString() is both the content key and the name of one of
                            // the Definitions constants.
                            var buttonMain = $"Reset ({e.TimeRemainingSeconds} s)";

                            GotoButtonState(buttonMain, e.State.ToString());

                            if (e.IsReady)
                            {
                                // Alarm recovery goes through TurningOff. Firmware recovery below
                                // goes through Rebooting, the same transitions ProcessButtonClick
                                // makes for a manual click.
                                BranelorInstance.State = SystemStates.TurningOff;

                                Controls[LabelVisualLog].Text = "Auto alarm recovery activated.";
                            }

                            break;
                        }
                    case SystemStates.FirmwareUpdateError:
                        {
                            var buttonMain = $"Retry ({e.TimeRemainingSeconds} s)";

                            GotoButtonState(buttonMain, e.State.ToString());

                            if (e.IsReady)
                            {
                                BranelorInstance.State = SystemStates.Rebooting;

                                Controls[LabelVisualLog].Text = "Attempting to update the firmware again.";
                            }

                            break;
                        }
                }

                // Published while the lock is held, so the countdown text and the state change
                // reach the UI together.
                PublishControlsChanged();
            }
        }

        /// <summary>
        /// Called on each auto power off countdown tick. Outside On, or with auto power off
        /// disabled, the timer is cancelled. A cancelled countdown restores the disabled "Power
        /// Off" button. A running one shows the remaining time, and GotoButtonState re-enables the
        /// button for as long as it counts. When the event reports ready, the state becomes
        /// TurningOff.
        /// </summary>
        private void OnPowerOff(object sender, AutomationEventArgs e)
        {
            if (SystemState != SystemStates.On || !BranelorInstance.Settings.IsAutoPowerOff)
            {
                _automation.CancelPowerOff();
                return;
            }

            lock (ControlsLocker)
            {
                if (e.Cancel)
                {
                    const string buttonMain = "Power Off";
                    // GotoButtonState always enables the button, so the two lines that follow must
                    // run after it to leave it disabled with its tooltip.
                    GotoButtonState(buttonMain, SystemState.ToString());
                    Controls[ButtonMain].IsEnabled = false;
                    Controls[ButtonMain].ToolTip = GetMainButtonToolTipWhenDisabled();
                }
                else
                {
                    // TimeRemaining is inserted with its own string form. Its format comes from
                    // AutomationEventArgs, not from this class.
                    var buttonMain = "Power Off (" + e.TimeRemaining + ")";
                    GotoButtonState(buttonMain, SystemStates.On.ToString());
                }

                if (e.IsReady)
                {
                    BranelorInstance.State = SystemStates.TurningOff;

                    Controls[LabelVisualLog].Text = "Auto power off activated.";
                }

                PublishControlsChanged();
            }
        }

        #endregion

        /// <summary>
        /// This view model opens no modal messages. A response is logged as an error and still
        /// reported as handled by returning true.
        /// </summary>
        protected override bool OnModalMessageResponse(ModalMessageResponse response, string title)
        {
            BranelorLog.Log.Error($"No modal message response expected, response: {response}, title: {title}");
            return true;
        }

        /// <summary>
        /// The provided parameter state is the current state rather than the latest state.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="publish"></param>
        protected override void EvaluateState(SystemStates state, bool publish)
        {
            // The red flag starts off on every call, and only the alarm and fault cases turn it
            // on. The first switch lays out the main area for the state. States it does not list
            // leave that area as it was.
            const bool redFlag = false;
            var controlRedFlag = (ControlToggle)Controls[ToggleRedFlag];
            controlRedFlag.IsOn = redFlag;

            switch (state)
            {
                #region Off
                // Disconnected shows the waiting ring and disables the Ev sliders. Post
                // configuration and dimensions are locked later by SystemOnControlStates.
                case SystemStates.Disconnected:
                    GotoWaiting(Disconnected);
                    EvControls(false);
                    break;
                // Off is the only state that unlocks the post configuration and both dimensions
                // together. The second switch skips SystemOnControlStates for Off, so they stay
                // unlocked.
                case SystemStates.Off:
                    GotoButtonState("Power On", state.ToString());
                    SystemOffControlStates();
                    EvControls(true);
                    break;
                // TurningOn leaves the Ev sliders as they were. The second switch locks the post
                // configuration and dimensions.
                case SystemStates.TurningOn:
                    GotoWaiting(TurningOn);

                    break;

                #endregion

                #region On

                // With auto power off enabled, the main button is disabled here. OnPowerOff
                // re-enables it while a countdown runs and disables it again when the countdown is
                // cancelled.
                case SystemStates.On:
                    GotoButtonState("Power Off", state.ToString());

                    if (BranelorInstance.Settings.IsAutoPowerOff)
                    {
                        Controls[ButtonMain].IsEnabled = false;
                        Controls[ButtonMain].ToolTip = GetMainButtonToolTipWhenDisabled();
                    }

                    EvControls(true);
                    break;

                // Clearing the axis label here means the next alarm starts with an empty label
                // until ProcessReadbacks fills it again.
                case SystemStates.TurningOff:
                    GotoWaiting(TurningOff);
                    _alarmLocationsLabel = string.Empty;

                    break;
                #endregion

                #region Alarm

                // Alarm shows a message without a button. GotoMessageState shows the axis list as
                // secondary text once readbacks have filled it.
                case SystemStates.Alarm:
                    controlRedFlag.IsOn = true;

                    GotoMessageState(state.ToString());

                    break;
                case SystemStates.AlarmLanded:
                    controlRedFlag.IsOn = true;

                    GotoButtonState("Reset", state.ToString());

                    break;
                // EmbedFault unlocks only the post configuration, and the second switch skips
                // SystemOnControlStates for it. The dimension numericals keep whatever enabled
                // state they already had.
                case SystemStates.EmbedFault:
                    controlRedFlag.IsOn = true;

                    GotoButtonState("Reset", state.ToString());

                    SystemAlarmControlStates();
                    break;

                #endregion

                #region Controller Faults

                case SystemStates.ControllerFault:
                    controlRedFlag.IsOn = true;

                    GotoMessageState(state.ToString());

                    EvControls(false);
                    break;
                case SystemStates.FirmwareUpdateError:
                    controlRedFlag.IsOn = true;

                    GotoButtonState("Retry", state.ToString());

                    EvControls(false);
                    break;

                #endregion

                #region Activity

                // Both activity states show a message without a button and disable the Ev sliders.
                case SystemStates.FirmwareUpdating:
                case SystemStates.Rebooting:

                    GotoMessageState(state.ToString());

                    EvControls(false);
                    break;

                    #endregion
            }

            // Every evaluated state is passed to the automation helper, which drives the
            // countdowns that OnAlarmErrorReset and OnPowerOff receive.
            _automation.EvaluateState(state);

            UpdateSwVersion();

            // Every state except Off and EmbedFault locks the post configuration and the dimension
            // numericals, using the locked tooltip text.
            switch (state)
            {
                case SystemStates.Off:
                    break;
                case SystemStates.EmbedFault:
                    break;
                default:
                    SystemOnControlStates();
                    break;
            }

            // Re-arms first-data detection when the system is not On, so telemetry can trigger
            // auto power again.
            CheckMotionSignalFirstData(state);

            // The enum member is cast to int and written as decimal text. The label carries the
            // number, not the name.
            Controls[BranelorState].Text = ((int)state).ToString();

            // Contents is a Dictionary, so a state without a same-named entry makes this indexer
            // throw KeyNotFoundException. Every state that reaches EvaluateState needs an entry.
            var controlMessage = Contents[state.ToString()].Item1;
            // For AlarmLanded with label " (Axis2)", the first line becomes "Alarm Recovery
            // (Axis2)". The extra space comes from this line plus the space the label already
            // starts with.
            if (state == SystemStates.AlarmLanded) controlMessage += " " + _alarmLocationsLabel;
            controlMessage += "\n" + Contents[state.ToString()].Item2;

            var visualLog = GetLogUdpStatus();

            var gameSelection = (ControlSelection)Controls[SelectionGame];
            // Each non-empty part is joined with a newline: state title and message, then the UDP
            // status, then the game reminder. Empty parts add no blank line.
            var log = visualLog == string.Empty ? controlMessage : controlMessage + "\n" + visualLog;

            var reminderLog = GetReminderGameSettings(gameSelection.ItemSelected);
            log = reminderLog == string.Empty ? log : log + "\n" + reminderLog;

            Controls[LabelVisualLog].Text = log;

            // Callers inside the class pass true; Initialize passes false.
            if (publish) PublishControlsChanged();
        }

        /// <summary>
        /// Arms IsMotionSignalFirstData when the system is not On, auto power is enabled and no
        /// firmware update has started. Both EvaluateState and the auto power toggle call it.
        /// </summary>
        private void CheckMotionSignalFirstData(SystemStates state)
        {
            if (state != SystemStates.On && BranelorInstance.Settings.IsAutoPower && !BranelorInstance.FwUpdateStarted)
            {
                BranelorInstance.IsMotionSignalFirstData = true;
            }
        }

        /// <summary>
        /// A readback batch is treated as one kind, chosen by the first key found: motion FPS, then
        /// plug-in status, then hardware id. The alarm location check runs separately for every
        /// batch, and every batch ends with a publish.
        /// </summary>
        protected override void ProcessReadbacks(Dictionary<string, string> readbacks)
        {
            if(readbacks.TryGetValue("MotionFPS", out var motionFps))
            {
                var systemState = SystemState;

                Controls[LabelFps].Text = motionFps;
                // A batch that carries MotionFPS must also carry MotionProcessingTime. The
                // Dictionary indexer throws KeyNotFoundException if it does not.
                Controls[LabelSwConvert].Text = $"{readbacks["MotionProcessingTime"]} ms";

                // The state is read once above, so the automation helper and the label update see
                // the same snapshot.
                _automation.MotionFpsUpdate(motionFps, systemState);

                // Game detection resumes when the FPS text is exactly "0" and pauses otherwise.
                GameDetectFpsUpdate(motionFps);
            }
            else if (readbacks.TryGetValue("PluginInstalled", out var isInstalled))
            {
                // All four plug-in keys must be present. If any is missing, the plug-in block
                // changes nothing.
                if (readbacks.TryGetValue("PluginWaitForGame", out var waitForGame) &&
                    readbacks.TryGetValue("PluginGameClosed", out var isGameClosed) &&
                    readbacks.TryGetValue("PluginGame", out var game) &&
                    readbacks.TryGetValue("PluginVersion", out var version))
                {
                    // bool.Parse accepts only "True" or "False", ignoring case, and throws
                    // FormatException on any other text.
                    bool waiting = bool.Parse(waitForGame);
                    bool closed = bool.Parse(isGameClosed);
                    bool.Parse(isInstalled);

                    // With game "X" closed, no version and waiting, the log reads "X application
                    // was closed. Launch X to facilitate automatic plug-in installation."
                    string prepend = closed ? game + " application was closed. " : string.Empty;
                    string controlLog;

                    // An empty version means no plug-in version was reported. The waiting flag
                    // then chooses between asking for a launch and reporting the application as
                    // missing.
                    if (version == string.Empty)
                    {
                        if (waiting)
                        {
                            controlLog = "Launch " + game + " to facilitate automatic plug-in installation.";
                        }
                        else
                        {
                            controlLog = game + " application is missing so the plug-in cannot be installed.";
                        }
                    }
                    else
                    {
                        controlLog = version;
                    }

                    Controls[LabelVisualLog].Text = prepend + controlLog;
                    Controls[LabelVisualLog].ToolTip = " ";
                }
            }
            else if (readbacks.TryGetValue("HardwareId", out _hardwareId ))
            {
                // A new hardware id refreshes the version label and switches the inclination
                // slider visibility and the dimension maxima.
                UpdateSwVersion();
                UpdateControlsBasedOnHwId();
            }

            // Runs only while the state is Alarm and before a location has been latched. A batch
            // in TurningOff resets the latch; batches in other states leave it alone.
            if (SystemState == SystemStates.Alarm && !_alarmProcessed)
            {
                _alarmLocations.Clear();

                // Each of the four HLFB readbacks is checked on its own, so several axes can be
                // reported. For example, HLFB1 and HLFB3 equal to AlarmCode give Axis1 and Axis3.
                if (readbacks.TryGetValue("HLFB1", out string hlfb) && hlfb == AlarmCode)
                {
                    _alarmLocations.Add("Axis1");
                }

                if (readbacks.TryGetValue("HLFB2", out hlfb) && hlfb == AlarmCode)
                {
                    _alarmLocations.Add("Axis2");
                }

                if (readbacks.TryGetValue("HLFB3", out hlfb) && hlfb == AlarmCode)
                {
                    _alarmLocations.Add("Axis3");
                }

                if (readbacks.TryGetValue("HLFB4", out hlfb) && hlfb == AlarmCode)
                {
                    _alarmLocations.Add("Axis4");
                }

                // If no axis matches, nothing is latched and the next batch in Alarm tries again.
                if (_alarmLocations.Count > 0)
                {
                    _alarmProcessed = true;

                    ((ControlSelection)Controls[SelectionAlarms]).AddItems(_alarmLocations);

                    // Builds " (" + names joined by commas + ")". Two names give " (Axis1,Axis3)";
                    // one gives " (Axis2)".
                    _alarmLocationsLabel = " (";
                    for (var i = 0; i < _alarmLocations.Count; i++)
                    {
                        _alarmLocationsLabel += _alarmLocations[i];
                        if (i < _alarmLocations.Count - 1) _alarmLocationsLabel += ",";
                    }

                    _alarmLocationsLabel += ")";

                    Controls[LabelMain].SecondaryText = _alarmLocationsLabel;
                }
            }
            else if (SystemState == SystemStates.TurningOff) _alarmProcessed = false;

            // Publishes for every batch, including ones whose keys matched none of the branches
            // above.
            PublishControlsChanged();
        }

        /// <summary>
        /// Shows the main button enabled and without a tooltip, then sets the title, secondary text
        /// and message from Contents. The ring is hidden. contentKey must be a Contents key.
        /// </summary>
        private void GotoButtonState(string buttonText, string contentKey)
        {
            Controls[ButtonMain].IsVisible = true;
            Controls[ButtonMain].IsEnabled = true;
            Controls[ButtonMain].ToolTip = string.Empty;

            // In Off, the power-on button stays disabled while the PlatformDimensions parameter is
            // false. CheckMainButton calls this method again after each dimension edit so that
            // rule is checked again.
            if (contentKey == SystemStates.Off.ToString() && 
                       !BranelorInstance.MotionParameters.GetParameterBoolean("PlatformDimensions", AccessLevel.EndUser))
            {
                Controls[ButtonMain].IsEnabled = false;
                Controls[ButtonMain].ToolTip = GetMainButtonToolTipDisabledRigDimensions();
            }

            Controls[ButtonMain].Text = buttonText;
            Controls[LabelMain].Text = Contents[contentKey].Item1;

            // Only AlarmLanded shows the axis list in the button layout. Other keys clear any
            // secondary text left by an earlier state.
            if (contentKey == AlarmLanded)
            {
                Controls[LabelMain].SecondaryText = _alarmLocationsLabel;
            }
            else
            {
                Controls[LabelMain].SecondaryText = string.Empty;
            }

            Controls[LabelMessage].Text = Contents[contentKey].Item2;
            Controls[ProgressRing].IsVisible = false;
        }

        /// <summary>
        /// Layout for the transition states: the button is hidden, the ring is shown and the
        /// secondary text is cleared.
        /// </summary>
        private void GotoWaiting(string contentKey)
        {
            Controls[ButtonMain].IsVisible = false;
            Controls[LabelMain].Text = Contents[contentKey].Item1;
            Controls[LabelMain].SecondaryText = string.Empty;
            Controls[LabelMessage].Text = Contents[contentKey].Item2;
            Controls[ProgressRing].IsVisible = true;
        }

        /// <summary>
        /// Layout for states that need no button. Only the Alarm key shows the axis list, and the
        /// message tooltip is cleared.
        /// </summary>
        private void GotoMessageState(string contentKey)
        {
            Controls[ButtonMain].IsVisible = false;
            Controls[LabelMain].Text = Contents[contentKey].Item1;

            if (contentKey == Alarm)
            {
                Controls[LabelMain].SecondaryText = _alarmLocationsLabel;
            }
            else
            {
                Controls[LabelMain].SecondaryText = string.Empty;
            }

            Controls[LabelMessage].Text = Contents[contentKey].Item2;
            Controls[LabelMessage].ToolTip = string.Empty;
            Controls[ProgressRing].IsVisible = false;
        }

        /// <summary>
        /// Unlocks the post configuration selection, with Item1 of the PostConfiguration entry as
        /// its tooltip, and both dimension numericals.
        /// </summary>
        private void SystemOffControlStates()
        {
            Controls[SelectionPostConfiguration].IsEnabled = true;
            Controls[SelectionPostConfiguration].ToolTip = Contents[PostConfiguration].Item1;
            Controls[NumericalWheelbase].IsEnabled = true;
            Controls[NumericalTrackWidth].IsEnabled = true;
        }

        /// <summary>
        /// Unlocks only the post configuration. The dimension numericals are left as they are.
        /// </summary>
        private void SystemAlarmControlStates()
        {
            Controls[SelectionPostConfiguration].IsEnabled = true;
            Controls[SelectionPostConfiguration].ToolTip = Contents[PostConfiguration].Item1;
        }

        /// <summary>
        /// Locks the post configuration, with Item2 of the PostConfiguration entry as its tooltip,
        /// and both dimension numericals.
        /// </summary>
        private void SystemOnControlStates()
        {
            Controls[SelectionPostConfiguration].IsEnabled = false;
            Controls[SelectionPostConfiguration].ToolTip = Contents[PostConfiguration].Item2;
            Controls[NumericalWheelbase].IsEnabled = false;
            Controls[NumericalTrackWidth].IsEnabled = false;
        }

        /// <summary>
        /// Intensity follows isEnabled. Distribution is always disabled for the three-post item and
        /// follows isEnabled for the four-post item. Any other selected value leaves distribution
        /// unchanged.
        /// </summary>
        private void EvControls(bool isEnabled)
        {
            Controls[SliderEvIntensity].IsEnabled = isEnabled;
            var distributionState = ((ControlSelection)Controls[SelectionPostConfiguration]).ItemSelected;
            switch (distributionState)
            {
                case ThreePostConfiguration:
                    Controls[SliderEvDistribution].IsEnabled = false;
                    break;
                case FourPostConfiguration:
                    Controls[SliderEvDistribution].IsEnabled = isEnabled;
                    break;
            }

        }

        /// <summary>
        /// Finds the key for the title and returns true for the three flight keys. An unknown title
        /// maps to None and counts as not flight.
        /// </summary>
        private bool IsFlight(string gameSelected)
        {
            var isFlight = false;
            var gameKey = GetGameKey(gameSelected);
            switch(gameKey)
            {
                case Games.DCS:
                case Games.MSFS:
                case Games.XPlane:
                    isFlight = true;
                    break;
            }

            return isFlight;
        }

        /// <summary>
        /// For flight titles, hides the gas pitch toggle and the acceleration, deceleration, shift
        /// and roll sliders with their smoothing. Environment, heave and vibration sliders stay
        /// visible. OnProfileLoaded skips hidden numericals.
        /// </summary>
        private void UpdateSliders(string gameSelected)
        {
            var isRoadVehicle = !IsFlight(gameSelected);
            Controls[ToggleGasPitch].IsVisible = isRoadVehicle;
            Controls[SliderGasPitch].IsVisible = isRoadVehicle;
            Controls[SliderPitch].IsVisible = isRoadVehicle;
            Controls[SliderSmoothingPitch].IsVisible = isRoadVehicle;
            Controls[SliderShift].IsVisible = isRoadVehicle;
            Controls[SliderSmoothingShift].IsVisible = isRoadVehicle;
            Controls[SliderRoll].IsVisible = isRoadVehicle;
            Controls[SliderSmoothingRoll].IsVisible = isRoadVehicle;
        }

        /// <summary>
        /// Called from EvaluateState, from hardware id readbacks and from LoadComplete, so the
        /// label follows changes to FwHwInfo.
        /// </summary>
        private void UpdateSwVersion()
        {
            Controls[LabelSwVersion].Text = _labelSwVersion + " " + BranelorInstance.FwHwInfo;
        }

        /// <summary>
        /// Linear search over the dictionary. It returns the key of the first entry whose title
        /// equals gameSelected exactly, or None.
        /// </summary>
        private Games GetGameKey(string gameSelected)
        {
            // If the game is not found, OnUserAction ignores the request.
            var gameKey = Games.None;
            foreach (var index in _gameDictionary)
            {
                if (index.Value != gameSelected) continue;

                gameKey = index.Key;
                break;
            }

            return gameKey;
        }

        /// <summary>
        /// Returns an empty string when the port is valid. Otherwise it returns one sentence naming
        /// the game and port with a link to the game settings page. For example, port 5000 gives
        /// "For X, the UDP port 5000 is not valid. ..."
        /// </summary>
        private string CheckUdpPort(string gameSelected, string parameterKey)
        {
            if (BranelorInstance.Settings.GetUdpPortStatus(parameterKey)) return string.Empty;

            return $"For {gameSelected}, the UDP port {BranelorInstance.Settings.GetUdpPort(parameterKey)} is not valid." +
                   " Please update in <a href=\"/Game\" Style=\"color:white; text-decoration:underline\">Game Settings</a>.";
        }

        /// <summary>
        /// Chooses the port parameter or parameters for the game. A message about an invalid port
        /// takes precedence over the general reminder, and games without a UDP port return an empty
        /// string. Games that share a parameter, such as the two titles routed to
        /// MotionSignalF12021UdpPort, get the same check.
        /// </summary>
        private string GetReminderGameSettings(string gameSelected)
        {
            var gameKey = GetGameKey(gameSelected);
            string message;
            var extraSettings = "For " + gameSelected +
                    ", reminder to follow the instructions in <a href =\"/Game\" Style=\"color:white; text-decoration:underline\">Game Settings</a>.";
            var extraSettingsForLog = string.Empty;
            switch (gameKey)
            {
                case Games.BeamNG:
                    message = CheckUdpPort(gameSelected, "MotionSignalBeamNgUdpPort1");
                    var gauges = CheckUdpPort(gameSelected, "MotionSignalBeamNgUdpPort2");
                    // If both ports are invalid, the two messages are joined by a newline. If only
                    // the second is invalid, its message stands alone. If both are valid, the
                    // result is empty and the reminder is used.
                    message = (message == string.Empty) ? gauges : message + "\n" + gauges;
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.DR2:
                    message = CheckUdpPort(gameSelected, "MotionSignalDr2UdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.F1_2021:
                case Games.F1_22:
                    message = CheckUdpPort(gameSelected, "MotionSignalF12021UdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.F1_23:
                    message = CheckUdpPort(gameSelected, "MotionSignalF123UdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.FH4:
                case Games.FH5:
                    message = CheckUdpPort(gameSelected, "MotionSignalFH5UdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.FM8:
                    message = CheckUdpPort(gameSelected, "MotionSignalFM8UdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.KartKraft:
                    message = CheckUdpPort(gameSelected, "MotionSignalKkUdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.WRC:
                    message = CheckUdpPort(gameSelected, "MotionSignalWrcUdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                case Games.WRCG:
                    message = CheckUdpPort(gameSelected, "MotionSignalWrcgUdpPort");
                    extraSettingsForLog = extraSettings;
                    break;
                default:
                    message = string.Empty;
                    break;
            }

            // Non-empty port messages are returned in place of the reminder, never together with
            // it.
            if (message != string.Empty)  return message;

            return extraSettingsForLog;
        }

        /// <summary>
        /// Replaces the whole visual log with the reminder, which can be empty.
        /// </summary>
        private void CheckReminderGameSettings(string gameSelected)
        {
            Controls[LabelVisualLog].Text = GetReminderGameSettings(gameSelected);
        }

        /// <summary>
        /// Maps a content key to a pair: Item1 is the title shown in LabelMain and Item2 is the
        /// text shown in LabelMessage. The PostConfiguration entry is an exception, with Item1 used
        /// as the unlocked tooltip and Item2 as the locked one.
        /// </summary>
        internal Dictionary<string, Tuple<string, string>> Contents { get; set; }

        /// <summary>
        /// Creates a new dictionary on every call. Dictionary.Add throws on a duplicate key, so
        /// each key may be added only once here.
        /// </summary>
        internal void InitializeContents()
        {
            Contents = new Dictionary<string, Tuple<string, string>>();

            const string title = "System Off";
            const string message = "Turn on to experience Motion Integrity™, the natural and analog feel of motion, powered by Velocity Trap™.";
            Contents.Add(Off, new Tuple<string, string>(title, message));

            // The title for Disconnected is the key text itself.
            var title1 = Disconnected;
            const string message1 = "1) Turn on or restart controller.\n2) Check controller power\n3) Check Ethernet cable connections\n4) Check IPv4 settings: IP 192.168.153.1 Subnet 255.255.255.0";
            Contents.Add(Disconnected, new Tuple<string, string>(title1, message1));

            const string title2 = "Turning On";
            const string message2 = "Preparing Velocity Trap™ algorithm which runs in the controller.";
            Contents.Add(TurningOn, new Tuple<string, string>(title2, message2));

            const string title3 = "System On - Motion Integrity™ Ready";
            const string message3 = "Velocity Trap™ ensures accurate control of position, velocity, acceleration and jerk.";
            Contents.Add(On, new Tuple<string, string>(title3, message3));

            const string title4 = "Turning Off";
            const string message4 = "";
            Contents.Add(TurningOff, new Tuple<string, string>(title4, message4));

            const string title5 = "Controller Fault";
            const string message5 = "Please reboot the controller.";
            Contents.Add(ControllerFault, new Tuple<string, string>(title5, message5));

            const string title6 = "Fault";
            const string message6 = "1) Check for unplugged cables in the controller and servos.\n2) Check configuration (3 Post or 4 Post).";
            Contents.Add(EmbedFault, new Tuple<string, string>(title6, message6));

            const string title7 = "Servo Alarm";
            const string message7 = "The system is lowering the platform.";
            Contents.Add(Alarm, new Tuple<string, string>(title7, message7));

            const string title8 = "Alarm Recovery";
            const string message8 = "Click to reset the alarm.";
            Contents.Add(AlarmLanded, new Tuple<string, string>(title8, message8));

            const string title9 = "Firmware Updating";
            const string message9 = "The firmware of the controller board is updating.";
            Contents.Add(FirmwareUpdating, new Tuple<string, string>(title9, message9));

            const string title10 = "Firmware Update Error";
            const string message10 = "The firmware update failed. Check Ethernet cable and click to retry.";
            Contents.Add(FirmwareUpdateError, new Tuple<string, string>(title10, message10));

            // As with Disconnected, the title is the key text.
            const string title11 = Rebooting;
            const string message11 = "The controller is rebooting.";
            Contents.Add(Rebooting, new Tuple<string, string>(title11, message11));

            const string title12 = "Motion Profile Error";
            const string message12 = "There was an error loading the motion profile.";
            Contents.Add(ErrorMotionProfile, new Tuple<string, string>(title12, message12));

            // This pair holds tooltip texts, not a title and message. See SystemOffControlStates
            // and SystemOnControlStates.
            const string title13 =
                "For three post, use axis 2 for the front motor. Axis 1 is not used in this configuration.";
            const string message13 = "To enable changes, the controller must be connected and the system must be in a power off state.";
            Contents.Add(PostConfiguration, new Tuple<string, string>(title13, message13));
        }

        /// <summary>
        /// Replaces any existing DynamicContent entry, because Dictionary.Add would throw if the
        /// key were still there.
        /// </summary>
        internal void AddDynamicContent(string title, string message)
        {
            if (Contents.ContainsKey(DynamicContent)) Contents.Remove(DynamicContent);
            Contents.Add(DynamicContent, new Tuple<string, string>(title, message));
        }

        /// <summary>
        /// Shown on the main button in On while auto power off is enabled, from EvaluateState,
        /// OnPowerOff and the auto power off toggle.
        /// </summary>
        internal string GetMainButtonToolTipWhenDisabled()
        {
            // This is the disabled button tooltip for power off.
            return $"To enable this button, either:\n" +
            "1) Disable auto power off in Settings, Automation.\n" +
            "2) Stop the game telemetry.";
        }

        internal string GetMainButtonToolTipDisabledRigDimensions()
        {
            // This is the disabled button tooltip for power on.
            return $"To enable this button, enter the rig dimensions.";
        }

        /// <summary>
        /// Controls are added before the helpers that index them. Slider visibility needs the game
        /// selection and the sliders, and UpdateControlsBasedOnHwId needs the sliders and dimension
        /// numericals. Subclasses that override this must keep every key that other methods index,
        /// or the lookups will fail.
        /// </summary>
        protected virtual void CreateControls()
        {
            AddButtons();
            AddLabels();
            AddNumericals();
            AddProgressRing();
            AddSelections();
            AddToggles();
            AddControlsForProfiles();

            AddSliders();
            UpdateSlidersBasedOnSelectedGame();
            UpdateControlsBasedOnHwId();

            // The profile is updated to match the ProfileParameters.
            var selectionGame = (ControlSelection)Controls[SelectionGame];
            // Loads the profile parameters for the title the selection starts with, which
            // AddSelections took from MotionSignalSource.
            _profiles.LoadParameters(selectionGame.ItemSelected);
        }

        /// <summary>
        /// The main button is added bare. EvaluateState sets its text, visibility and enabled
        /// state. The close button is ready at once.
        /// </summary>
        protected void AddButtons()
        {
            Controls.Add(new ControlBasic(ButtonMain));
            Controls.Add(new ControlBasic(ButtonClose)
            {
                IsEnabled = true,
                IsVisible = true,
                Text = "Close"
            });
        }

        /// <summary>
        /// Fixed texts and tooltips. LabelFps, LabelSwConvert and LabelVisualLog start with
        /// placeholders that readbacks and EvaluateState overwrite.
        /// </summary>
        private void AddLabels()
        {
            Controls.Add(new ControlBasic(LabelSwVersion)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = $"Version {SwVersion}"
            });

            Controls.Add(new ControlBasic(LabelMain)
            {
                IsVisible = true,
                IsEnabled = true
            });

            Controls.Add(new ControlBasic(LabelMessage)
            {
                IsVisible = true,
                IsEnabled = true
            });

            // Starts at "0" until the first MotionFPS readback.
            Controls.Add(new ControlBasic(LabelFps)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "0"
            });

            Controls.Add(new ControlBasic(LabelFpsToolTip)
            {
                IsVisible = true,
                IsEnabled = true,
                ToolTip = "The controller counts the number of motion frames per second (fps) sent from the PC. This shows" +
                          " the ability of the simulation software in the PC to convert the raw game telemetry to processed" +
                          " motion frames in a timely manner." +
                          "\n\n" +
                          "When the simulation software in the PC is running smoothly, the fps will equal the game's telemetry" +
                          " output rate."
            });


            Controls.Add(new ControlBasic(LabelSwConvert)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "0 ms"
            });

            Controls.Add(new ControlBasic(LabelSwConvertToolTip)
            {
                IsVisible = true,
                IsEnabled = true,
                ToolTip = "This is the conversion time from one frame of raw telemetry data to one processed motion frame." +

                "\n\n" +

                "The following occurs during the conversion:" +

                "\n" +
                "1) Apply smoothing to various raw telemetry data." +

                "\n" +
                "2) Send the smooth data or raw data to various motion layer algorithms." +

                "\n" +
                "3) Each motion layer applies scaling." +

                "\n" +
                "4) Apply various motion cueing algorithms (different layers require different algorithms). The goal of motion" +
                " cueing is to minimize saturation, which occurs when one or more layers have reached their maximum allocated" +
                " travel." +

                "\n" +
                "5) Analyze pitch, roll and heave data and convert to high frequency vibration data." +

                "\n" +
                "6) The outputs from all the above are packed into one motion frame and sent to the controller for processing." +

                "\n\n" +

                "The controller utilizes the Velocity Trap™ and True Haptics™ algorithms to achieve Motion Integrity™."
            });

            Controls.Add(new ControlBasic(LayerEnvironment)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Environment",
                ToolTip = "This layer is the true pitch and roll of the game vehicle or aircraft.\n" +
                          "For vehicles, this is an aggregate from:\n" +
                          "1) Changes in road inclinations i.e. driving through hills and banks\n" +
                          "2) Road surface suspension dynamics\n" +
                          "3) Acceleration, deceleration, gear shifts and turning"
            });

            Controls.Add(new ControlBasic(LayerPitch)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Pitch",
                ToolTip = "This layer generates responsive pitch during acceleration, deceleration and gear shifts. " +
                          "The pitch generated from this layer is added on top of the pitch generated from the Environment layer."
            });

            Controls.Add(new ControlBasic(LayerRoll)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Turning Roll",
                ToolTip = "This layer generates responsive roll during lateral acceleration, which occurs during turning and traction loss. " +
                          "The roll generated from this layer is added on top of the roll generated from the Environment layer."
            });

            Controls.Add(new ControlBasic(LayerHeave)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Heave",
                ToolTip = "This layer captures the low frequency up-and-down movement (up to 10 Hz) of the game vehicle or aircraft.\n" +
                          "i.e. After hitting a bump or falling into dips, the suspension unsettles and up-and-down movement occurs."
            });

            Controls.Add(new ControlBasic(LayerRoadVibrations)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Vibrations",
                ToolTip = "Powered by True Haptics™, these layers analyze game data for vibration waves" +
                          " and sends them to the controller for accurate real-time playback. As soon as" +
                          " half a wave is detected, it is sent immediately to the controller to minimize delay." +
                          " Each half-wave is produced by the game and accurately played by the controller. This" +
                          " authentic approach means there are no effects played." +

                          "\n\n" +

                          "The controller utilizes Texas Instruments' Real Time OS (RTOS) to simulate the" +
                          " vibrations accurately at 1000 Hz sampling rate."

            });

            Controls.Add(new ControlBasic(LayerEngineVibrations)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Engine Vibrations",
                ToolTip = "This layer captures the high frequency vibrations of the engine." +
                          " The simulation software sends the raw engine speed to the controller for" +
                          " processing. The controller generates two different high frequency vibrations," +
                          " which are multiples of the original engine speed." +
                          "\n\n" +
                          "The controller utilizes Texas Instruments' Real Time OS (RTOS) to simulate the" +
                          " vibrations accurately at 10,000 Hz sampling rate."

            });

            // The shared log line. EvaluateState, readbacks, automation handlers, game detection
            // and UDP checks each replace its whole text.
            Controls.Add(new ControlBasic(LabelVisualLog)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = string.Empty,
                ToolTip = string.Empty,
            });

            Controls.Add(new ControlBasic(LayerGlobal)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Global Intensity",
                ToolTip = "This setting allows fine tuning of the overall motion intensity. This global intensity" +
                    " is applied to the following layers:\n" +
                    "1) Pitch\n" +
                    "2) Turning Roll\n" +
                    "3) Heave\n" +
                    "4) Environment"
            });

            Controls.Add(new ControlBasic(LayerMediumVibrations)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Medium Vibrations",
                ToolTip = "This layer captures the medium frequency (6.67 to 10 Hz) vibrations from pitch, roll and heave." +
                          " This includes includes impacts from hitting bumps, falling into dips, landing from jumps, hitting" +
                          " curbs/walls/objects, road texture, air turbulace, landing for aircrafts, etc."
            });

            Controls.Add(new ControlBasic(LayerHighVibrations)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "High Vibrations",
                ToolTip = "This layer captures the high frequency (10 to 90 Hz) vibrations from pitch, roll and heave." +
                "\nThis includes rumble strips, road textures, hitting bumps, falling into dips, hitting curbs/walls/objects," +
                " air turbulace, landing for aircrafts, etc."
            });

            // Starts without text. EvaluateState writes the state number into it.
            Controls.Add(new ControlBasic(BranelorState));
        }

        /// <summary>
        /// Builds the tooltip shared by the length and width numericals.
        /// </summary>
        private static string GenerateLengthWithToolTip(double minimum, double maximum)
        {
            return "The length and the width are used to control the pitch and roll in degrees. " +
                   "Different dimensions require different amounts of travel to achieve the same pitch and roll angles. This " +
                   "is especially important for the Environment layer because the correct ratio of pitch and roll is required " +
                   "to accurately convey the road inclination and the road surface suspension dynamics.";
        }

        /// <summary>
        /// Each numerical takes its limits from the motion parameters at EndUser level. Dimensions
        /// and the web UI port read their starting value from parameters; UDP ports and the auto
        /// power off time read theirs from Settings. Only the dimensions set a 0.01 increment.
        /// </summary>
        private void AddNumericals()
        {
            double minimum, maximum;

            // minimum and maximum are reused for each numerical, so each GetLimits call must come
            // just before the control that uses them.
            BranelorInstance.MotionParameters.GetLimits("PlatformWheelbase", out minimum, out maximum, AccessLevel.EndUser);
            double value = BranelorInstance.MotionParameters.GetParameterDouble("PlatformWheelbase", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalWheelbase)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Simulator Length [inches]",
                ToolTip = GenerateLengthWithToolTip(minimum, maximum),
                Increment = 0.01,
                Minimum = minimum,
                Maximum = maximum,
                Value = value
            });

            BranelorInstance.MotionParameters.GetLimits("PlatformTrack", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("PlatformTrack", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalTrackWidth)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Simulator Width [inches]",
                ToolTip = GenerateLengthWithToolTip(minimum, maximum),
                Increment = 0.01,
                Minimum = minimum,
                Maximum = maximum,
                Value = value
            });

            // The UDP port numericals are edited through ProcessNumericalUpdate, which stores the
            // port and sets the matching toggle from the validity result.
            BranelorInstance.MotionParameters.GetLimits("MotionSignalBeamNgUdpPort1", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical (NumericalBngUdpPortMotion)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "BeamNG.drive",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalBeamNgUdpPort1"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalBeamNgUdpPort2", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalBngUdpPortGauges)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "BeamNG.drive",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalBeamNgUdpPort2"),
            });


            BranelorInstance.MotionParameters.GetLimits("MotionSignalDr2UdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalDr2UdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Dirt Rally 2.0",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalDr2UdpPort"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalF12021UdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalF12021UdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "F1 2021 and F1® 22",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalF12021UdpPort"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalF123UdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalF123UdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "F1® 23",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalF123UdpPort"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalFH5UdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalFH5UdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Forza Horizon 4 and 5",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalFH5UdpPort"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalFM8UdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalFM8UdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Forza Motorsport",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalFM8UdpPort"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalKkUdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalKkUdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "KartKraft",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalKkUdpPort"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalWrcUdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalWrcUdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "EA SPORTS™ WRC",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalWrcUdpPort"),
            });

            BranelorInstance.MotionParameters.GetLimits("MotionSignalWrcgUdpPort", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalWrcgUdpPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "WRC Generations",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.GetUdpPort("MotionSignalWrcgUdpPort"),
            });

            // Enabled only while the auto power off parameter is true. ProcessToggleUpdate
            // switches it whenever the auto power off toggle changes.
            BranelorInstance.MotionParameters.GetLimits("AutomationAutoPowerOffTime", out minimum, out maximum, AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalAutoPowerOff)
            {
                IsVisible = true,
                IsEnabled = BranelorInstance.MotionParameters.GetParameterBoolean("AutomationIsAutoPowerOff", AccessLevel.EndUser),
                Text = "minute(s)",
                ToolTip = "When game telemetry stops, auto power off will commence after this amount time.",
                Minimum = minimum,
                Maximum = maximum,
                Value = BranelorInstance.Settings.AutoPowerOffTimeMin,
            });

            BranelorInstance.MotionParameters.GetLimits("WebUiPort", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("WebUiPort", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(NumericalWebUiPort)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Web UI port",
                ToolTip =  "",
                Minimum = minimum,
                Maximum = maximum,
                Value = value
            });
        }

        private void AddProgressRing()
        {
            Controls.Add(new ControlBasic(ProgressRing));
        }

        /// <summary>
        /// The game selection lists every title. The starting title comes from the
        /// MotionSignalSource parameter. Text that fails to parse falls back to the Games.AC key,
        /// and a key without a title falls back to the first title in the dictionary.
        /// </summary>
        private void AddSelections()
        {
            var items = _gameDictionary.Values.ToList();
            Controls.Add(new ControlSelection(SelectionGame)
            {
                IsVisible = true, IsEnabled = true
            });

            var selection = (ControlSelection)Controls[SelectionGame];
            selection.AddItems(items);

            if (!Enum.TryParse(BranelorInstance.MotionParameters.GetParameterString("MotionSignalSource", AccessLevel.EndUser),
                                out Games gameKey)) gameKey = Games.AC;

            // The title of the first dictionary value is the default for a parsed key that has no
            // entry, for example None.
            var gameTitle = _gameDictionary.Values.First();
            if (_gameDictionary.ContainsKey(gameKey)) gameTitle = _gameDictionary[gameKey];

            selection.ItemSelected = gameTitle;

            // The same list is cleared and reused for the post configuration items and then for
            // the empty alarm list.
            items.Clear();
            items.Add(ThreePostConfiguration);
            items.Add(FourPostConfiguration);

            Controls.Add(new ControlSelection(SelectionPostConfiguration)
            {
                IsVisible = true,
                IsEnabled = true
            });

            selection = (ControlSelection)Controls[SelectionPostConfiguration];
            selection.AddItems(items);
            // The parameter is switched on as a double. Exactly 3 or 4 selects an item; any other
            // value leaves no item selected, and EvControls then changes distribution in neither
            // case.
            var postConfiguration = BranelorInstance.MotionParameters.GetParameterDouble("PlatformPostConfiguration", AccessLevel.EndUser);
            switch (postConfiguration)
            {
                case 3:
                    selection.ItemSelected = ThreePostConfiguration;
                    break;
                case 4:
                    selection.ItemSelected = FourPostConfiguration;
                    break;
            }

            items.Clear();

            // Hidden and disabled. ProcessReadbacks loads it with the alarmed axes.
            Controls.Add(new ControlSelection(SelectionAlarms)
            {
                IsVisible = false,
                IsEnabled = false,
            });

            selection = (ControlSelection)Controls[SelectionAlarms];
            selection.AddItems(items);
        }

        /// <summary>
        /// Each slider reads its limits and current value from the motion parameters. Intensity
        /// tooltips are built from the limits, so limits of 0 and 10 give "0: Off, 1: minimum
        /// intensity, 10: maximum intensity".
        /// </summary>
        private void AddSliders()
        {
            double minimum, maximum;

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionGlobal", out minimum, out maximum,
                AccessLevel.EndUser);
            double value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionGlobal", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderGlobal)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                Text = "Intensity",
                ToolTip = $"0: Off, {minimum+1}: minimum intensity, {maximum}: maximum intensity"
            });

            // The Environment slider is stored under the AlgorithmsMotionRoadTexture parameter.
            // Its tooltip is built from the current value, not from the limits.
            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionRoadTexture", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionRoadTexture", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderEnvironment)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                Text = "Intensity",
                ToolTip = GenerateEnvironmentToolTip(value)
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionGasPitch", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionGasPitch", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderGasPitch)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Acceleration"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionPitch", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionPitch", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderPitch)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Deceleration"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionShift", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionShift", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderShift)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Gear Shift"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionRoll", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionRoll", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderRoll)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Intensity"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionHeave", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionHeave", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderHeave)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Intensity"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionSuspensionImpacts", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionSuspensionImpacts", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSuspensionImpacts)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Intensity"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionRoadVibrations", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionRoadVibrations", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderRoadVibrations)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Intensity"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsSensitivitySuspensionImpacts", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsSensitivitySuspensionImpacts", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSensitivitySuspensionImpacts)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = GenerateSensitivityToolTip(minimum, maximum),
                Text = "Sensitivity"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsSensitivityRoadVibrations", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsSensitivityRoadVibrations", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSensitivityRoadVibrations)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = GenerateSensitivityToolTip(minimum, maximum),
                Text = "Sensitivity"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsBoostSuspensionImpacts", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsBoostSuspensionImpacts", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderBoostSuspensionImpacts)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = GenerateBoostToolTip(minimum, maximum),
                Text = "Boost"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsBoostRoadVibrations", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsBoostRoadVibrations", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderBoostRoadVibrations)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = GenerateBoostToolTip(minimum, maximum),
                Text = "Boost"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsSmoothingEnvironment", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsSmoothingEnvironment", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSmoothingEnvironment)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"{minimum}: minimum smoothing, {maximum}: maximum smoothing",
                Text = "Smoothing"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsSmoothingPitch", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsSmoothingPitch", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSmoothingPitch)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"{minimum}: minimum smoothing, {maximum}: maximum smoothing",
                Text = "Smoothing"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsSmoothingShift", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsSmoothingShift", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSmoothingShift)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"{minimum}: minimum smoothing, {maximum}: maximum smoothing",
                Text = "Smoothing"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsSmoothingRoll", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsSmoothingRoll", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSmoothingRoll)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"{minimum}: minimum smoothing, {maximum}: maximum smoothing",
                Text = "Smoothing"
            });

            BranelorInstance.MotionParameters.GetLimits("AlgorithmsSmoothingHeave", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsSmoothingHeave", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderSmoothingHeave)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"{minimum}: minimum smoothing, {maximum}: maximum smoothing",
                Text = "Smoothing"
            });

            BranelorInstance.MotionParameters.GetLimits("EvIntensity", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("EvIntensity", AccessLevel.EndUser);
            // The two Ev sliders step by whole numbers; the other sliders step by 0.1.
            Controls.Add(new ControlNumerical(SliderEvIntensity)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 1.0,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = $"0: Off, {minimum + 1}: minimum intensity, {maximum}: maximum intensity",
                Text = "Intensity"
            });

            BranelorInstance.MotionParameters.GetLimits("EvDistribution", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("EvDistribution", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderEvDistribution)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 1.0,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = "Front/Rear distribution of the engine vibrations.\n" +
                          "\n" +
                          "i.e. 60/40 means 60% is distributed to the front actuators and 40% is distributed to the rear actuators.",
                Text = "Distribution"
            });

            // Only the maximum of the pitch target in each hardware group is kept, in the fields
            // used by the inclination tooltips; hwMinimum is overwritten and not read.
            double hwMinimum = default;
            BranelorInstance.MotionParameters.GetHWParameterLimits(ParameterGroup.DK2, "AlgorithmsPitch2Target", out hwMinimum, out _roadIncAllocDK2HwMax);
            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionRoadIncAllocDK2", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionRoadIncAllocDK2", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderRoadIncAllocDK2)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = GenerateInclinationsToolTip(value, _roadIncAllocDK2HwMax),
                Text = "Inclinations"
            });

            BranelorInstance.MotionParameters.GetHWParameterLimits(ParameterGroup.DK6, "AlgorithmsPitch2Target", out hwMinimum, out _roadIncAllocDK6HwMax);
            BranelorInstance.MotionParameters.GetLimits("AlgorithmsMotionRoadIncAllocDK6", out minimum, out maximum, AccessLevel.EndUser);
            value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionRoadIncAllocDK6", AccessLevel.EndUser);
            Controls.Add(new ControlNumerical(SliderRoadIncAllocDK6)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                ToolTip = GenerateInclinationsToolTip(value, _roadIncAllocDK6HwMax),
                Text = "Inclinations"
            });
        }

        /// <summary>
        /// Toggles take their starting state from boolean parameters, UDP port status or, for gas
        /// pitch, a double parameter. ProcessToggleUpdate handles only gas pitch, auto reset, auto
        /// power, auto power off and auto minimize; any other toggle key returns false there.
        /// </summary>
        private void AddToggles()
        {
            // Never visible or enabled; EvaluateState uses it as a state flag.
            Controls.Add(new ControlToggle(ToggleRedFlag)
            {
                IsVisible = false,
                IsEnabled = false,
                IsOn = false
            });
            Controls.Add(new ControlToggle(ToggleAutoReset)
            {
                IsVisible = true,
                IsEnabled = true,
                OffLabel = Off,
                OnLabel = On,
                IsOn = BranelorInstance.MotionParameters.GetParameterBoolean("AutomationIsAutoReset", AccessLevel.EndUser),
                ToolTip = "Automatically reset a servo alarm that occurs while in a game. Turn on auto power as well" +
                          " so motion returns automatically."
            });
            Controls.Add(new ControlToggle(ToggleAutoPower)
            {
                IsVisible = true,
                IsEnabled = true,
                OffLabel = Off,
                OnLabel = On,
                IsOn = BranelorInstance.MotionParameters.GetParameterBoolean("AutomationIsAutoPower", AccessLevel.EndUser),
                ToolTip = "Automatically power on when game telemetry starts."
            });

            Controls.Add(new ControlToggle(ToggleAutoPowerOff)
            {
                IsVisible = true,
                IsEnabled = true,
                OffLabel = Off,
                OnLabel = On,
                IsOn = BranelorInstance.MotionParameters.GetParameterBoolean("AutomationIsAutoPowerOff", AccessLevel.EndUser),
                ToolTip = "Automatically power off when game telemetry stops and the timer expires."
            });

            // The UDP toggles have no labels or tooltips. Their state reflects validity, not a
            // user choice.
            Controls.Add(new ControlToggle(ToggleUdpBngMotion)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalBeamNgUdpPort1")
            });

            Controls.Add(new ControlToggle(ToggleUdpBngGauges)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalBeamNgUdpPort2")
            });

            Controls.Add(new ControlToggle(ToggleUdpDr2)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalDr2UdpPort")
            });

            Controls.Add(new ControlToggle(ToggleUdpF1)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalF12021UdpPort")
            });

            Controls.Add(new ControlToggle(ToggleUdpF123)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalF123UdpPort")
            });

            Controls.Add(new ControlToggle(ToggleUdpFH5)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalFH5UdpPort")
            });

            Controls.Add(new ControlToggle(ToggleUdpFM8)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalFM8UdpPort")
            });

            Controls.Add(new ControlToggle(ToggleUdpKk)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalKkUdpPort")
            });

            Controls.Add(new ControlToggle(ToggleUdpWrc)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalWrcUdpPort")
            });

            Controls.Add(new ControlToggle(ToggleUdpWrcg)
            {
                IsVisible = true,
                IsEnabled = true,
                IsOn = BranelorInstance.Settings.GetUdpPortStatus("MotionSignalWrcgUdpPort")
            });

            Controls.Add(new ControlToggle(ToggleAutoMinimize)
            {
                IsVisible = true,
                IsEnabled = true,
                OffLabel = Off,
                OnLabel = On,
                IsOn = BranelorInstance.MotionParameters.GetParameterBoolean("AutomationIsAutoMinimize", AccessLevel.EndUser),
                ToolTip = "Launch the application in a minimized state.",
            });

            Controls.Add(new ControlToggle(ToggleWebUiCustomPort)
            {
                IsVisible = true,
                IsEnabled = true,
                OffLabel = Off,
                OnLabel = On,
                IsOn = BranelorInstance.MotionParameters.GetParameterBoolean("WebUiCustomPort", AccessLevel.EndUser),
                ToolTip = "Use a custom port for the web UI.",
            });

            // On only when the parameter equals exactly 1.0, the same rule UpdateNonNumerical
            // applies to profile values.
            Controls.Add(new ControlToggle(ToggleGasPitch)
            {
                IsVisible = true,
                IsEnabled = true,
                OffLabel = Off,
                OnLabel = On,
                IsOn = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionGasPitchEnabled", AccessLevel.EndUser) == 1,
                ToolTip = "Separate control of acceleration and deceleration."
            });
        }

        /// <summary>
        /// Fills the profile controls from the profiles manager, which Initialize has already
        /// started. The command list comes from Enum.GetNames, so every Commands member is offered
        /// and ProcessCommandSelection parses the chosen name back.
        /// </summary>
        private void AddControlsForProfiles()
        {
            Controls.Add(new ControlBasic(LabelProfilesDirectory)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = _profiles.CurrentDirectoryPath
            });

            Controls.Add(new ControlBasic(LabelProfilesFile)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = string.Empty
            });

            Controls.Add(new ControlBasic(LabelProfilesDirectoryRename)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = string.Empty
            });

            Controls.Add(new ControlSelection(SelectionProfilesDirectory)
            {
                IsVisible = true,
                IsEnabled = true,
            });

            ((ControlSelection)Controls[SelectionProfilesDirectory]).AddItems(_profiles.Directories);

            Controls.Add(new ControlSelection(SelectionProfilesFile)
            {
                IsVisible = true,
                IsEnabled = true,
            });

            ((ControlSelection)Controls[SelectionProfilesFile]).AddItems(_profiles.Files);

            // Items follow the order in which Enum.GetNames returns the Commands member names.
            var items = new List<string>();
            foreach (var command in Enum.GetNames(typeof(Commands)))
            {
                items.Add(command);
            }

            Controls.Add(new ControlSelection(SelectionProfilesCommands)
            {
                IsVisible = true,
                IsEnabled = true,
            });

            ((ControlSelection)Controls[SelectionProfilesCommands]).AddItems(items);

            Controls.Add(new ControlSelection(SelectionProfilesRecent)
            {
                IsVisible = true,
                IsEnabled = true,
            });

            ((ControlSelection)Controls[SelectionProfilesRecent]).AddItems(_profiles.RecentNames);
        }

        /// <summary>
        /// Applies the flight or road visibility for the title the game selection starts with.
        /// </summary>
        private void UpdateSlidersBasedOnSelectedGame()
        {
            var selectionGame = (ControlSelection)Controls[SelectionGame];
            UpdateSliders(selectionGame.ItemSelected);
        }

        /// <summary>
        /// Only the three listed ids switch which inclination slider is visible; any other id, null
        /// included, leaves visibility unchanged. The dimension maxima are read again on every call
        /// and written to both numericals.
        /// </summary>
        private void UpdateControlsBasedOnHwId()
        {
            switch(_hardwareId)
            {
                case "DK2":
                case "DK2+":
                    Controls[SliderRoadIncAllocDK2].IsVisible = true;
                    Controls[SliderRoadIncAllocDK6].IsVisible = false;
                    break;
                case "DK6":
                    Controls[SliderRoadIncAllocDK2].IsVisible = false;
                    Controls[SliderRoadIncAllocDK6].IsVisible = true;
                    break;
            }

            var control = (ControlNumerical)Controls[NumericalWheelbase];
            BranelorInstance.MotionParameters.GetLimits("PlatformWheelbase", out _, out var wheelbaseMax, AccessLevel.EndUser);
            control.Maximum = wheelbaseMax;

            control = (ControlNumerical)Controls[NumericalTrackWidth];
            BranelorInstance.MotionParameters.GetLimits("PlatformTrack", out _, out var trackMax, AccessLevel.EndUser);
            control.Maximum = trackMax;
        }

        /// <summary>
        /// Binds the tooltip to the maximum of its own hardware group so ProcessNumericalUpdate can
        /// refresh it from the new value.
        /// </summary>
        private string GenerateRoadIncAllocDK2ToolTip(double value)
        {
            return GenerateInclinationsToolTip(value, _roadIncAllocDK2HwMax);
        }

        private string GenerateRoadIncAllocDK6ToolTip(double value)
        {
            return GenerateInclinationsToolTip(value, _roadIncAllocDK6HwMax);
        }

        /// <summary>
        /// Treats the slider as tenths of the hardware maximum. For example, value 5 with maximum 8
        /// gives 4 shown as "4", and value 3.3 with maximum 7 gives 2.31. The "0.##" format drops
        /// trailing zeros and rounds to two decimals.
        /// </summary>
        private string GenerateInclinationsToolTip(double inclinationsValue, double inclinationsMax)
        {
            double pitchAllocation = (inclinationsValue / 10) * inclinationsMax;
            return $"Allocation: {(pitchAllocation):0.##} degrees\nRange: 0 to {inclinationsMax} degrees" +
                   "\n\n" +
                   "The inclinations allow sustained pitch while climbing hills and sustained roll while driving " +
                   "through banks. For aircrafts, this layer allows sustained pitch and roll orientations.";
        }

        /// <summary>
        /// The value is multiplied by 10 to give a percent; 7.5 gives "75%" and 10 gives "100%".
        /// </summary>
        private static string GenerateEnvironmentToolTip(double userValue)
        {
            double percent = userValue * 10;
            return $"Intensity: {(percent):0.##}% of reality.\nRange: 0%to 100%";
        }

        /// <summary>
        /// Shared by both sensitivity sliders. The limits are written into the closing line.
        /// </summary>
        private static string GenerateSensitivityToolTip(double minimum, double maximum)
        {
            return "The sensitivity determines the amount of waves that will go through the system. Setting" +
                   " the sensitivity lower blocks more waves, while setting the sensitivity higher allows" +
                   $" more waves through.\n\n{minimum}: low sensitivity, {maximum}: high sensitivity";
        }

        /// <summary>
        /// Shared by both boost sliders. The text states the amplitude formula, and the limits are
        /// written into the closing line.
        /// </summary>
        private static string GenerateBoostToolTip(double minimum, double maximum)
        {
            return $"This is a boost that's added to every single wave." +
                   "\n" +
                   "Final amplitude = (actual amplitude) x (intensity factor) + boost" +
                   $"\n\n{minimum}: low boost, {maximum}: high boost";
        }

        /// <summary>
        /// A rejected validation stops at once. Otherwise the action goes to one handler. If that
        /// fails, CheckModal is tried; if both fail, the control changes are undone and an error is
        /// raised. Only a success publishes.
        /// </summary>
        protected override void EvaluateUserAction(UserAction action)
        {
            var eval = ValidateAction(action);
            if (!eval) return;

            eval = false;
            switch (action.Action)
            {
                case UserActions.Click:
                    eval = ProcessButtonClick(action.Key);
                    break;
                case UserActions.Select:
                    eval = ProcessItemSelection(action.Key, action.StringValue);
                    break;
                case UserActions.Input:
                    eval = ProcessTextUpdate(action.Key, action.StringValue);
                    break;
                case UserActions.Change:
                    // The new value is read from the stored control, not from the action, so the
                    // control must already hold it when this runs.
                    var control = (ControlNumerical)Controls[action.Key];
                    eval = ProcessNumericalUpdate(action.Key, control.Value);
                    break;
                case UserActions.Toggle:
                    var toggle = (ControlToggle)Controls[action.Key];
                    eval = ProcessToggleUpdate(action.Key, toggle.IsOn);
                    break;

                #region Custom
                // LoadComplete rewrites the version label, since FwHwInfo can have changed since
                // the last UpdateSwVersion call.
                case UserActions.LoadComplete:
                    UpdateSwVersion();
                    eval = true;
                    break;
                #endregion
            }

            // CheckModal gets a second chance at any action the handlers above did not accept.
            if (!eval) eval = CheckModal(action);

            if (!eval)
            {
                UndoControlsChanged();
                GenerateUserActionError(action.Key, action.Action);
                return;
            }

            PublishControlsChanged();
        }

        /// <summary>
        /// Close invokes Stopping if a handler is attached and always succeeds. The main button
        /// moves Off to TurningOn, and On, EmbedFault or AlarmLanded to TurningOff.
        /// FirmwareUpdateError goes to Rebooting. Any other state, or any other key, returns false
        /// so the click is undone.
        /// </summary>
        protected virtual bool ProcessButtonClick(string controlKey)
        {
            if (controlKey == ButtonClose)
            {
                BranelorInstance.Stopping?.Invoke();
                return true;
            }

            if (controlKey != ButtonMain) return false;

            BranelorLog.Log.Debug($"State: {BranelorInstance.State}");
            switch (BranelorInstance.State)
            {
                case SystemStates.Off:
                    BranelorInstance.State = SystemStates.TurningOn;
                    break;
                case SystemStates.On:
                case SystemStates.EmbedFault:
                case SystemStates.AlarmLanded:
                    BranelorInstance.State = SystemStates.TurningOff;
                    break;
                case SystemStates.FirmwareUpdateError:
                    BranelorInstance.State = SystemStates.Rebooting;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Unknown keys return false. The directory and file selections clear each other, so only
        /// one of the two is selected at a time.
        /// </summary>
        private bool ProcessItemSelection(string controlKey, string itemSelected)
        {
            var valid = true;

            switch (controlKey)
            {
                case SelectionGame:
                    valid = ProcessGameSelection(itemSelected);
                    break;
                case SelectionPostConfiguration:
                    valid = ProcessPostConfiguration(itemSelected);
                    break;

                #region Profiles

                case SelectionProfilesDirectory:
                    _profiles.SelectedDirectory = itemSelected;
                    _profiles.SelectedFile = string.Empty;
                    ((ControlSelection)Controls[SelectionProfilesFile]).ItemSelected = string.Empty;
                    break;
                case SelectionProfilesFile:
                    // The test is a substring match, and the name is cut at the last period.
                    // "Rally.sqlite3" gives "Rally", and "a.sqlite3.bak" gives "a.sqlite3".
                    if (itemSelected.Contains(".sqlite3"))
                    {
                        var fileName = itemSelected.Substring(0, itemSelected.LastIndexOf('.'));
                        Controls[LabelProfilesFile].Text = fileName;
                        _profiles.NewFile = itemSelected;
                        _profiles.SelectedFile = itemSelected;
                        _profiles.SelectedDirectory = string.Empty;
                        ((ControlSelection)Controls[SelectionProfilesDirectory]).ItemSelected = string.Empty;
                    }
                    else
                    {
                        Controls[LabelProfilesFile].Text = string.Empty;
                        _profiles.SelectedFile = string.Empty;
                    }
                    break;
                case SelectionProfilesRecent:
                    _profiles.SelectedRecentName = itemSelected;
                    // A recent selection only stores the name. Opening it goes through the
                    // OpenRecent command.
                    valid = true;
                    break;
                case SelectionProfilesCommands:
                    valid = ProcessCommandSelection(itemSelected);
                    break;

                #endregion

                default:
                    valid = false;
                    break;
            }

            return valid;
        }

        /// <summary>
        /// Slider visibility is updated and the signals are stopped before the title is checked, so
        /// an unknown title still changes visibility. A known title stores MotionSignalSource and
        /// loads that game's profile parameters. Parameters are saved either way, the reminder
        /// replaces the log, and the signals restart only in On or Off. User selections and
        /// OnGameDetected both call this method.
        /// </summary>
        private bool ProcessGameSelection(string itemSelected)
        {
            BranelorLog.Log.Debug("Updating game selection to " + itemSelected);
            UpdateSliders(itemSelected);

            BranelorInstance.StopMotionAndClusterSignal();

            var valid = false;

            foreach (var index in _gameDictionary)
            {
                if (itemSelected != index.Value) continue;

                BranelorInstance.MotionParameters.SetParameterString("MotionSignalSource", index.Key.ToString(), AccessLevel.EndUser);
                _profiles.LoadParameters(itemSelected);
                valid = true;
                break;
            }
            BranelorInstance.MotionParameters.Save();

            // Check if all other UDP ports are good for the selected game.
            CheckReminderGameSettings(itemSelected);

            if (BranelorInstance.State == SystemStates.On || BranelorInstance.State == SystemStates.Off)
                BranelorInstance.StartMotionAndClusterSignal();

            return valid;
        }

        /// <summary>
        /// Stores 3 or 4 in Settings and enables the Ev distribution slider only for four posts.
        /// Any other text returns false and the selection is undone.
        /// </summary>
        private bool ProcessPostConfiguration(string itemSelected)
        {
            BranelorLog.Log.Debug("Updating post configuration to " + itemSelected);

            switch (itemSelected)
            {
                case ThreePostConfiguration:
                    BranelorInstance.Settings.PostConfiguration = 3;
                    Controls[SliderEvDistribution].IsEnabled = false;
                    break;
                case FourPostConfiguration:
                    BranelorInstance.Settings.PostConfiguration = 4;
                    Controls[SliderEvDistribution].IsEnabled = true;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The file label gets the ".sqlite3" extension added, so "Rally" becomes "Rally.sqlite3".
        /// The rename label is stored as given. Other keys are accepted without effect.
        /// </summary>
        private bool ProcessTextUpdate(string controlKey, string newText)
        {
            switch (controlKey)
            {
                case LabelProfilesFile:
                    _profiles.NewFile = newText + ".sqlite3";
                    break;
                case LabelProfilesDirectoryRename:
                    _profiles.NewDirectory = newText;
                    break;
            }

            // This currently always returns true; there is no rejection.
            return true;
        }

        /// <summary>
        /// Sets a toggle's state by key.
        /// </summary>
        private void UpdateToggleState(string key, bool isValid)
        {
            ((ControlToggle)Controls[key]).IsOn = isValid;
        }

        /// <summary>
        /// Restarts the signals only when the game whose port changed is the one selected. The
        /// dictionary indexer throws KeyNotFoundException for a key without a title.
        /// </summary>
        private void CheckRestartMotionSignal(Games gameKey)
        {
            var gameSelection = (ControlSelection)Controls[SelectionGame];
            var gameTitle = _gameDictionary[gameKey];
            if (gameSelection.ItemSelected == gameTitle)
            {
                BranelorInstance.StopMotionAndClusterSignal();
                BranelorInstance.StartMotionAndClusterSignal();
            }
        }

        /// <summary>
        /// When any port is invalid, the ports are listed after a colon, separated by spaces,
        /// followed by a link line; invalid ports 5000 and 5001 give "Invalid UDP port(s): 5000
        /// 5001". Otherwise a confirmation is returned only if CheckStatusResolvedUdpPorts is true,
        /// and in every other case the result is empty.
        /// </summary>
        private string GetLogUdpStatus()
        {
            var status = string.Empty;
            if (!BranelorInstance.Settings.CheckOverallStatusUdpPorts())
            {
                status = "Invalid UDP port(s):";
                var invalid = BranelorInstance.Settings.GetInvalidPorts();
                foreach (var port in invalid)
                {
                    status += $" {port}";
                }

                status += "\nGo to <a href=\"/Game\" Style=\"color:white; text-decoration:underline\">Game Settings</a> and change the invalid UDP port(s).";
            }
            else
            {
                if (BranelorInstance.Settings.CheckStatusResolvedUdpPorts())
                {
                    status = "All selected UDP ports are now valid.";
                }
            }

            return status;
        }
        
        /// <summary>
        /// Replaces the whole visual log with the overall port status, which can be empty.
        /// </summary>
        private void CheckUdpPortOverallStatus()
        {
            Controls[LabelVisualLog].Text = GetLogUdpStatus();
        }

        /// <summary>
        /// In Off, a disabled main button is laid out again after a dimension edit, so
        /// GotoButtonState checks the PlatformDimensions rule once more.
        /// </summary>
        private void CheckMainButton()
        {
            if (Controls[ButtonMain].IsEnabled == false && BranelorInstance.State == SystemStates.Off)
            {
                GotoButtonState("Power On", SystemStates.Off.ToString());
            }
        }

        /// <summary>
        /// Each slider writes its Settings value and the profile parameter of the same meaning. The
        /// quoted names are profile keys and must match what the profiles manager stores. UDP ports
        /// are cast to int, which cuts off any fraction: 5000.9 becomes 5000. Unknown keys return
        /// false.
        /// </summary>
        protected virtual bool ProcessNumericalUpdate(string controlKey, double value)
        {
            switch (controlKey)
            {
                case SliderGlobal:
                    BranelorInstance.Settings.GlobalSliderValue = value;
                    _profiles.UpdateParameter("Global", value);
                    break;
                case SliderEnvironment:
                    BranelorInstance.Settings.EnvironmentSliderValue = value;
                    Controls[SliderEnvironment].ToolTip = GenerateEnvironmentToolTip(value);
                    _profiles.UpdateParameter("Environment Intensity", value);
                    break;
                case SliderGasPitch:
                    BranelorInstance.Settings.GasPitchSliderValue = value;
                    _profiles.UpdateParameter("Gas Pitch Intensity", value);
                    // While gas pitch is disabled, one slider drives both. The acceleration value
                    // is copied to the deceleration slider, its Settings value and its profile
                    // parameter.
                    if (BranelorInstance.Settings.GasPitchEnabled == 0)
                    {
                        ((ControlNumerical)Controls[SliderPitch]).Value = value;
                        BranelorInstance.Settings.PitchSliderValue = value;
                        _profiles.UpdateParameter("Pitch Intensity", value);
                    }
                    break;
                case SliderPitch:
                    BranelorInstance.Settings.PitchSliderValue = value;
                    _profiles.UpdateParameter("Pitch Intensity", value);
                    // The mirror in the other direction reads the pitch value back from the
                    // AlgorithmsMotionPitch parameter rather than using the value passed in.
                    if (BranelorInstance.Settings.GasPitchEnabled == 0)
                    {
                        SyncGasPitch();
                    }
                    break;
                case SliderShift:
                    BranelorInstance.Settings.ShiftSliderValue = value;
                    _profiles.UpdateParameter("Shift Intensity", value);
                    break;
                case SliderRoll:
                    BranelorInstance.Settings.RollSliderValue = value;
                    _profiles.UpdateParameter("Roll Intensity", value);
                    break;
                case SliderHeave:
                    BranelorInstance.Settings.HeaveSliderValue = value;
                    _profiles.UpdateParameter("Heave Intensity", value);
                    break;
                case SliderSuspensionImpacts:
                    BranelorInstance.Settings.SuspensionImpactsSliderValue = value;
                    _profiles.UpdateParameter("Suspension Impacts", value);
                    break;
                case SliderSensitivitySuspensionImpacts:
                    BranelorInstance.Settings.SuspensionImpactsSensitivityValue = value;
                    _profiles.UpdateParameter("Sensitivity Impacts", value);
                    break;
                case SliderBoostSuspensionImpacts:
                    BranelorInstance.Settings.SuspensionImpactsBoostValue = value;
                    _profiles.UpdateParameter("Boost Impacts", value);
                    break;
                case SliderRoadVibrations:
                    BranelorInstance.Settings.RoadVibrationsSliderValue = value;
                    _profiles.UpdateParameter("Road Vibration", value);
                    break;
                case SliderSensitivityRoadVibrations:
                    BranelorInstance.Settings.RoadVibrationsSensitivityValue = value;
                    _profiles.UpdateParameter("Sensitivity Road", value);
                    break;
                case SliderBoostRoadVibrations:
                    BranelorInstance.Settings.RoadVibrationsBoostValue = value;
                    _profiles.UpdateParameter("Boost Road", value);
                    break;
                case SliderSmoothingEnvironment:
                    BranelorInstance.Settings.SmoothingEnvironmentSliderValue = value;
                    _profiles.UpdateParameter("Environment Smoothing", value);
                    break;
                case SliderSmoothingPitch:
                    BranelorInstance.Settings.SmoothingPitchSliderValue = value;
                    _profiles.UpdateParameter("Pitch Smoothing", value);
                    break;
                case SliderSmoothingShift:
                    BranelorInstance.Settings.SmoothingShiftSliderValue = value;
                    _profiles.UpdateParameter("Shift Smoothing", value);
                    break;
                case SliderSmoothingRoll:
                    BranelorInstance.Settings.SmoothingRollSliderValue = value;
                    _profiles.UpdateParameter("Roll Smoothing", value);
                    break;
                case SliderSmoothingHeave:
                    BranelorInstance.Settings.SmoothingHeaveSliderValue = value;
                    _profiles.UpdateParameter("Heave Smoothing", value);
                    break;
                case SliderRoadIncAllocDK2:
                    BranelorInstance.Settings.InclinationsDK2SliderValue = value;
                    Controls[SliderRoadIncAllocDK2].ToolTip = GenerateRoadIncAllocDK2ToolTip(value);
                    _profiles.UpdateParameter("Inclines DK2", value);
                    break;
                case SliderRoadIncAllocDK6:
                    BranelorInstance.Settings.InclinationsDK6SliderValue = value;
                    Controls[SliderRoadIncAllocDK6].ToolTip = GenerateRoadIncAllocDK6ToolTip(value);
                    _profiles.UpdateParameter("Inclines DK6", value);
                    break;
                // The dimensions are not saved in profiles. They only update Settings and recheck
                // whether power on is allowed.
                case NumericalWheelbase:
                    BranelorInstance.Settings.Wheelbase = value;

                    CheckMainButton();
                    break;
                case NumericalTrackWidth:
                    BranelorInstance.Settings.TrackWidth = value;

                    CheckMainButton();
                    break;
                case SliderEvIntensity:
                    BranelorInstance.Settings.EvIntensity = value;
                    _profiles.UpdateParameter("Engine Vibration", value);
                    break;
                case SliderEvDistribution:
                    BranelorInstance.Settings.EvDistribution = value;
                    _profiles.UpdateParameter("EV Distribution", value);
                    break;
                case NumericalBngUdpPortMotion:
                    ((ControlToggle)Controls[ToggleUdpBngMotion]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalBeamNgUdpPort1", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.BeamNG);
                    break;
                case NumericalBngUdpPortGauges:
                    ((ControlToggle)Controls[ToggleUdpBngGauges]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalBeamNgUdpPort2", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.BeamNG);
                    break;
                case NumericalDr2UdpPort:
                    ((ControlToggle)Controls[ToggleUdpDr2]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalDr2UdpPort", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.DR2);
                    break;
                case NumericalF12021UdpPort:
                    ((ControlToggle)Controls[ToggleUdpF1]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalF12021UdpPort", (int)value);
                    // Both titles that share this port are checked, so the signals restart if
                    // either one is selected.
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.F1_2021);
                    CheckRestartMotionSignal(Games.F1_22);
                    break;
                case NumericalF123UdpPort:
                    ((ControlToggle)Controls[ToggleUdpF123]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalF123UdpPort", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.F1_23);
                    break;
                case NumericalFH5UdpPort:
                    ((ControlToggle)Controls[ToggleUdpFH5]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalFH5UdpPort", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.FH4);
                    CheckRestartMotionSignal(Games.FH5);
                    break;
                case NumericalFM8UdpPort:
                    ((ControlToggle)Controls[ToggleUdpFM8]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalFM8UdpPort", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.FM8);
                    break;
                case NumericalKkUdpPort:
                    ((ControlToggle)Controls[ToggleUdpKk]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalKkUdpPort", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.KartKraft);
                    break;
                case NumericalWrcUdpPort:
                    ((ControlToggle)Controls[ToggleUdpWrc]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalWrcUdpPort", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.WRC);
                    break;
                case NumericalWrcgUdpPort:
                    ((ControlToggle)Controls[ToggleUdpWrcg]).IsOn = BranelorInstance.Settings.SetUdpPort("MotionSignalWrcgUdpPort", (int)value);
                    CheckUdpPortOverallStatus();
                    CheckRestartMotionSignal(Games.WRCG);
                    break;
                // The time is cast to whole minutes and sent to both Settings and the running
                // automation helper, so a countdown already running uses the new limit.
                case NumericalAutoPowerOff:
                    BranelorInstance.Settings.AutoPowerOffTimeMin = (int)value;
                    _automation.PowerOffTimeMin = (int)value;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the AlgorithmsMotionPitch parameter into the acceleration slider, its Settings
        /// value and its profile parameter.
        /// </summary>
        private void SyncGasPitch()
        {
            var value = BranelorInstance.MotionParameters.GetParameterDouble("AlgorithmsMotionPitch", AccessLevel.EndUser);
            ((ControlNumerical)Controls[SliderGasPitch]).Value = value;
            BranelorInstance.Settings.GasPitchSliderValue = value;
            _profiles.UpdateParameter("Gas Pitch Intensity", value);
        }

        private bool ProcessToggleUpdate(string controlKey, bool value)
        {
            switch (controlKey)
            {
                case ToggleGasPitch:
                    // Stored as 1.0 or 0.0, the same values UpdateNonNumerical and the initial
                    // toggle state test against.
                    BranelorInstance.Settings.GasPitchEnabled = value ? 1.0 : 0.0;
                    _profiles.UpdateParameter("Gas Pitch Enabled", value ? 1.0 : 0.0);
                    if (!value)
                    {
                        SyncGasPitch();
                    }
                    break;
                case ToggleAutoReset:
                    BranelorInstance.Settings.IsAutoReset = value;
                    break;
                case ToggleAutoPower:
                    BranelorInstance.Settings.IsAutoPower = value;

                    // Turning auto power on re-arms first-data detection at once for the current
                    // state; turning it off only stores the setting.
                    if (!value) break;

                    CheckMotionSignalFirstData(BranelorInstance.State);

                    break;
                // The time numerical follows the toggle. In On, the main button is disabled while
                // auto power off is enabled and restored as an enabled "Power Off" button when it
                // is turned off.
                case ToggleAutoPowerOff:
                    BranelorInstance.Settings.IsAutoPowerOff = value;
                    Controls[NumericalAutoPowerOff].IsEnabled = value;

                    if (BranelorInstance.State != SystemStates.On) break;

                    if (value)
                    {
                        Controls[ButtonMain].IsEnabled = false;
                        Controls[ButtonMain].ToolTip = GetMainButtonToolTipWhenDisabled();
                    }
                    else GotoButtonState("Power Off", SystemStates.On.ToString());
                      
                    break;
                case ToggleAutoMinimize:
                    BranelorInstance.Settings.IsAutoMinimize = value;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Runs under ControlsLocker because the profiles manager raises it from its own thread.
        /// </summary>
        private void OnGameDetected(object sender, GameDetectEventArgs e)
        {
            // A repeated report of the same game returns at once. A change to None unlocks the
            // selection. A detected title that the selection offers locks the selection and, if
            // needed, switches to that game.
            lock (ControlsLocker)
            {
                if (e.Game == _gameDetected) return;
                _gameDetected = e.Game;

                // Update the game selection.
                var control = (ControlSelection)Controls[SelectionGame];
                if (e.Game == Games.None)
                {
                    // All games are off so a user can select a game from the pulldown menu.
                    control.IsEnabled = true;
                    Controls[LabelVisualLog].Text = "No game is currently detected.";
                    return;
                }

                // Both checks must pass. A detected game without a title, or a title missing from
                // the selection items, changes nothing beyond the stored _gameDetected.
                if (_gameDictionary.TryGetValue(e.Game, out var gameSelected) && control.Items.Contains(gameSelected))
                {
                    // Disable the game selection so that the game detected takes precedence
                    // and the user cannot select a game.
                    var changed = false;
                    if (control.IsEnabled)
                    {
                        control.IsEnabled = false;
                        changed = true;
                    }

                    // The game detected may already be the game selected.
                    // This will prevent a plug-in reload unless the UDP port has changed. 
                    if (control.ItemSelected != gameSelected)
                    {
                        // ProcessGameSelection runs while the lock is held. The selection is moved
                        // only if it recognised the title.
                        if (ProcessGameSelection(gameSelected)) control.ItemSelected = gameSelected;
                    }

                    // The log reports detection only on the report that locked the selection.
                    // Later switches while it is already locked write no message here.
                    if (changed) Controls[LabelVisualLog].Text = "Auto detected " + gameSelected + ".";
                }
            }
        }

        /// <summary>
        /// Compares the FPS text exactly: only "0" resumes game detection, and any other text
        /// pauses it, including "0.0".
        /// </summary>
        private void GameDetectFpsUpdate(string fps)
        {
            if (fps == "0")
            {
                _profiles.GameDetectResume();
            }
            else
            {
                _profiles.GameDetectPause();
            }
        }
    }
}
