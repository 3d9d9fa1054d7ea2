/*
 * Mirrors a remote view model for the UI over a named-pipe ViewModelClient. Updates pushed by the
 * server replace cached element objects in four key-indexed dictionaries, then raise ViewUpdates.
 * The getters read those caches and return a neutral default for unknown keys. The setters send a
 * UserAction to the server only when the element is known and not disabled, so the local cache
 * changes only when the server sends the new state back. The class also owns the Log history, fed
 * from the visual log label, the Navigation header state, the connection status and the profile
 * dialog flags, which raise ModalUpdate.
 */
namespace SharedUI.Data
{
    using API.ViewModelClient;
    using API.ViewModelCommon;
    using BranelorLogger;

    public class ViewModelService
    {
        public enum ProfileCommands
        {
            NewProfile,
            Open,
            OpenRecent,
            SaveAs,
            NewFolder,
            Delete,
            Rename,
            UpDirectory,
            GotoDirectory
        }

        /// <summary>
        /// Raised after each batch of server updates has been merged into the caches.
        /// </summary>
        public Action? ViewUpdates;

        public Action? StatusChanged;

        /// <summary>
        /// Raised by StartServerApplication; this class only relays the request.
        /// </summary>
        public Action? StartServer;

        public Action? ModalUpdate;

        /// <summary>
        /// Holds every element. Selections, numericals and toggles are added here too, so the basic
        /// getters such as IsVisible and IsDisabled work for them.
        /// </summary>
        private readonly Dictionary<string, ViewBasic> _basics;

        private readonly Dictionary<string, ViewSelection> _selections;

        private readonly Dictionary<string, ViewNumerical> _numericals;

        private readonly Dictionary<string, ViewToggle> _toggles;

        private readonly ViewModelClient _viewModel;

        /// <summary>
        /// Starts as Disconnected and is overwritten by every status event from the client.
        /// </summary>
        private Status _status;

        #region Profiles

        private readonly bool _isWebUi;

        /// <summary>
        /// Public backing field; assigning it directly skips the visibility logic in ProfilesType.
        /// </summary>
        public ProfileCommands _profilesType;

        private bool _isProfilesVisible = false;

        private bool _isProfilesPrompt = false;

        #endregion Profiles

        public Dictionary<string, ViewBasic> Basics => _basics;

        public Dictionary<string, ViewSelection> Selections => _selections;

        public Dictionary<string, ViewNumerical> Numericals => _numericals;

        public Dictionary<string, ViewToggle> Toggles => _toggles;

        public Status Status => _status;

        public Log Log { get; private set; }

        public Navigation Navigation { get; private set; }

        /// <summary>
        /// A Log limited to 20 entries and a fresh Navigation are created per instance, and isWebUi
        /// is only stored for IsWebUi.
        /// </summary>
        public ViewModelService(string pipeName, string viewModelId, bool isWebUi = false)
        {
            _isWebUi = isWebUi;

            _basics = new Dictionary<string, ViewBasic>();

            _selections = new Dictionary<string, ViewSelection>();

            _numericals = new Dictionary<string, ViewNumerical>();

            _toggles = new Dictionary<string, ViewToggle>();

            RemoteLog.Initialize();

            _viewModel = new ViewModelClient(pipeName);

            _viewModel.ViewUpdates += OnViewUpdates;

            _viewModel.StatusChanged += OnStatusChanged;

            _status = Status.Disconnected;

            Log = new Log(20);

            Navigation = new Navigation();

            // Handlers are attached and the state is set before Start so that no early update or
            // status change is missed or overwritten.
            _viewModel.Start(viewModelId);
        }

        /// <summary>
        /// The client is stopped and both handlers are detached, so after this no updates reach the
        /// caches or the public events.
        /// </summary>
        public void Stop()
        {
            _viewModel.Stop();

            _viewModel.ViewUpdates -= OnViewUpdates;

            _viewModel.StatusChanged -= OnStatusChanged;
        }

