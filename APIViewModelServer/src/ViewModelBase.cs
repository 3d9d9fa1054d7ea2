/*
 * Abstract base for a view model that owns a keyed set of UI controls and reacts to two system
 * singletons. Initialize subscribes to their state, readback and data events, and Dispose detaches
 * the same handlers. Every event callback, user action and modal request runs under ControlsLocker
 * before reaching a virtual hook that a subclass overrides. PublishControlsChanged hands the keys
 * returned by FlushModifiedKeys to ControlsChanged, which is how changes leave the view model. A
 * built-in modal message box control is opened by RequestModalMessage and closed by CheckModal
 * once the subclass accepts the reply, and ValidateAction checks user input and applies it to the
 * matching control.
 */
using Controls.Common;
using System;
using System.Collections.Generic;

namespace API.ViewModelServer
{
    public abstract class ViewModelBase : IDisposable
    {
        /// <summary>
        /// Set once in the constructor; ViewModelManager compares it with the requested id to
        /// decide whether to build a new view model.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Raised only from PublishControlsChanged, carrying the keys of the controls whose changes
        /// should be sent to clients.
        /// </summary>
        public event EventHandler<ControlsChangedEventArg> ControlsChanged;

        /// <summary>
        /// Captured from the static Instance property at construction; handlers are attached to it
        /// only in Initialize.
        /// </summary>
        protected API.RenmeZa.MotionControlSystem BranelorInstance { get; private set; }
        protected API.RenmeZa.DeviceInputSystem DisInstance { get; private set; }
        /// <summary>
        /// Starts with just the hidden, disabled modal message box entry; subclasses add their own
        /// controls.
        /// </summary>
        protected ControlsDictionary Controls { get; set; }
        /// <summary>
        /// Monitor shared by every hook this class calls, so user actions, system callbacks and
        /// modal requests never touch Controls at the same time.
        /// </summary>
        protected object ControlsLocker;

        /// <summary>
        /// Holds the last state delivered by OnStateChanged; the volatile backing field lets code
        /// outside the lock read the latest value.
        /// </summary>
        protected API.RenmeZa.SystemStates SystemState
        {
            get => _systemState;
            set => _systemState = value;
        }
        protected API.RenmeZa.DisSystemStates DisSystemState
        {
            get => _disSystemState;
            set => _disSystemState = value;
        }

        /// <summary>
        /// Key of the built-in selection control used as the modal box, and the action key
        /// CheckModal looks for.
        /// </summary>
        public const string ModalMessageBox = "ModalMessageBox";
        /// <summary>
        /// Turns a request into the item list for the box and a reply string back into a
        /// ModalMessageResponse; its Title is passed to OnModalMessageResponse.
        /// </summary>
        private readonly ModalMessageProcessor _modalMessageProcessor;

        private volatile API.RenmeZa.SystemStates _systemState;
        private volatile API.RenmeZa.DisSystemStates _disSystemState;

        /// <summary>
        /// Only builds state; no system events are received until Initialize is called.
        /// </summary>
        public ViewModelBase(string name)
        {
            Name = name;
            BranelorInstance = API.RenmeZa.MotionControlSystem.Instance;
            DisInstance = API.RenmeZa.DeviceInputSystem.Instance;
            Controls = new ControlsDictionary
            {
                new ControlSelection(ModalMessageBox)
                {
                    IsVisible = false,
                    IsEnabled = false
                }
            };
            _modalMessageProcessor = new ModalMessageProcessor();
            ControlsLocker = new object();
        }

        /// <summary>
        /// Removes exactly the six handlers Initialize added; Readbacks and PluginReadbacks both
        /// route to OnReadbacks, so both must be removed.
        /// </summary>
        public virtual void Dispose()
        {
            BranelorInstance.StateChanged -= OnStateChanged;
            BranelorInstance.Readbacks -= OnReadbacks;
            BranelorInstance.PluginReadbacks -= OnReadbacks;
            DisInstance.StateChanged -= OnDisStateChanged;
            DisInstance.Readbacks -= OnDisReadbacks;
            DisInstance.Data -= OnDisData;
        }

        /// <summary>
        /// Subscribes first and then returns the view-level controls; ViewModelManager treats a
        /// null or empty list as a failed initialization.
        /// </summary>
        public virtual List<ViewModelCommon.ViewBasic> Initialize()
        {
            BranelorInstance.StateChanged += OnStateChanged;
            BranelorInstance.Readbacks += OnReadbacks;
            BranelorInstance.PluginReadbacks += OnReadbacks;
            DisInstance.StateChanged += OnDisStateChanged;
            DisInstance.Readbacks += OnDisReadbacks;
            DisInstance.Data += OnDisData;
            return Controls.GetViewControls();
        }

        /// <summary>
        /// Logs the action, then runs the subclass hook under ControlsLocker so it cannot overlap a
        /// state or readback hook.
        /// </summary>
        public void ExecuteUserAction(ViewModelCommon.UserAction action)
        {
            
            BranelorLogger.BranelorLog.Log.Debug($"Action: {action.Action}, Key: {action.Key}");
            
            lock (ControlsLocker)
            {
                EvaluateUserAction(action);
            }
        }

