/*
 * Keeps the Web UI page in sync with the view model. On initialization it creates a stopped timer,
 * subscribes to the view model's status and view-update events, records the current page and sends
 * the user to /Disconnected if there is no connection. Each event arms the timer once, and the
 * timer callback re-renders the page on the component's dispatcher. Dispose disposes the timer and
 * unsubscribes. GetIpAddresses probes every IPv4 address on active interfaces with an HTTP request
 * and reports whether each one answers.
 */
using API.ViewModelCommon;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SharedUI.Data;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SharedUI.Pages
{
    /// <summary>
    /// Representation of the Web UI page.
    /// </summary>
    [Route("/WebUI")]
    public partial class WebUI : ComponentBase, IDisposable
    {
        // Timer is used to update the view if updates came from the view model
        private System.Threading.Timer? _timer = null;
        /// <summary>
        /// Starts as None and becomes Secondary in OnInitialized.
        /// </summary>
        Background _entryBackground = Background.None;

        #region Services

        [Inject]
        private IJSRuntime JsRuntime { get; set; } = null!;
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;
        [Inject]
        private ViewModelService VM { get; set; } = null!;
        [Inject]
        private IVersionProvider VersionProvider { get; set; } = null!;
        #endregion

        private async Task<Dictionary<string, string>> GetIpAddresses()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
            var httpClient = new HttpClient();

            // Get all available interfaces
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Skips interfaces that are down or of loopback type, descriptions containing
                // "oopback" (matching "Loopback" and "loopback"), and names containing
                // "vEthernet".
                if (networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback 
                    && !networkInterface.Description.Contains("oopback") && !networkInterface.Name.Contains("vEthernet"))
                {
                    // Only add IPv4 addresses
                    foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        // Any family other than IPv6 passes, so this keeps the IPv4 addresses.
                        if (ip.Address.AddressFamily != AddressFamily.InterNetworkV6)
                        {
                            var address = "http://" + ip.Address.ToString();
                            if (address == "http://192.168.153.1")
                                continue;

                            HttpResponseMessage? httpResponse = null;
                            try
                            {
                                // ResponseHeadersRead completes once the headers arrive, which is
                                // enough because only the status code is read.
                                httpResponse = await httpClient.GetAsync(address, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                            }
                            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                            {
                            }

                            var entry = networkInterface.Name + "\n" + networkInterface.Description + "\nStatus: ";
                            // A null response (refused connection or timeout) and a non-success
                            // status both count as Not Running.
                            entry += httpResponse != null && httpResponse.IsSuccessStatusCode ? "Running" : "Not Running";

                            result.Add(address, entry);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Subscribe to ViewModel events and do intialization.
        /// </summary>
		protected override void OnInitialized()
        {
            base.OnInitialized();
            // Infinite due time and period keep the timer idle until OnChange arms it.
            _timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;

            VM.Navigation.SetCurrentPage(Navigation.Uri);
            _entryBackground = Background.Secondary;

            if (VM.Status == Status.Disconnected)
                Navigation.NavigateTo("/Disconnected", false, false);
        }
        /// <summary>
        /// Release all resources allocated in this view.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            // With the field null, a late OnChange does nothing through the null-conditional call.
            _timer = null;
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }
        #region Event handlers

        /// <summary>
        /// This event handler is triggered when the timer elapses and refreshes the view.
        /// </summary>
        private void OnTimer(object? state)
        {
            // Timer callbacks run on a thread-pool thread, so InvokeAsync is needed to run
            // StateHasChanged on the renderer's context.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This event handler is triggered when the status or the view changes in the view model.
        /// </summary>
        private void OnChange()
        {
            // Due time 0 fires the callback once right away, and an infinite period stops it from
            // repeating.
            _timer?.Change(0, Timeout.Infinite);
        }
        #endregion
    }
}
