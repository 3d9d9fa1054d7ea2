/*
 * Renders the log page as a Blazorise panel listing every log entry from the view model, with
 * alternating backgrounds and a light border on the last entry. The component subscribes to the
 * view model's status and view-update events. Each event fires a one-shot timer that re-renders
 * the component, and when the log flags a new entry it also clears the flag and asks JavaScript to
 * scroll to the bottom. Unless the status is disconnected, in which case the page redirects, a
 * separate one-shot timer scrolls once shortly after initialization. Dispose stops both timers and
 * unsubscribes the handlers.
 */
using System;
using System.Threading;
using API.ViewModelClient;
using API.ViewModelCommon;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SharedUI.Pages
{
    [Route("/Log")]
    public class Log : ComponentBase, IDisposable
    {
        [Inject] private IJSRuntime JsRuntime { get; set; }

        [Inject] private NavigationManager Navigation { get; set; }

        [Inject] private Data.ViewModelService VM { get; set; }

        [Inject] private IVersionProvider VersionProvider { get; set; }


        private System.Threading.Timer _timer; // Updates UI

        private System.Threading.Timer _scrollTimer; // Scroll to latest
        /// <summary>
        /// Set back to Secondary at the start of each render, so the alternation does not depend on
        /// how many entries the previous render drew.
        /// </summary>
        private Background _entryBackground;
        private IFluentBorder _entryBorder;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Div>(0);
            builder.AddAttribute(1, "Style", "position:relative; margin-top:5px; margin-left:11px; width:calc(100% - 5px); height:calc(100% - 16px); cursor:default;");
            builder.AddAttribute(2, "TextColor", TextColor.Light);
            builder.AddAttribute(3, "Border", Border.Is1.Primary.OnAll);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderLogPanel);
            builder.CloseComponent();
        }

        private void RenderLogPanel(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Div>(5);
            builder.AddAttribute(6, "id", "log");
            builder.AddAttribute(7, "Background", Background.Info);
            builder.AddAttribute(8, "Style", "position:absolute; overflow-y:auto; width:100%; height:100%;");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderEntries);
            builder.CloseComponent();
        }

        private void RenderEntries(RenderTreeBuilder builder)
        {
            _entryBackground = Background.Secondary;
            var i            = 0;
            // The count used for the last-entry check is read from this same result, so it always
            // matches what the loop walks.
            var entries      = VM.Log.GetCopy();

            foreach (var entry in entries)
            {
                _entryBorder = Border.Is0;

                // Only the final entry gets the light border; with three entries, i is 2 on the
                // last one.
                if (i == entries.Count - 1)
                {
                    _entryBorder = Border.Is1.Light;
                }

                // The child-content lambdas run later, while this Div renders, and read this
                // per-entry local.
                var current = entry;

                builder.OpenComponent<Div>(10);
                builder.AddAttribute(11, "Background", _entryBackground);
                builder.AddAttribute(12, "Border", _entryBorder);
                builder.AddAttribute(13, "TextColor", TextColor.Light);
                builder.AddAttribute(14, "Padding", Padding.Is2);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(entryBuilder =>
                {
                    entryBuilder.OpenComponent<Div>(16);
                    entryBuilder.AddAttribute(17, "Margin", Margin.Is0.FromBottom);
                    entryBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(19, current.Entry)));
                    entryBuilder.CloseComponent();

                    entryBuilder.AddMarkupContent(20, "\r\n                    ");

                    entryBuilder.OpenComponent<Text>(21);
                    entryBuilder.AddAttribute(22, "TextColor", TextColor.Warning);
                    entryBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(timeBuilder => timeBuilder.AddContent(24, current.Time.ToString())));
                    entryBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                // Alternates colours, so three entries render as Secondary, Info, Secondary.
                _entryBackground = _entryBackground == Background.Secondary ? Background.Info : Background.Secondary;
                i++;
            }
        }

        protected override void OnInitialized()
        {
            // Created disabled, with infinite due time and period; OnChange arms it to fire once
            // immediately.
            _timer = new (OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates   += OnChange;

            VM.Navigation.SetCurrentPage(Navigation.Uri);

            _entryBackground = Background.Secondary;


            if (VM.Status == Status.Disconnected)
            {
                // Neither forces a full reload nor replaces the current history entry.
                Navigation.NavigateTo("/Disconnected", false, false);
            }
            else
            {
                // Fires once after 250 ms and does not repeat.
                _scrollTimer = new (OnScroll, null, 250, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose(); // Stop the timer
            // With the field null, OnChange no longer arms the timer and OnLatest skips the script
            // call.
            _timer = null;
            _scrollTimer?.Dispose();
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates   -= OnChange;
        }

        private void OnTimer(object? state)
        {
            // Timer callbacks run on a thread-pool thread, so InvokeAsync marshals the re-render
            // onto the component's dispatcher.
            InvokeAsync(StateHasChanged);
        }

        private void OnChange()
        {
            // A re-render is scheduled for every event, whether or not a new log entry arrived.
            _timer?.Change(0, Timeout.Infinite);

            if (!VM.Log.IsNewEntry)
            {
                return;
            }

            // Clearing the flag means later events without a new entry only re-render and do not
            // scroll again.
            VM.Log.IsNewEntry = false;

            OnLatest();
        }

        private void OnScroll(object? state)
        {
            OnLatest();
        }

        /// <summary>
        /// Declared async void because it is called from the event handler and the timer callback,
        /// which cannot await it.
        /// </summary>
        private async void OnLatest()
        {
            if (_timer != null)
            {
                try
                {
                    // Awaited so that a lost client circuit surfaces here as the exception caught
                    // below.
                    await JsRuntime.InvokeVoidAsync("OnLogScrollBottom");
                }
                catch (JSDisconnectedException)
                {
                    // The client circuit is gone, so there is no view left to scroll.
                }
            }
        }
    }
}