        public string GetText(string key)
        {
            if (_basics.TryGetValue(key, out ViewBasic? viewBasic))
            {
                return viewBasic.Text;
            }

            return string.Empty;
        }

        /// <summary>
        /// The text is not stored locally; GetText keeps the old value until the server sends an
        /// update.
        /// </summary>
        public void SetText(string key, string text)
        {
            if (!_basics.TryGetValue(key, out ViewBasic? viewBasic))
            {
                return;
            }

            if (viewBasic.IsDisabled)
            {
                return;
            }

            UserAction userAction = new UserAction
            {
                Key = key,
                Action = UserActions.SetText,
                Type = API.ViewModelCommon.ValueType.String,
                StringValue = text
            };

            _viewModel.SendToServer(userAction);
        }

        /// <summary>
        /// Returns only the label's latest text; the history of earlier texts is in Log.
        /// </summary>
        public string GetLog()
        {
            return GetText("Label12VisualLog");
        }

        public bool IsVisible(string key)
        {
            if (_basics.TryGetValue(key, out ViewBasic? viewBasic))
            {
                return viewBasic.IsVisible;
            }

            return false;
        }

        public bool IsDisabled(string key)
        {
            if (_basics.TryGetValue(key, out ViewBasic? viewBasic))
            {
                return viewBasic.IsDisabled;
            }

            return false;
        }

        /// <summary>
        /// Gets the tooltip for a view element. Replaces any instance of a '\n' with a
        /// '<br />' sequence to insert a line break.
        /// </summary>
        /// <param name="key"> The key for the desired view model element. </param>
        public string GetTooltip(string key)
        {
            if(_basics.TryGetValue(key, out ViewBasic? viewBasic))
            {
                return viewBasic.Tooltip.Replace("\n", "<br />");
            }
            else if (_numericals.TryGetValue(key,out ViewNumerical? viewNumerical))
            {
                return viewNumerical.Tooltip.Replace("\n", "<br />");
            }

            return string.Empty;
        }

        /// <summary>
        /// A button press carries only the key and action, with no value.
        /// </summary>
        public void ButtonClick(string key)
        {
            if (!_basics.TryGetValue(key, out ViewBasic? viewBasic))
            {
                return;
            }

            if (viewBasic.IsDisabled)
            {
                return;
            }

            UserAction userAction = new UserAction
            {
                Key = key,
                Action = UserActions.ButtonPress
            };

            _viewModel.SendToServer(userAction);
        }

        /// <summary>
        /// Unknown keys read as off.
        /// </summary>
        public bool IsOn(string key)
        {
            if (_toggles.TryGetValue(key, out ViewToggle? viewToggle))
            {
                return viewToggle.IsOn;
            }

            return false;
        }

        public void SetToggle(string key, bool value)
        {
            if (!_toggles.TryGetValue(key, out ViewToggle? viewToggle))
            {
                return;
            }

            if (viewToggle.IsDisabled)
            {
                return;
            }

            UserAction userAction = new UserAction
            {
                Key = key,
                Action = UserActions.ToggleOnOffValue,
                Type = API.ViewModelCommon.ValueType.Bool,
                Value = value ? 1 : 0
            };

            _viewModel.SendToServer(userAction);
        }

        /// <summary>
        /// Chooses OffLabel or OnLabel by the cached IsOn state; an unknown key gives an empty
        /// string.
        /// </summary>
        public string GetLabel(string key)
        {
            if (_toggles.TryGetValue(key, out ViewToggle? viewToggle))
            {
                if (!viewToggle.IsOn)
                {
                    return viewToggle.OffLabel;
                }

                return viewToggle.OnLabel;
            }

            return string.Empty;
        }

