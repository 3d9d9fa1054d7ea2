/*
 * Shows a page for when the service has stopped, counts down from ten seconds, and then asks the
 * view model to start the server application; a Start button makes the same request at once. On
 * initialization it sends the user to the root if the view model already reports Connected. It
 * then subscribes to view-model status and view updates and records the current page. One timer is
 * fired on demand by view-model events to re-render, and a second one-second timer drives the
 * countdown. Dispose releases both timers and removes both handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using SharedUI.Data;
using Blazorise;
using Microsoft.AspNetCore.Components.Web;
using API.ViewModelCommon;

namespace SharedUI.Pages
{
    [Route("/Disconnected")]
    public class Disconnected :ComponentBase, IDisposable
    {
        [Inject]
        NavigationManager Navigation { get; set; } = default!;
        [Inject]
        ViewModelService VM { get; set; } = default!;

        [Inject]
        IVersionProvider VersionProvider { get; set; } = default!;

        #region Methods
        /// <summary>
        /// Builds a light-text Div holding a fixed paragraph, a paragraph bound to _startMessage,
        /// and a full-width primary Start button that calls OnButtonClick.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Blazorise.Div>(0);
            __builder.AddAttribute(1, "Style", "position:relative; margin-top:10px; margin-left:10px; width:100%; cursor:pointer");
            __builder.AddAttribute(2, "TextColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TextColor>(Blazorise.TextColor.Light));
            __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Blazorise.Paragraph>(4);
                __builder2.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(6, "\r\n        RenmeZa service stopped unexpectedly.\r\n    ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(7, "\r\n    ");
                __builder2.OpenComponent<Blazorise.Paragraph>(8);
                __builder2.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(10, _startMessage);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(11, "\r\n    ");
                __builder2.OpenComponent<Blazorise.Button>(12);
                __builder2.AddAttribute(13, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Color>(Blazorise.Color.Primary));
                __builder2.AddAttribute(14, "Block", true);
                __builder2.AddAttribute(15, "Clicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnButtonClick)));
                // Evaluated on every render, so the button's enabled state follows VM.IsWebUi()
                // each time the page re-renders.
                __builder2.AddAttribute(16, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(VM.IsWebUi()));
                __builder2.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(18, "\r\n        Start\r\n    ");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        #endregion
        #region Properties

        /// <summary>
        /// The setter keeps _startMessage in step with the count, so setting 9 yields "Auto
        /// starting in 9 seconds.".
        /// </summary>
        private int StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                _startMessage = $"Auto starting in {_startTime} seconds.";
            }
        }
        #endregion
        #region Life cycle
        protected override void OnInitialized()
        {
            if(VM.Status == Status.Connected)
            {
                // Initialization carries on after navigating, so the timers and subscriptions
                // below still exist and Dispose must release them.
                Navigation.NavigateTo("/", false);
            }
            // Infinite due time and period leave this timer idle until OnChange triggers it.
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;
            VM.Navigation.SetCurrentPage(Navigation.Uri);
            // One-shot timer due in 1000 ms. OnStartTimer re-arms it, so each tick waits a second
            // after the previous callback. StartTime is set to 10 just below, before the first
            // tick.
            _startTimer = new Timer(OnStartTimer, null, 1000, Timeout.Infinite);
            StartTime = 10;
        }
        public void Dispose()
        {
            _timer?.Dispose();
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
            _startTimer?.Dispose();
        }
        #endregion
        #region Events

        void OnTimer(object? state)
        {
            // It is necessary to invoke StateHasChanged on the component dispatcher thread
            _ = InvokeAsync(StateHasChanged);
        }

        void OnChange()
        {
            // Due time zero with no period runs OnTimer once right away, so each event causes one
            // re-render.
            _timer?.Change(0, Timeout.Infinite);
        }

        void OnStartTimer(object? state)
        {
            // Goes through the property so the message is updated too. Starting from 10, the tenth
            // tick reaches 0, requests the start, and leaves the timer un-armed, which ends the
            // countdown.
            StartTime = _startTime - 1;
            if (_startTime <= 0)
            {
                VM.StartServerApplication();
            }
            else
            {
                _startTimer?.Change(1000, Timeout.Infinite);
                // Re-renders so the new count is shown. On the final tick no re-render is
                // requested.
                _ = InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// Requests the start at once and returns a completed task because the call is synchronous.
        /// </summary>
        private Task OnButtonClick()
        {
            VM.StartServerApplication();
            return Task.CompletedTask;
        }
        #endregion
        /// <summary>
        /// Timer that re-renders the page when the view model changes.
        /// </summary>
        private Timer? _timer;
        /// <summary>
        /// Countdown timer, re-armed one tick at a time.
        /// </summary>
        private Timer? _startTimer;
        private string? _startMessage;
        private int _startTime;
    }
}
