/*
 * Renders a live telemetry and control page for a radio-controlled setup using Blazorise
 * components built directly with RenderTreeBuilder, with almost every shown value, label, limit
 * and enabled state read from the injected view model by string key. BuildRenderTree lays out the
 * status alert, IMU table, device labels, four sliders and the device log, delegating to small
 * helpers that each open their own region so their inner sequence numbers restart at zero. View
 * model notifications arm a one-shot timer whose callback re-renders through InvokeAsync. Button
 * clicks and the two writable sliders push changes back through ButtonClick and SetValue, and
 * Dispose tears down the timer and the event subscriptions.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SharedUI.Pages
{
    [Route("/RadioControlled")]
    public class RadioControlled : ComponentBase, IDisposable
    {
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private SharedUI.Data.ViewModelService VM { get; set; }
        [Inject] private Blazorise.IVersionProvider VersionProvider {get;set;}

        /// <summary>
        /// One-shot timer used only to trigger a re-render; it is created stopped and restarted by
        /// OnChange.
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// The setter is empty, so a drag on this slider never reaches the view model, and the
        /// slider's Value is read from the view model again on every render.
        /// </summary>
        private double SteeringSlider { get {return VM.GetValue("DisSlider1Steering");} set { } }
        private double PedalsSlider { get {return VM.GetValue("DisSlider2ThrottleBrakes");} set { } }
        /// <summary>
        /// Unlike the first two sliders, this one writes through to the view model under the same
        /// key it reads.
        /// </summary>
        private double ThrottleMaxSlider { get {return VM.GetValue("DisSlider3ThrottleMax");} set {VM.SetValue("DisSlider3ThrottleMax", value);} }
        private double BrakesMaxSlider { get {return VM.GetValue("DisSlider4BrakesMax");} set {VM.SetValue("DisSlider4BrakesMax", value);} }

        private const string SectionStyle = "position:relative; margin-top:10px; width:100%; cursor:default;";
        private const string TableStyle = "position:relative; margin-top:5px; cursor:default;";

        /// <summary>
        /// Each top-level block gets a fixed literal sequence number (0 to 11) so Blazor's diff can
        /// match blocks between renders; helpers wrap their output in regions, so nested numbers
        /// may reuse 0, 1, 2.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            RenderDiv(builder, 0, "position:relative; top:10px;", null, alertArea =>
            {
                alertArea.OpenComponent<Alert>(0);
                alertArea.AddAttribute(1, "Background", Background.Info);
                alertArea.AddAttribute(2, "Visible", true);
                alertArea.AddAttribute(3, "TextColor", TextColor.Light);
                alertArea.AddAttribute(4, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.OpenComponent<Heading>(0);
                    alert.AddAttribute(1, "Size", HeadingSize.Is4);
                    alert.AddAttribute(2, "ChildContent", (RenderFragment)(heading => heading.AddContent(0, VM.GetDisState())));
                    alert.CloseComponent();
                    alert.OpenComponent<Paragraph>(3);
                    alert.AddAttribute(4, "ChildContent", (RenderFragment)(paragraph =>
                    {
                        // When the view model hides the main button, the paragraph is rendered
                        // empty rather than omitted.
                        if (VM.IsVisible("DisButton1Main"))
                        {
                            RenderActionButton(paragraph, 0, "DisButton1Main", OnButtonClick);
                        }
                    }));
                    alert.CloseComponent();
                }));
                alertArea.CloseComponent();
            });

            RenderSectionTitle(builder, 1, SectionStyle, "IMU Data");

            // The columns inside are absolutely positioned in a relatively positioned div, so they
            // overlap at set left offsets and add no height to the page flow.
            RenderDiv(builder, 2, TableStyle, TextColor.Light, imu =>
            {
                RenderLabelColumn(imu, 0, "position:absolute; width: 100px; text-align:left;",
                    "Pitch", "Roll", "Heave", "Surge", "Sway", "Speed");
                RenderValueColumn(imu, 1, "position:absolute; left:60px; width: 50px; text-align:left;",
                    "RbImuPitch", "RbImuRoll", "RbImuHeave", "RbImuSurge", "RbImuSway", "RbImuSpeed");
                RenderLabelColumn(imu, 2, "position:absolute;left:110px; width: 50px; text-align:left;",
                    "degrees", "degrees", "m/s^2", "m/s^2", "m/s^2", "m/s");
                RenderDiv(imu, 3, "position:absolute;left:180px; width: 180px; text-align:left;", null, zeroCal =>
                {
                    RenderActionButton(zeroCal, 0, "DisButton2ZeroCal", OnButtonClickZeroCal);
                });
            });
            // Six line breaks reserve vertical space for the six IMU rows, because the absolutely
            // positioned columns above take up none.
            builder.AddMarkupContent(3, "<br><br><br><br><br><br>");

            RenderSectionTitle(builder, 4, SectionStyle, "Steering & Pedals");

            RenderDiv(builder, 5, TableStyle, TextColor.Light, devices =>
            {
                RenderLabelColumn(devices, 0, "position:absolute; width: 70px; text-align:left;",
                    "Steering", "Pedals");
                RenderValueColumn(devices, 1, "position:absolute; left:80px; width: 300px; text-align:left;",
                    "DisLabel1SteeringDevice", "DisLabel2PedalsDevice");
                // Two breaks reserve space for the two device rows, for the same reason as the IMU
                // table.
                devices.AddMarkupContent(2, "<br><br>");
            });

            // The same property is passed three ways: the getter supplies Value, the setter
            // handles ValueChanged, and the lambda serves as ValueExpression. Whole-number step
            // and format suit these two sliders, which have no step buttons.
            RenderSliderBlock(builder, 6, SectionStyle, "Steering", "DisSlider1Steering", "0", 1d,
                () => SteeringSlider, value => SteeringSlider = value, () => SteeringSlider, false);
            RenderSliderBlock(builder, 7, "position:relative; margin-top:0px; width:100%; cursor:default;", "Pedals", "DisSlider2ThrottleBrakes", "0", 1d,
                () => PedalsSlider, value => PedalsSlider = value, () => PedalsSlider, false);
            // Step 0.1 with format "0.0" and step buttons: if the view model returns 0.5, pressing
            // "-" passes 0.4 to the setter, which stores it with SetValue.
            RenderSliderBlock(builder, 8, "position:relative; margin-top:0px; width:100%;", "Throttle Max", "DisSlider3ThrottleMax", "0.0", 0.1,
                () => ThrottleMaxSlider, value => ThrottleMaxSlider = value, () => ThrottleMaxSlider, true);
            RenderSliderBlock(builder, 9, "position:relative; margin-top:0px; width:100%;", "Brakes Max", "DisSlider4BrakesMax", "0.0", 0.1,
                () => BrakesMaxSlider, value => BrakesMaxSlider = value, () => BrakesMaxSlider, true);

            RenderSectionTitle(builder, 10, SectionStyle, "Attached Devices");

            RenderDiv(builder, 11, "position:relative; margin-top:10px; left:0px; width:100%; height:100px;", TextColor.Light, logArea =>
            {
                logArea.OpenComponent<Div>(0);
                logArea.AddAttribute(1, "id", "log");
                logArea.AddAttribute(2, "Background", Background.Primary);
                logArea.AddAttribute(3, "Style", "position:absolute; overflow-y:auto; width:100%; height:100%;");
                logArea.AddAttribute(4, "Padding", (IFluentSpacing)Padding.Is2);
                logArea.AddAttribute(5, "ChildContent", (RenderFragment)(log =>
                    log.AddContent(0, (MarkupString)VM.GetText("DisLabel3DrivingDevices").Replace("\n", "<br />"))));
                logArea.CloseComponent();
            });
        }

        /// <summary>
        /// Wraps a Blazorise Div in a region; a null textColor leaves out the TextColor attribute
        /// entirely, so the Div keeps its default colour and sequence 2 is simply skipped.
        /// </summary>
        private static void RenderDiv(RenderTreeBuilder builder, int sequence, string style, TextColor textColor, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Div>(0);
            builder.AddAttribute(1, "Style", style);
            if (textColor != null)
            {
                builder.AddAttribute(2, "TextColor", textColor);
            }
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void RenderSectionTitle(RenderTreeBuilder builder, int sequence, string style, string title)
        {
            RenderDiv(builder, sequence, style, TextColor.Light, section =>
            {
                section.OpenComponent<Heading>(0);
                section.AddAttribute(1, "Size", HeadingSize.Is5);
                section.AddAttribute(2, "ChildContent", (RenderFragment)(heading => heading.AddContent(0, title)));
                section.CloseComponent();
            });
        }

        /// <summary>
        /// Every label gets its own Div followed by a break; each loop pass reuses the same
        /// sequence numbers, which Blazor matches by position within the region.
        /// </summary>
        private static void RenderLabelColumn(RenderTreeBuilder builder, int sequence, string style, params string[] labels)
        {
            RenderDiv(builder, sequence, style, null, column =>
            {
                foreach (var label in labels)
                {
                    column.OpenComponent<Div>(0);
                    column.AddAttribute(1, "ChildContent", (RenderFragment)(row =>
                    {
                        row.AddContent(0, label);
                        row.AddMarkupContent(1, "<br>");
                    }));
                    column.CloseComponent();
                }
            });
        }

        /// <summary>
        /// Values are looked up by key and written in warning colour with a break after each, so
        /// the order of keys must match the order of labels in the neighbouring label column.
        /// </summary>
        private void RenderValueColumn(RenderTreeBuilder builder, int sequence, string style, params string[] keys)
        {
            RenderDiv(builder, sequence, style, TextColor.Warning, column =>
            {
                foreach (var key in keys)
                {
                    column.AddContent(0, VM.GetText(key));
                    column.AddMarkupContent(1, "<br>");
                }
            });
        }

        /// <summary>
        /// One key drives the button's disabled state, its caption and the click target, so the
        /// view model fully controls it; creating the callback with this as receiver makes the page
        /// re-render after the click.
        /// </summary>
        private void RenderActionButton(RenderTreeBuilder builder, int sequence, string key, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Button>(0);
            builder.AddAttribute(1, "Color", Color.Primary);
            builder.AddAttribute(2, "Block", true);
            builder.AddAttribute(3, "Disabled", VM.IsDisabled(key));
            builder.AddAttribute(4, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, VM.GetText(key))));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Small fixed-text button for slider nudging; unlike RenderActionButton it takes no view
        /// model state.
        /// </summary>
        private void RenderStepButton(RenderTreeBuilder builder, int sequence, string text, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Button>(0);
            builder.AddAttribute(1, "Size", (Size?)Size.Small);
            builder.AddAttribute(2, "Color", Color.Primary);
            builder.AddAttribute(3, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a header with the title and a pill badge, then the slider with per-key limits,
        /// then the optional "-" and "+" buttons, each in its own positioned div.
        /// </summary>
        private void RenderSliderBlock(RenderTreeBuilder builder, int sequence, string style, string title, string key, string format, double step,
            Func<double> getValue, Action<double> setValue, Expression<Func<double>> valueExpression, bool withStepButtons)
        {
            RenderDiv(builder, sequence, style, TextColor.Light, block =>
            {
                RenderDiv(block, 0, "position:relative; top:0px; width:100%;", null, header =>
                {
                    header.OpenComponent<Heading>(0);
                    header.AddAttribute(1, "Size", HeadingSize.Is5);
                    header.AddAttribute(2, "ChildContent", (RenderFragment)(heading =>
                    {
                        RenderDiv(heading, 0, "position:absolute; left:90px", null, caption => caption.AddContent(0, title));
                        RenderDiv(heading, 1, "position:absolute; width:100%; text-align:left;", null, badgeArea =>
                        {
                            badgeArea.OpenComponent<Badge>(0);
                            badgeArea.AddAttribute(1, "Color", Color.Info);
                            badgeArea.AddAttribute(2, "Pill", true);
                            // The badge reads the view model directly rather than through
                            // getValue, formatted with the given pattern: 12.6 with "0" shows
                            // "13", and 0.46 with "0.0" shows "0.5".
                            badgeArea.AddAttribute(3, "ChildContent", (RenderFragment)(badge => badge.AddContent(0, VM.GetValue(key).ToString(format))));
                            badgeArea.CloseComponent();
                        });
                    }));
                    header.CloseComponent();
                });

                RenderDiv(block, 1, "position:relative; top:35px; width:100%;", null, sliderArea =>
                {
                    sliderArea.OpenComponent<Slider<double>>(0);
                    sliderArea.AddAttribute(1, "Step", step);
                    // Min and max come from the view model for each key, so the range can change
                    // between renders.
                    sliderArea.AddAttribute(2, "Min", VM.GetMin(key));
                    sliderArea.AddAttribute(3, "Max", VM.GetMax(key));
                    sliderArea.AddAttribute(4, "Value", getValue());
                    sliderArea.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<double>(this, setValue));
                    sliderArea.AddAttribute(6, "ValueExpression", valueExpression);
                    sliderArea.CloseComponent();
                });

                if (withStepButtons)
                {
                    RenderDiv(block, 2, "position:relative; top:45px; width:100%; text-align:center;", null, buttons =>
                    {
                        // Each step reads the current value through getValue, so successive clicks
                        // accumulate: two "+" presses from 0.2 send 0.3 and then 0.4.
                        RenderStepButton(buttons, 0, "-", () => setValue(getValue() - step));
                        buttons.AddMarkupContent(1, " ");
                        RenderStepButton(buttons, 2, "+", () => setValue(getValue() + step));
                    });
                }

                // Trailing breaks give room below the absolutely offset slider rows before the
                // next block.
                block.AddMarkupContent(3, "<br><br>");
            });
        }

        protected override void OnInitialized()
        {
            // Both due time and period are Infinite, so the timer exists but never fires until
            // OnChange calls Change.
            _timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);

            // The same handler serves both events; the two unsubscriptions in Dispose must match
            // these.
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;

            // Registers this page's URI with the view model's navigation before checking status.
            VM.Navigation.SetCurrentPage(Navigation.Uri);
            if(VM.Status == API.ViewModelCommon.Status.Disconnected) {
                // Redirects within the app (no forced reload, no history replace) when the view
                // model is already disconnected at startup.
                Navigation.NavigateTo("/Disconnected", false, false);
            }
        }

        public void Dispose()
        {
            // The timer is disposed before the events are detached; the null-conditional covers a
            // Dispose that runs before OnInitialized.
            _timer?.Dispose();

            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }

        /// <summary>
        /// Timer callbacks run on a thread pool thread, so StateHasChanged is marshalled to the
        /// renderer through InvokeAsync instead of being called directly.
        /// </summary>
        private void OnTimer(object state)
        {
            InvokeAsync(StateHasChanged);
        }

        private void OnChange()
        {
            // Re-arms the timer for one immediate callback with no repeat, so the event raiser's
            // thread never touches rendering itself.
            _timer?.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// The view model call is synchronous here, so a completed task is returned to satisfy the
        /// Func&lt;Task&gt; callback shape.
        /// </summary>
        private Task OnButtonClick()
        {
            VM.ButtonClick("DisButton1Main");
            return Task.CompletedTask;
        }

        private Task OnButtonClickZeroCal()
        {
            VM.ButtonClick("DisButton2ZeroCal");
            return Task.CompletedTask;
        }
    }
}