        /// <summary>
        /// Unknown keys give 0. GetMin, GetMax and GetIncrement below return 0 the same way, so a
        /// missing element looks like a range from 0 to 0.
        /// </summary>
        public double GetValue(string key)
        {
            if (_numericals.TryGetValue(key, out ViewNumerical? viewNumerical))
            {
                return viewNumerical.Value;
            }

            return 0;
        }

        public double GetMin(string key)
        {
            if (_numericals.TryGetValue(key, out ViewNumerical? viewNumerical))
            {
                return viewNumerical.Minimum;
            }

            return 0;
        }

        public double GetMax(string key)
        {
            if (_numericals.TryGetValue(key, out ViewNumerical? viewNumerical))
            {
                return viewNumerical.Maximum;
            }

            return 0;
        }

        public double GetIncrement(string key)
        {
            if (_numericals.TryGetValue(key, out ViewNumerical? viewNumerical))
            {
                return viewNumerical.Increment;
            }

            return 0;
        }

        public void SetValue(string key, double value)
        {
            if (!_numericals.TryGetValue(key, out ViewNumerical? viewNumerical))
            {
                return;
            }

            if (viewNumerical.IsDisabled)
            {
                return;
            }

            UserAction userAction = new UserAction
            {
                Key = key,
                Action = UserActions.SetValue,
                Type = API.ViewModelCommon.ValueType.Double,
                Value = value
            };

            _viewModel.SendToServer(userAction);
        }

        /// <summary>
        /// Returns the Items list stored in the cached selection itself, not a copy; only the
        /// not-found case gets a new empty list.
        /// </summary>
        public List<string> GetSelectionItems(string key)
        {
            List<string> itemsCopy = new List<string>();

            if (_selections.TryGetValue(key, out ViewSelection? viewSelection))
            {
                return viewSelection.Items;
            }

            return itemsCopy;
        }

        public string GetSelectionItem(string key, int item)
        {
            if (_selections.TryGetValue(key, out ViewSelection? viewSelection))
            {
                // An index at or past the item count gives an empty string.
                if(viewSelection.Items.Count > item)
                {
                    return viewSelection.Items[item];
                }
            }

            return string.Empty;
        }

        public string GetSelected(string key)
        {
            if (_selections.TryGetValue(key, out ViewSelection? viewSelection))
            {
                return viewSelection.ItemSelected;
            }

            return string.Empty;
        }

        /// <summary>
        /// Counts items until the one equal to ItemSelected. For items ["A","B","C"] with "B"
        /// selected, this gives 1; if the selected text is not in the list, it gives the item
        /// count, and an unknown key gives 0.
        /// </summary>
        public int GetSelectedIndex(string key)
        {
            int index = 0;

            if (_selections.TryGetValue(key, out ViewSelection? viewSelection))
            {
                foreach (string item in viewSelection.Items)
                {
                    if (item == viewSelection.ItemSelected)
                    {
                        break;
                    }

                    ++index;
                }
            }

            return index;
        }

        public void SetSelection(string key, int item)
        {
            if (!_selections.TryGetValue(key, out ViewSelection? viewSelection))
            {
                return;
            }

            // An index outside Items, such as -1 for no selection, is ignored like a disabled
            // selection.
            if (viewSelection.IsDisabled || item < 0 || item >= viewSelection.Items.Count)
            {
                return;
            }

            UserAction userAction = new UserAction
            {
                Key = key,
                Action = UserActions.SetItem,
                Type = API.ViewModelCommon.ValueType.String,
                StringValue = _selections[key].Items[item]
            };

            _viewModel.SendToServer(userAction);
        }

        /// <summary>
        /// Sends the given text as is, without checking that it appears in Items.
        /// </summary>
        public void SetSelection(string key, string item)
        {
            if (!_selections.TryGetValue(key, out ViewSelection? viewSelection))
            {
                return;
            }

            if (viewSelection.IsDisabled)
            {
                return;
            }

            UserAction userAction = new UserAction
            {
                Key = key,
                Action = UserActions.SetItem,
                Type = API.ViewModelCommon.ValueType.String,
                StringValue = item
            };

            _viewModel.SendToServer(userAction);
        }

