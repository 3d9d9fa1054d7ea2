/*
 * Code-behind for the settings page that redraws itself when the shared view model reports status
 * or view changes. Both events go through OnChange, which fires a one-shot timer whose callback
 * queues a re-render. On load the page records itself as the current page and redirects when the
 * view model is disconnected. Paired Enter/Leave handlers swap a thin light border on and off for
 * each section, and Dispose unhooks the events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;

namespace SharedUI.Pages
{
    public partial class Settings : ComponentBase, IDisposable
    {
        [Inject] NavigationManager Navigation { get; set; }
        [Inject] SharedUI.Data.ViewModelService VM { get; set; }
        [Inject] IVersionProvider VersionProvider { get; set; }

        /// <summary>
        /// One-shot timer reused for every change event, so one instance queues all re-renders.
        /// </summary>
        private System.Threading.Timer _timer;
        private IFluentBorder _borderAuto;
        private IFluentBorder _borderGame;
        private IFluentBorder _borderWeb;
        private IFluentBorder _borderVr;
        private IFluentBorder _borderRc;

        protected override void OnInitialized()
        {
            // Infinite due time and period create the timer disarmed; it fires only after OnChange
            // calls Change.
            _timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;
            VM.Navigation.SetCurrentPage(Navigation.Uri);
            if (VM.Status == API.ViewModelCommon.Status.Disconnected)
                Navigation.NavigateTo("/Disconnected", false);

            _borderAuto = Border.Is0;
            _borderGame = Border.Is0;
            _borderWeb = Border.Is0;
            _borderVr = Border.Is0;
        }

        public void Dispose()
        {
            _timer?.Dispose();
            // Unsubscribing stops the longer-lived view model from calling back into a disposed
            // component.
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }

        private void OnTimer(object state)
        {
            // The timer callback runs on a thread-pool thread, so InvokeAsync moves
            // StateHasChanged onto the renderer's context.
            InvokeAsync(StateHasChanged);
        }

        private void OnChange()
        {
            // A due time of 0 with an infinite period fires the callback once, right away.
            _timer?.Change(0, Timeout.Infinite);
        }

        private Task EnterAuto()
        {
            // Blazor re-renders after an event handler completes, so the new border shows without
            // calling StateHasChanged.
            _borderAuto = Border.Is1.Light;
            return Task.CompletedTask;
        }

        private Task LeaveAuto()
        {
            _borderAuto = Border.Is0;
            return Task.CompletedTask;
        }

        private Task EnterGame()
        {
            _borderGame = Border.Is1.Light;
            return Task.CompletedTask;
        }

        private Task LeaveGame()
        {
            _borderGame = Border.Is0;
            return Task.CompletedTask;
        }

        private Task EnterWeb()
        {
            _borderWeb = Border.Is1.Light;
            return Task.CompletedTask;
        }

        private Task LeaveWeb()
        {
            _borderWeb = Border.Is0;
            return Task.CompletedTask;
        }

        private Task EnterVr()
        {
            _borderVr = Border.Is1.Light;
            return Task.CompletedTask;
        }

        private Task LeaveVr()
        {
            _borderVr = Border.Is0;
            return Task.CompletedTask;
        }

        private Task EnterRc()
        {
            _borderRc = Border.Is1.Light;
            return Task.CompletedTask;
        }

        private Task LeaveRc()
        {
            _borderRc = Border.Is0;
            return Task.CompletedTask;
        }
    }
}
