using API.ViewModelCommon;
using Blazorise;
using Microsoft.AspNetCore.Components;
using SharedUI.Data;
using System;
using System.Threading;

namespace SharedUI.Pages
{
    /// <summary>
    /// Representation of the VR page.
    /// </summary>
    [Route("/VR")]
    public partial class VR : ComponentBase, IDisposable
    {
        // Timer is used to update the view if updates came from the view model
        private System.Threading.Timer? _timer = null;

        #region Services

        [Inject]
        private NavigationManager Navigation { get; set; } = null!;
        [Inject]
        private ViewModelService VM { get; set; } = null!;
        [Inject]
        private IVersionProvider VersionProvider { get; set; } = null!;

        #endregion
        #region Overrides


        /// <summary>
        /// Subscribe to ViewModel events and do intialization.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The timer is created stopped; OnChange arms it for a single immediate tick, so view
            // model events raised on other threads end in one render call.
            _timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;

            VM.Navigation.SetCurrentPage(Navigation.Uri);

            // With no status the page cannot show data, so it leaves for the disconnected page
            // without adding a history entry.
            if (VM.Status == Status.Disconnected)
                Navigation.NavigateTo("/Disconnected", false, false);
        }
        /// <summary>
        /// Release all resources allocated in this view.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
            // Unsubscribing keeps the view model from holding this disposed page through its event
            // lists.
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// This event handler is triggered when the timer elapses and refreshes the view.
        /// </summary>
        private void OnTimer(object? state)
        {
            // InvokeAsync is required because the timer callback runs on a thread pool thread, not
            // the renderer's dispatcher.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This event handler is triggered when the status or the view changes in the view model.
        /// </summary>
        private void OnChange()
        {
            // Due time 0 with an infinite period fires once now; several changes before the tick
            // may fold into one refresh.
            _timer?.Change(0, Timeout.Infinite);
        }
        #endregion
    }
}