        /// <summary>
        /// Maps the numeric code held in the "BranelorState" text to a display name. A missing key
        /// gives an empty string, and an unlisted code gives the fallback text.
        /// </summary>
        public string GetBranelorState()
        {
            if (!_basics.ContainsKey("BranelorState"))
            {
                return string.Empty;
            }

            string value;
            switch (_basics["BranelorState"].Text)
            {
                case "0":
                    value = "Disconnected";
                    break;
                case "1":
                    value = "Off";
                    break;
                case "2":
                    value = "Turning On";
                    break;
                case "3":
                    value = "On";
                    break;
                case "4":
                    value = "Turning Off";
                    break;
                case "5":
                    value = "Controller Fault";
                    break;
                case "6":
                    value = "Fault";
                    break;
                case "7":
                    value = "Alarm";
                    break;
                case "8":
                    value = "Alarm Recovery";
                    break;
                case "9":
                    value = "FW Updating";
                    break;
                case "10":
                    value = "FW Update Error";
                    break;
                case "11":
                    value = "FW Update Done";
                    break;
                case "12":
                    value = "Rebooting";
                    break;
                default:
                    value = "Unkown state";
                    break;
            }

            return value;
        }

        /// <summary>
        /// The drive state codes differ from the controller ones from 5 upward, for example 5 is
        /// "Goto Ready" here but "Controller Fault" in GetBranelorState. A missing key gives a fixed
        /// message instead of an empty string.
        /// </summary>
        public string GetDisState()
        {
            if (!_basics.ContainsKey("DisState"))
            {
                return "DIS state not available";
            }

            string value;
            switch (_basics["DisState"].Text)
            {
                case "0":
                    value = "Disconnected";
                    break;
                case "1":
                    value = "Off";
                    break;
                case "2":
                    value = "Turning On";
                    break;
                case "3":
                    value = "On";
                    break;
                case "4":
                    value = "Turning Off";
                    break;
                case "5":
                    value = "Goto Ready";
                    break;
                case "6":
                    value = "Ready";
                    break;
                case "7":
                    value = "Slowing Down";
                    break;
                case "8":
                    value = "Controller Fault";
                    break;
                case "9":
                    value = "Embed Fault";
                    break;
                case "10":
                    value = "FW Updating";
                    break;
                case "11":
                    value = "FW Update Error";
                    break;
                case "12":
                    value = "FW Update Done";
                    break;
                case "13":
                    value = "Rebooting";
                    break;
                default:
                    value = "Unkown state";
                    break;
            }

            return value;
        }

        /// <summary>
        /// Turns the slider step into a split, falling by 10 per step. For example, 3 gives
        /// "70/30". Values other than the whole numbers 0 to 10 give an empty string, and a missing
        /// slider reads as 0, which gives "100/0".
        /// </summary>
        public string GetEvDistribution()
        {
            double number = GetValue("Slider11EvDistribution");

            string value = string.Empty;

            if(number == 0)
            {
                value = "100/0";
            }
            else if(number == 1)
            {
                value = "90/10";
            }
            else if(number == 2)
            {
                value = "80/20";
            }
            else if(number == 3)
            {
                value = "70/30";
            }
            else if(number == 4)
            {
                value = "60/40";
            }
            else if(number == 5)
            {
                value = "50/50";
            }
            else if(number == 6)
            {
                value = "40/60";
            }
            else if(number == 7)
            {
                value = "30/70";
            }
            else if(number == 8)
            {
                value = "20/80";
            }
            else if(number == 9)
            {
                value = "10/90";
            }
            else if(number == 10)
            {
                value = "0/100";
            }

            return value;
        }

        /// <summary>
        /// Stores the new status before raising StatusChanged, so handlers read the new Status.
        /// </summary>
        private void OnStatusChanged(object sender, StatusEventArgs e)
        {
            _status = e.Status;
            StatusChanged?.Invoke();
        }