        /// <summary>
        /// Subclass hook for user input, called with ControlsLocker held; the default ignores every
        /// action.
        /// </summary>
        protected virtual void EvaluateUserAction(ViewModelCommon.UserAction action)
        { }

        /// <summary>
        /// Returns true only when the action targets the modal box, the reply maps to a response
        /// other than Invalid, and the subclass reports it handled that response. Only then is the
        /// box disabled and hidden. Nothing is published here, so the caller must publish for
        /// clients to see the box close.
        /// </summary>
        protected bool CheckModal(ViewModelCommon.UserAction action)
        {
            var processed = false;
            if (action.Key == ModalMessageBox)
            {
                var response = _modalMessageProcessor.ProcessResponse(action.StringValue);
                if (response == ModalMessageResponse.Invalid)
                    return false;
                processed = OnModalMessageResponse(response, _modalMessageProcessor.Title);
                if (processed)
                {
                    Controls[ModalMessageBox].IsEnabled = false;
                    Controls[ModalMessageBox].IsVisible = false;
                }
            }

            return processed;
        }

        /// <summary>
        /// Called from OnStateChanged with publish set to true; the flag tells the override whether
        /// to publish its changes.
        /// </summary>
        protected virtual void EvaluateState(API.RenmeZa.SystemStates state, bool publish)
        { }

        protected virtual void ProcessReadbacks(Dictionary<string, string> readbacks)
        { }

        protected virtual void EvaluateDisState(API.RenmeZa.DisSystemStates state, bool publish)
        { }

        protected virtual void ProcessDisReadbacks(Dictionary<string, string> readbacks)
        { }

        protected virtual void ProcessDisData(int[] axisData, int[] calculatedData)
        { }

        /// <summary>
        /// A null request does nothing, which is how ViewModelManager passes "no message". The
        /// request is processed outside the lock, then the box is filled and shown under it. C#
        /// locks are re-entrant, so this can be called from a hook that already holds
        /// ControlsLocker, as GenerateUserActionError does.
        /// </summary>
        public void RequestModalMessage(ModalMessageRequest request, bool publish = false)
        {
            if (request is null)
                return;

            var requestOutput = _modalMessageProcessor.ProcessRequest(request);
            lock (ControlsLocker)
            {
                Controls[ModalMessageBox].IsVisible = true;
                Controls[ModalMessageBox].IsEnabled = true;
                Controls[ModalMessageBox].ToolTip = request.Title;
                Controls[ModalMessageBox].Text = request.Message;
                ((ControlSelection)Controls[ModalMessageBox]).AddItems(requestOutput);
                // With publish false, the open box reaches clients only with the next
                // PublishControlsChanged or with the initial control list.
                if (publish)
                    PublishControlsChanged();
            }
        }

        /// <summary>
        /// The null-conditional skips evaluating the arguments when nobody is subscribed, so
        /// without a subscriber FlushModifiedKeys is not called and the keys remain.
        /// </summary>
        protected void PublishControlsChanged()
        {
            ControlsChanged?.Invoke(this, new ControlsChangedEventArg(Controls.FlushModifiedKeys()));
        }

        /// <summary>
        /// Clears the pending keys without raising ControlsChanged, so those changes are never
        /// sent.
        /// </summary>
        protected void UndoControlsChanged()
        {
            Controls.FlushModifiedKeys();
        }

        /// <summary>
        /// The state is stored before taking the lock, so SystemState is current even while another
        /// hook holds ControlsLocker.
        /// </summary>
        private void OnStateChanged(object sender, API.RenmeZa.SystemStateEventArgs e)
        {
            _systemState = e.State;
            BranelorLogger.BranelorLog.Log.Debug($"state: {e.State}");
            
            lock (ControlsLocker)
            {
                EvaluateState(e.State, true);
            }
        }

        /// <summary>
        /// Shared by the Readbacks and PluginReadbacks events, so both kinds reach
        /// ProcessReadbacks.
        /// </summary>
        private void OnReadbacks(object sender, API.RenmeZa.SystemReadbacksEventArgs e)
        {
            lock (ControlsLocker)
            {
                ProcessReadbacks(e.Readbacks);
            }
        }

        private void OnDisStateChanged(object sender, API.RenmeZa.DisSystemStateEventArgs e)
        {
            _disSystemState = e.State;
            BranelorLogger.BranelorLog.Log.Debug($"state: {e.State}");
            
            lock (ControlsLocker)
            {
                EvaluateDisState(e.State, true);
            }
        }

        private void OnDisReadbacks(object sender, API.RenmeZa.SystemReadbacksEventArgs e)
        {
            lock (ControlsLocker)
            {
                ProcessDisReadbacks(e.Readbacks);
            }
        }

        /// <summary>
        /// Hands the raw axis values and the calculated values to the hook under the lock.
        /// </summary>
        private void OnDisData(object? sender, DataEventArgs e)
        {
            lock (ControlsLocker)
            {
                ProcessDisData(e.Axis, e.Calculated);
            }
        }
        
