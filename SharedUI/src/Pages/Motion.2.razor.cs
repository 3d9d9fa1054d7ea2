/*
 * The Motion page's code-behind binds its controls to named values held by the injected
 * ViewModelService, so the page keeps no copy of the settings itself. On initialization it creates
 * a stopped timer, subscribes to the service's status and view-update events, records the current
 * page, and redirects to "/Disconnected" if the service already reports that status. Each event
 * arms the timer for one immediate tick, and the timer callback queues a re-render on the
 * component's dispatcher. Dispose releases the timer and removes both event handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using API.ViewModelCommon;
using SharedUI.Data;
using Blazorise;
using Microsoft.AspNetCore.Components;

namespace SharedUI.Pages
{
    public partial class Motion : ComponentBase, IDisposable
    {
        /// <summary>
        /// Created in OnInitialized with due time and period both Infinite, so it stays idle until
        /// OnChange arms it.
        /// </summary>
        private Timer _timer = default!;
        /// <summary>
        /// Each of these properties passes straight through to VM under a fixed key string, so
        /// every render reads the service's current value and every UI change is forwarded at once;
        /// a key must match the name the service uses.
        /// </summary>
        private double GlobalSlider
        {
            get => VM.GetValue("Slider12Global");
            set => VM.SetValue("Slider12Global", value);
        }
        private bool GasPitchEnabled
        {
            get => VM.IsOn("Toggle14GasPitch");
            set => VM.SetToggle("Toggle14GasPitch", value);
        }
        private double GasPitchSlider
        {
            get => VM.GetValue("Slider22GasPitch");
            set => VM.SetValue("Slider22GasPitch", value);
        }
        private double PitchSlider
        {
            get => VM.GetValue("Slider2Pitch");
            set => VM.SetValue("Slider2Pitch", value);
        }
        private double PitchSmoothing
        {
            get => VM.GetValue("Slider7SmoothingPitch");
            set => VM.SetValue("Slider7SmoothingPitch", value);
        }
        private double ShiftSlider
        {
            get => VM.GetValue("Slider20Shift");
            set => VM.SetValue("Slider20Shift", value);
        }
        private double ShiftSmoothing
        {
            get => VM.GetValue("Slider21SmoothingShift");
            set => VM.SetValue("Slider21SmoothingShift", value);
        }
        private double RollSlider
        {
            get => VM.GetValue("Slider3Roll");
            set => VM.SetValue("Slider3Roll", value);
        }
        private double RollSmoothing
        {
            get => VM.GetValue("Slider8SmoothingRoll");
            set => VM.SetValue("Slider8SmoothingRoll", value);
        }
        private double HeaveSlider
        {
            get => VM.GetValue("Slider4Heave");
            set => VM.SetValue("Slider4Heave", value);
        }
        private double HeaveSmoothing
        {
            get => VM.GetValue("Slider9SmoothingHeave");
            set => VM.SetValue("Slider9SmoothingHeave", value);
        }
        private double EnvironmentSlider
        {
            get => VM.GetValue("Slider1Environment");
            set => VM.SetValue("Slider1Environment", value);
        }
        private double EnvironmentSmoothing
        {
            get => VM.GetValue("Slider6SmoothingEnvironment");
            set => VM.SetValue("Slider6SmoothingEnvironment", value);
        }
        private double EnvironmentInclinationsDK2
        {
            get => VM.GetValue("Slider13RoadIncAllocDK2");
            set => VM.SetValue("Slider13RoadIncAllocDK2", value);
        }
        private double EnvironmentInclinationsDK6
        {
            get => VM.GetValue("Slider14RoadIncAllocDK6");
            set => VM.SetValue("Slider14RoadIncAllocDK6", value);
        }
        private double ImpactsSlider
        {
            get => VM.GetValue("Slider15SuspensionImpacts");
            set => VM.SetValue("Slider15SuspensionImpacts", value);
        }
        private double ImpactsSensitivity
        {
            get => VM.GetValue("Slider16SensitivitySuspensionImpacts");
            set => VM.SetValue("Slider16SensitivitySuspensionImpacts", value);
        }
        private double ImpactsBoost
        {
            get => VM.GetValue("Slider18BoostSuspensionImpacts");
            set => VM.SetValue("Slider18BoostSuspensionImpacts", value);
        }
        private double RoadSlider
        {
            get => VM.GetValue("Slider5RoadVibrations");
            set => VM.SetValue("Slider5RoadVibrations", value);
        }
        private double RoadSensitivity
        {
            get => VM.GetValue("Slider17SensitivityRoadVibrations");
            set => VM.SetValue("Slider17SensitivityRoadVibrations", value);
        }
        private double RoadBoost
        {
            get => VM.GetValue("Slider19BoostRoadVibrations");
            set => VM.SetValue("Slider19BoostRoadVibrations", value);
        }
        private double EngineSlider
        {
            get => VM.GetValue("Slider10EvIntensity");
            set => VM.SetValue("Slider10EvIntensity", value);
        }
        private double EvDistributionSlider
        {
            get => VM.GetValue("Slider11EvDistribution");
            set => VM.SetValue("Slider11EvDistribution", value);
        }
        /// <summary>
        /// Drives the road vibrations advanced dialog: OnClickRoadVibrationsAdvance sets it and
        /// HideModal clears it.
        /// </summary>
        private bool _modalVisibleRoadVibrations;
        private void OnClickRoadVibrationsAdvance()
        {
            _modalVisibleRoadVibrations = true;
        }
        /// <summary>
        /// Returns a completed Task so it can serve where an asynchronous callback is expected.
        /// </summary>
        private Task HideModal()
        {
            _modalVisibleRoadVibrations = false;
            return Task.CompletedTask;
        }

        private string SelectedValueGame
        {
            get => VM.GetSelected("Selection1Game");
            // Uses the string overload of SetSelection, unlike the integer overload used for the
            // profile command below.
            set => VM.SetSelection("Selection1Game", (string)value);
        }
        public bool IsProfilesVisible { get; set; }
        public bool IsProfilesPrompt { get; set; }
 
        /// <summary>
        /// The recent profile name is selected first, and only then is the OpenRecent command
        /// issued, as the command's integer value, through the commands selection.
        /// </summary>
        private void OpenRecent(string name)
        {
            VM.SetSelection("Selection6ProfilesRecent", name);
            VM.SetSelection("Selection7ProfilesCommands", (int)ViewModelService.ProfileCommands.OpenRecent);
        }
        /// <summary>
        /// Completes immediately without touching any state.
        /// </summary>
        private Task OnChanged(FileChangedEventArgs e)
        {
            return Task.CompletedTask;
        }

        protected override void OnInitialized()
        {
            // Events are subscribed only after the timer exists, so OnChange never sees it missing
            // once initialization has run.
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;
            VM.Navigation.SetCurrentPage(Navigation.Uri);

            // Checked after subscribing, so a later status change still reaches OnChange even when
            // the page stays.
            if(VM.Status == Status.Disconnected)
            {
                Navigation.NavigateTo("/Disconnected");
            }
        }
        public void Dispose()
        {
            // The null check covers a Dispose that runs before OnInitialized has assigned the
            // timer.
            _timer?.Dispose();
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }
        /// <summary>
        /// Runs on a thread pool thread, so StateHasChanged has to go through InvokeAsync to reach
        /// the renderer's dispatcher.
        /// </summary>
        private void OnTimer(object? state)
        {
            // This is called from a thread, need invoking
            InvokeAsync(StateHasChanged);
        }
        private void OnChange()
        {
            // Due time 0 with period Infinite schedules one immediate callback, reusing the single
            // timer instead of re-rendering directly from the event's thread.
            _timer?.Change(0, Timeout.Infinite);
        }
        /// <summary>
        /// These services are set by dependency injection before OnInitialized runs.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
        [Inject]
        private SharedUI.Data.ViewModelService VM { get; set; } = default!;
        [Inject]
        private IVersionProvider VersionProvider { get; set; } = default!;
    }
}