        /// <summary>
        /// Each incoming element replaces the cached object for its key, so references taken
        /// earlier keep their old values.
        /// </summary>
        private void OnViewUpdates(object sender, ViewUpdatesEventArgs e)
        {
            foreach (ViewBasic viewBasic in e.Updates.Basic)
            {
                if (!_basics.ContainsKey(viewBasic.Key))
                {
                    _basics.Add(viewBasic.Key, viewBasic);
                }
                else
                {
                    _basics[viewBasic.Key] = viewBasic;
                }

                // Every non-empty update of the visual log label becomes a Log entry, so the same
                // text sent again is logged again.
                if ((viewBasic.Key == "Label12VisualLog") && (viewBasic.Text != string.Empty))
                {
                    Log.AddEntry(viewBasic.Text);
                }
            }

            foreach (ViewSelection viewSelection in e.Updates.Selection)
            {
                if (!_selections.ContainsKey(viewSelection.Key))
                {
                    _selections.Add(viewSelection.Key, viewSelection);
                    // Also stored in _basics so that the shared basic getters find it; numericals
                    // and toggles below are handled the same way.
                    _basics.Add(viewSelection.Key, viewSelection);
                }
                else
                {
                    _selections[viewSelection.Key] = viewSelection;
                    _basics[viewSelection.Key] = viewSelection;
                }
            }

            foreach (ViewNumerical numeric in e.Updates.Numerical)
            {
                if (!_numericals.ContainsKey(numeric.Key))
                {
                    _numericals.Add(numeric.Key, numeric);
                    _basics.Add(numeric.Key, numeric);
                }
                else
                {
                    _numericals[numeric.Key] = numeric;
                    _basics[numeric.Key] = numeric;
                }
            }

            foreach (ViewToggle viewToggle in e.Updates.Toggle)
            {
                if (!_toggles.ContainsKey(viewToggle.Key))
                {
                    _toggles.Add(viewToggle.Key, viewToggle);
                    _basics.Add(viewToggle.Key, viewToggle);
                }
                else
                {
                    _toggles[viewToggle.Key] = viewToggle;
                    _basics[viewToggle.Key] = viewToggle;
                }
            }

            // Raised once, after all four groups have been merged, so handlers see a consistent
            // set of caches.
            ViewUpdates?.Invoke();
        }

        public void StartServerApplication()
        {
            StartServer?.Invoke();
        }

        public bool IsWebUi()
        {
            return _isWebUi;
        }

        /// <summary>
        /// With the custom-port toggle on, the numeric port is cast to int, which truncates: 8080.0
        /// gives 8080. Otherwise the port is 80.
        /// </summary>
        public int GetWebUiPort()
        {
            if(IsOn("Toggle9WebUiCustomPort"))
            {
                return (int)GetValue("Numerical7WebUiPort");
            }

            return 80;
        }

        #region Profiles

        public ProfileCommands ProfilesType
        {
            get => _profilesType;
            // NewProfile, Open and SaveAs open the profiles dialog. Other commands only store the
            // value and leave visibility as it is.
            set
            {
                _profilesType = value;

                if(value == ProfileCommands.NewProfile ||
                    value == ProfileCommands.Open ||
                    value == ProfileCommands.SaveAs)
                {
                    IsProfilesVisible = true;
                }
            }
        }

        public bool IsProfilesVisible
        {
            get => _isProfilesVisible;

            // Every assignment raises ModalUpdate, even when the value does not change;
            // IsProfilesPrompt below works the same way.
            set
            {
                _isProfilesVisible = value;
                ModalUpdate?.Invoke();
            }
        }

        public bool IsProfilesPrompt
        {
            get => _isProfilesPrompt;

            set
            {
                _isProfilesPrompt = value;
                ModalUpdate?.Invoke();
            }
        }


        #endregion Profiles
    }
}
