/*
 * Backs a Blazor page that lets the user pick a game and edit one numeric UDP port setting held by
 * the injected ViewModelService. Picking a game loads the stored value for its key into a modal.
 * Blazorise validation checks that value against the service's minimum and maximum, and saving
 * writes it back. View-model status and update events are funnelled through a one-shot timer that
 * re-renders the page on the renderer's context.
 */
using API.ViewModelCommon;
using Blazorise;
using Microsoft.AspNetCore.Components;
using SharedUI.Data;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SharedUI.Pages
{
    public partial class Game : ComponentBase, IDisposable
    {
        /// <summary>
        /// Created idle in OnInitialized, with infinite due time and period, so it fires only after
        /// OnChange arms it.
        /// </summary>
        private Timer _timer = null;

        private bool _modalVisible = false;
        /// <summary>
        /// This key is passed to VM.GetValue, SetValue, GetMin and GetMax. It keeps the last chosen
        /// key until another game is selected.
        /// </summary>
        private string _selectedGameUdpKey = string.Empty;

        private double? _port = null;
        private bool _portValid = false;
        private bool _primaryButtonDisabled = false;
        private Validations _validations = null;
        private string _selectedTab = "Automobilista2";

        protected override void OnInitialized()
        {
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;
            VM.Navigation.SetCurrentPage(Navigation.Uri);
            // A disconnected view model sends the user to the Disconnected page instead of showing
            // the settings.
            if (VM.Status == Status.Disconnected)
            {
                Navigation.NavigateTo("/Disconnected");
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
            // Unsubscribing stops the view model from calling into a disposed component.
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }

        private void OnTimer(object state)
        {
            // InvokeAsync moves the render onto the renderer's context, because timer callbacks
            // run on a thread-pool thread.
            InvokeAsync(StateHasChanged);
        }

        private void OnChange()
        {
            // A due time of 0 with an infinite period fires OnTimer once. Repeated events reuse
            // the same timer rather than creating new ones.
            _timer?.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// The getter derives its result only from _portValid. The value stored by the setter is
        /// not read here.
        /// </summary>
        private bool PrimaryButtonDisabled 
        { 
            get
            {
                return !_portValid;
            }
            set
            {
                _primaryButtonDisabled = value;
            }
        }

        private Task HideModal()
        {
            _modalVisible = false;
            return Task.CompletedTask;
        }

        private void OnGameSelected(int index)
        {
            string tab = string.Empty;
            // Indexes 0 and 1 share the same tab while saving to different keys. An index outside
            // 0 to 9 leaves tab empty and keeps the previous key, whose value is then reloaded.
            switch(index)
            {
                case 0:
                {
                    _selectedGameUdpKey = "Numerical9BngUdpPortGauges";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 1:
                {
                    _selectedGameUdpKey = "Numerical8BngUdpPortMotion";
                    tab = "Numerical9BngUdpPortGauges";
                    break;
                }
                case 2:
                {
                    _selectedGameUdpKey = "Numerical3Dr2UdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 3:
                {
                    _selectedGameUdpKey = "Numerical4F12021UdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 4:
                {
                    _selectedGameUdpKey = "Numerical11F123UdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 5:
                {
                    _selectedGameUdpKey = "Numerical12FH5UdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 6:
                {
                    _selectedGameUdpKey = "Numerical13FM8UdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 7:
                {
                    _selectedGameUdpKey = "Numerical5KkUdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 8:
                {
                    _selectedGameUdpKey = "Numerical10WrcgUdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
                case 9:
                {
                    _selectedGameUdpKey = "Numerical14WrcUdpPort";
                    tab = _selectedGameUdpKey;
                    break;
                }
            }
            _port = VM.GetValue(_selectedGameUdpKey);
            // Re-runs ValidatePort against the freshly loaded value, so the error state and
            // _portValid match it before the modal opens. This step is skipped while _validations
            // is still null.
            _validations?.ValidateAll();
            _selectedTab = tab;
            _modalVisible = true;
        }

        private Task OnSaveClicked()
        {
            // Only a null value blocks saving, and the modal then stays open.
            if(_port != null)
            {
                VM.SetValue(_selectedGameUdpKey, (double)_port);
                _modalVisible = false;
            }
            return Task.CompletedTask;
        }

        private void ValidatePort(ValidatorEventArgs e)
        {
            // A null _port makes both lifted comparisons false, so an empty field is an error. The
            // bounds are inclusive: with a minimum of 1024 and a maximum of 65535, 1024 passes and
            // 65536 fails.
            if (_port >= VM.GetMin(_selectedGameUdpKey) && _port <= VM.GetMax(_selectedGameUdpKey))
            {
                e.Status = ValidationStatus.Success;
                _portValid = true;
            }
            else
            {
                e.Status = ValidationStatus.Error;
                _portValid = false;
            }
            // Re-rendering lets the primary button pick up the new _portValid.
            InvokeAsync(StateHasChanged);
        }

        public Task PortChanged(double? value)
        {
            _port = value;
            return Task.CompletedTask;
        }

        private Task OnSelectedTabChanged(string name)
        {
            _selectedTab = name;
            return Task.CompletedTask;
        }

        private string GetTabText()
        {
            string text = VM.GetText(_selectedTab);
            // Built-in display names are used only when the service has no text for the tab. Any
            // other tab name is shown as it stands.
            if (text == string.Empty)
            {
                switch (_selectedTab)
                {
                    case "Automobilista2":
                        text = "Automobilista 2";
                        break;
                    case "ProjectCars2":
                        text = "Project CARS 2";
                        break;
                    case "ProjectCars3":
                        text = "Project CARS 3";
                        break;
                    default:
                        text = _selectedTab;
                        break;
                }
            }
            return text;
        }

        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private ViewModelService VM { get; set; }
        [Inject] private IVersionProvider VersionProvider { get; set; }
    }
}