        /// <summary>
        /// Opens an error box with a single OK button and publishes it right away, then writes the
        /// same text to the error log.
        /// </summary>
        protected void GenerateUserActionError(string actionKey, ViewModelCommon.UserActions action)
        {
            var message = $"Unable to process user action with key: {actionKey}, and action {action}";
            RequestModalMessage(new ModalMessageRequest
            {
                Affirmative = "OK",
                Style = ModalMessageStyle.Affirmative,
                Title = "Error",
                Message = message
            }, publish: true);
            BranelorLogger.BranelorLog.Log.Error(message);
        }

        /// <summary>
        /// Checks an action against the control it names and applies valid values to that control.
        /// TextBox copies the text only after the control passes the check, ViewModelRequest is
        /// always valid, and any other action type is invalid. An invalid result opens the error
        /// modal before returning.
        /// </summary>
        protected bool ValidateAction(ViewModelCommon.UserAction action)
        {
            bool valid;
            switch (action.Action)
            {
                case ViewModelCommon.UserActions.PushButton:
                    valid = ValidateControl(action.Key);
                    break;
                case ViewModelCommon.UserActions.TextBox:
                    valid = ValidateControl(action.Key);
                    if (valid)
                    {
                        Controls[action.Key].Text = action.StringValue;
                        Controls[action.Key].OnPropertyChanged();
                    }
                    break;
                case ViewModelCommon.UserActions.ItemSelected:
                    valid = ValidateItemSelected(action.Key, action.StringValue);
                    break;
                case ViewModelCommon.UserActions.NumericalUpdate:
                    valid = ValidateNumericalUpdate(action.Key, action.Value);
                    break;
                case ViewModelCommon.UserActions.Toggle:
                    // Any positive Value means on: 1.0 turns the toggle on, while 0 or -1 turns it
                    // off.
                    valid = ValidateToggleSwitch(action.Key, action.Value > 0);
                    break;
                case ViewModelCommon.UserActions.ViewModelRequest:
                    valid = true;
                    break;
                default:
                    valid = false;
                    break;
            }

            if (!valid)
                GenerateUserActionError(action.Key, action.Action);
            return valid;
        }
        
        /// <summary>
        /// A missing key fails without a log line, and a disabled control fails with one; in both
        /// cases ValidateAction still shows the error modal.
        /// </summary>
        private bool ValidateControl(string controlKey)
        {
            if (!Controls.ContainsKey(controlKey))
                return false;
            if (!Controls[controlKey].IsEnabled)
            {
                BranelorLogger.BranelorLog.Log.Error("Action on disabled control, key: " + controlKey);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clamps to the range, then rounds to the number of decimals implied by Increment. With
        /// Minimum 0, Maximum 10 and Increment 0.1, an input of 12.345 becomes 10 and 3.456 becomes
        /// 3.5. A disabled control keeps its old value, but the method still raises
        /// OnPropertyChanged and returns true. Only a missing key or a control that is not
        /// numerical returns false.
        /// </summary>
        private bool ValidateNumericalUpdate(string controlKey, double value)
        {
            if (!Controls.ContainsKey(controlKey))
                return false;
            var control = Controls[controlKey] as ControlNumerical;
            if (control is null)
                return false;
            if (value > control.Maximum)
                value = control.Maximum;
            else if (value < control.Minimum)
                value = control.Minimum;
            if (control.IsEnabled)
            {
                int roundTo;
                // Matches the increment exactly, so any other value, such as 0.5 or 0.001, falls
                // to the default of three decimals.
                switch (control.Increment)
                {
                    case 1:
                        roundTo = 0;
                        break;
                    case 0.1:
                        roundTo = 1;
                        break;
                    case 0.01:
                        roundTo = 2;
                        break;
                    default:
                        roundTo = 3;
                        break;
                }
                control.Value = Math.Round(value, roundTo);
            }
            control.OnPropertyChanged();
            return true;
        }

        private bool ValidateItemSelected(string controlKey, string itemSelected)
        {
            if (!Controls.ContainsKey(controlKey))
                return false;
            var control = Controls[controlKey] as ControlSelection;
            if (control is null)
                return false;
            // An item not in Items, or a disabled control, leaves the selection as it was while
            // still returning true.
            var itemMatch = control.Items.Contains(itemSelected);
            if (control.IsEnabled && itemMatch)
            {
                control.ItemSelected = itemSelected;
            }
            control.OnPropertyChanged();
            return true;
        }

        private bool ValidateToggleSwitch(string controlKey, bool isOn)
        {
            if (!Controls.ContainsKey(controlKey))
                return false;
            var control = Controls[controlKey] as ControlToggle;
            if (control is null)
                return false;
            // A disabled toggle keeps its state, but the method still returns true.
            if (control.IsEnabled)
            {
                control.IsOn = isOn;
            }
            control.OnPropertyChanged();
            return true;
        }
        
        /// <summary>
        /// Returning true marks the reply as handled, which makes CheckModal hide and disable the
        /// box.
        /// </summary>
        protected abstract bool OnModalMessageResponse(ModalMessageResponse response, string Title);
    }
}
