/*
 * Renders a page for choosing a rig's post configuration and entering its length and width in
 * inches, building the Blazorise component tree by hand. BuildRenderTree lays out three sections
 * in order: the post-configuration switch, the range text with an info tooltip, and a layered rig
 * picture with two editable badges. Every control reads and writes the injected ViewModelService
 * by item name, so what shows is whatever the view model holds at render time. OnInitialized
 * subscribes to the view model's StatusChanged and ViewUpdates events, which trigger re-renders
 * through a one-shot timer, and Dispose removes both subscriptions. Focus and key handlers on the
 * two text fields swap their styling, drop typed text on blur, and move focus between the fields
 * on Enter.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SharedUI.Data;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Color = Blazorise.Color;
using Visibility = Blazorise.Visibility;

namespace SharedUI.Pages
{
    /// <summary>
    /// Makes the component routable at /RigDimensions.
    /// </summary>
    [Route("/RigDimensions")]
    public class RigDimensions : ComponentBase, IDisposable
    {
        [Inject] NavigationManager Navigation { get; set; }
        /// <summary>
        /// Source and sink of every value on the page; the item names passed to it
        /// ("Numerical1Wheelbase", "Numerical2TrackWidth", "Selection2PostConfiguration") must
        /// match its entries.
        /// </summary>
        [Inject] ViewModelService VM { get; set; }
        [Inject] IVersionProvider VersionProvider { get; set; }

        /// <summary>
        /// Text typed into each field while it has focus; null means the getter falls back to the
        /// formatted view model value. The focus-out handlers reset these to null.
        /// </summary>
        private string _rigLengthText;
        private string _rigWidthText;

        /// <summary>
        /// While the user is typing, reads return the typed text. Otherwise they format the view
        /// model value to two decimals, so 48.5 shows as "48.50". Text that double.TryParse
        /// rejects under the current culture is not stored, and the field shows the stored value
        /// again once it loses focus.
        /// </summary>
        private string RigLength { get => _rigLengthText ?? VM.GetValue("Numerical1Wheelbase").ToString("0.00") ?? ""; set { _rigLengthText = value; if (double.TryParse(value, out double temp)) VM.SetValue("Numerical1Wheelbase", temp); } }
        /// <summary>
        /// Same scheme as RigLength, bound to "Numerical2TrackWidth" and backed by _rigWidthText.
        /// </summary>
        private string RigWidth { get => _rigWidthText ?? VM.GetValue("Numerical2TrackWidth").ToString("0.00") ?? ""; set { _rigWidthText = value; if (double.TryParse(value, out double temp)) VM.SetValue("Numerical2TrackWidth", temp); } }

        /// <summary>
        /// Both dimensions are described with the wheelbase item's limits; with a minimum of 30 and
        /// a maximum of 60 this reads: The range for the length and width is 30" to 60".
        /// </summary>
        private string LengthWidthRange { get => $"The range for the length and width is {VM.GetMin("Numerical1Wheelbase")}\" to {VM.GetMax("Numerical1Wheelbase")}\"."; }

        /// <summary>
        /// Tooltip on the Length label, e.g. 30" to 60" for those same limits; the escaped quotes
        /// render as inch marks.
        /// </summary>
        private string LengthToolTip { get => $"{VM.GetMin("Numerical1Wheelbase")}\" to {VM.GetMax("Numerical1Wheelbase")}\""; }

        /// <summary>
        /// Same as LengthToolTip but from the track-width item's own minimum and maximum.
        /// </summary>
        private string WidthToolTip { get => $"{VM.GetMin("Numerical2TrackWidth")}\" to {VM.GetMax("Numerical2TrackWidth")}\""; }

        /// <summary>
        /// Styling for the length field, swapped between a focused look (dark background, thin
        /// light border on all sides) and a resting look (primary background, thick dark bottom
        /// border) by the focus handlers and first set in OnInitialized.
        /// </summary>
        private Background _lengthBackground;
        private IFluentBorder _lengthBorder;

        /// <summary>
        /// Width field styling, switched the same way as the length pair.
        /// </summary>
        private Background _widthBackground;
        private IFluentBorder _widthBorder;

        /// <summary>
        /// Component references captured after render; they stay null until the first render
        /// completes, which is why the key handlers check them before moving focus.
        /// </summary>
        private TextEdit _lengthTextEdit;
        private TextEdit _widthTextEdit;

        /// <summary>
        /// Lets all rig images stack on the same spot inside the relatively positioned picture
        /// container.
        /// </summary>
        private const string ImageStyle = "position:absolute; max-width:100%; max-height:100%;";
        /// <summary>
        /// Regular expression handed to each TextEdit with MaskType.RegEx to restrict what can be
        /// typed.
        /// </summary>
        private const string NumberMask = "^[0-9]*.[0-9]*$";

        /// <summary>
        /// Each sequence number names one fixed position in the tree, and the numbers stay unique
        /// across the helper methods (3–34 for the configuration section, 35 and 58 here, 36–57 for
        /// the info, 59–177 for the picture), so the renderer can match frames between renders
        /// instead of rebuilding components.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Div>(0);
            builder.AddAttribute(1, "Style", "margin-top:5px; margin-bottom:11px; margin-left:11px; cursor:default");
            // The three sections render in this order, separated by whitespace markup that only
            // affects spacing.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
            {
                RenderPostConfiguration(page);
                page.AddMarkupContent(35, "\r\n    ");
                RenderDimensionsInfo(page);
                page.AddMarkupContent(58, "\r\n    ");
                RenderRigPicture(page);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the switch that toggles between the two post configurations, a label showing the
        /// selected item's text, and, when needed, a hint beneath them.
        /// </summary>
        private void RenderPostConfiguration(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Div>(3);
            builder.AddAttribute(4, "Style", "position:relative; width:100%; max-width:600px;");
            builder.AddAttribute(5, "TextColor", TextColor.Light);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(section =>
            {
                section.OpenComponent<Text>(7);
                section.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Update the post configuration.")));
                section.CloseComponent();
                section.AddMarkupContent(10, "\r\n        ");

                section.OpenComponent<Row>(11);
                section.AddAttribute(12, "Margin", Margin.Is0.FromStart);
                section.AddAttribute(13, "Style", "position:relative; margin-top:5px; left:10px;");
                section.AddAttribute(14, "ChildContent", (RenderFragment)(row =>
                {
                    // Two-way binding by hand: Checked reads ToggleIsFourPost, and CheckedChanged
                    // writes the new value back through its setter, which changes the view model
                    // selection.
                    row.OpenComponent<Switch<bool>>(15);
                    // The switch follows the view model's disabled flag for the selection, so the
                    // user cannot change it when the view model blocks it.
                    row.AddAttribute(16, "Disabled", VM.IsDisabled("Selection2PostConfiguration"));
                    row.AddAttribute(17, "Checked", ToggleIsFourPost);
                    row.AddAttribute(18, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => ToggleIsFourPost = value));
                    row.AddAttribute(19, "CheckedExpression", (Expression<Func<bool>>)(() => ToggleIsFourPost));
                    row.CloseComponent();
                    row.AddMarkupContent(20, "\r\n            ");

                    row.OpenComponent<Div>(21);
                    row.AddAttribute(22, "TextColor", TextColor.Warning);
                    row.AddAttribute(23, "Style", "position:absolute; left:35px;");
                    row.AddAttribute(24, "ChildContent", (RenderFragment)(label =>
                    {
                        label.OpenComponent<Text>(25);
                        // Shows the selection's current text, so the label updates whenever the
                        // view model selection changes and the page re-renders.
                        label.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, VM.GetSelected("Selection2PostConfiguration"))));
                        label.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                section.CloseComponent();

                // The hint is shown only when the first selection item (index 0) is chosen or the
                // selection is disabled; selecting index 1 hides it.
                if (VM.GetSelectedIndex("Selection2PostConfiguration") == 0 || VM.IsDisabled("Selection2PostConfiguration"))
                {
                    section.OpenComponent<Div>(28);
                    section.AddAttribute(29, "TextColor", TextColor.Primary);
                    section.AddAttribute(30, "Style", "position:relative;");
                    section.AddAttribute(31, "ChildContent", (RenderFragment)(hint =>
                    {
                        hint.OpenComponent<Text>(32);
                        hint.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, VM.GetTooltip("Selection2PostConfiguration"))));
                        hint.CloseComponent();
                    }));
                    section.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the instruction line, an info icon whose tooltip comes from the wheelbase item,
        /// and the range sentence from LengthWidthRange.
        /// </summary>
        private void RenderDimensionsInfo(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Div>(36);
            builder.AddAttribute(37, "Style", "position:relative; margin-top:10px; width:100%; max-width:600px;");
            builder.AddAttribute(38, "TextColor", TextColor.Light);
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(section =>
            {
                section.OpenComponent<Div>(40);
                section.AddAttribute(41, "Style", "display:inline-block;");
                section.AddAttribute(42, "ChildContent", (RenderFragment)(text =>
                    text.AddMarkupContent(43, "\r\n            Update the length and width for accurate pitch and roll motion.\r\n        ")));
                section.CloseComponent();
                section.AddMarkupContent(44, "\r\n        ");

                section.OpenComponent<Div>(45);
                section.AddAttribute(46, "Style", "position:relative; top:0px; left:5px; cursor:default; display:inline-block;");
                section.AddAttribute(47, "ChildContent", (RenderFragment)(info =>
                {
                    info.OpenComponent<Tooltip>(48);
                    info.AddAttribute(49, "Text", VM.GetTooltip("Numerical1Wheelbase"));
                    info.AddAttribute(50, "Placement", TooltipPlacement.Top);
                    info.AddAttribute(51, "ChildContent", (RenderFragment)(tip =>
                    {
                        tip.OpenComponent<Icon>(52);
                        // The icon is given as a raw IconName value cast to object to fit the
                        // attribute's type.
                        tip.AddAttribute(53, "Name", (object)(IconName)148);
                        tip.AddAttribute(54, "IconSize", (IconSize?)IconSize.Large);
                        tip.AddAttribute(55, "TextColor", TextColor.Light);
                        tip.CloseComponent();
                    }));
                    info.CloseComponent();
                }));
                section.CloseComponent();
                // The line break puts the range sentence below the instruction and icon.
                section.AddMarkupContent(56, "\r\n        <br>\r\n        ");
                section.AddContent(57, LengthWidthRange);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the rig picture from stacked images and places the length and width badges at
        /// fixed pixel offsets over it; the 285x320 container is the reference box for those
        /// offsets.
        /// </summary>
        private void RenderRigPicture(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Div>(59);
            builder.AddAttribute(60, "Position", Position.Relative);
            builder.AddAttribute(61, "Style", "width:285px; height:320px; margin-top:15px");
            builder.AddAttribute(62, "ChildContent", (RenderFragment)(picture =>
            {
                // Visibility is worked out on each render from the current selection, before the
                // images that read it are added; Invisible keeps the images in the layout while
                // hiding them, so the stack keeps its size.
                if (ToggleIsFourPost)
                {
                    _visibilityFourPost = Visibility.Visible;
                    _visibilityThreePost = Visibility.Invisible;
                }
                else
                {
                    _visibilityFourPost = Visibility.Invisible;
                    _visibilityThreePost = Visibility.Visible;
                }

                // The first three images show only for the four-post choice and the next two only
                // for the other choice.
                picture.OpenComponent<Image>(63);
                picture.AddAttribute(64, "Source", "_content/SharedUI/chassis_4post.png");
                picture.AddAttribute(65, "Visibility", _visibilityFourPost);
                picture.AddAttribute(66, "Style", ImageStyle);
                picture.CloseComponent();
                picture.AddMarkupContent(67, "\r\n        ");

                picture.OpenComponent<Image>(68);
                picture.AddAttribute(69, "Source", "_content/SharedUI/act1_4post.png");
                picture.AddAttribute(70, "Visibility", _visibilityFourPost);
                picture.AddAttribute(71, "Style", ImageStyle);
                picture.CloseComponent();
                picture.AddMarkupContent(72, "\r\n        ");

                picture.OpenComponent<Image>(73);
                picture.AddAttribute(74, "Source", "_content/SharedUI/act2_4post.png");
                picture.AddAttribute(75, "Visibility", _visibilityFourPost);
                picture.AddAttribute(76, "Style", ImageStyle);
                picture.CloseComponent();
                picture.AddMarkupContent(77, "\r\n        ");

                picture.OpenComponent<Image>(78);
                picture.AddAttribute(79, "Source", "_content/SharedUI/chassis_3post.png");
                picture.AddAttribute(80, "Visibility", _visibilityThreePost);
                picture.AddAttribute(81, "Style", ImageStyle);
                picture.CloseComponent();
                picture.AddMarkupContent(82, "\r\n        ");

                picture.OpenComponent<Image>(83);
                picture.AddAttribute(84, "Source", "_content/SharedUI/act2_3post.png");
                picture.AddAttribute(85, "Visibility", _visibilityThreePost);
                picture.AddAttribute(86, "Style", ImageStyle);
                picture.CloseComponent();
                picture.AddMarkupContent(87, "   \r\n        ");

                // These last two images carry no Visibility attribute, so they show for both
                // configurations.
                picture.OpenComponent<Image>(88);
                picture.AddAttribute(89, "Source", "_content/SharedUI/act3_4post.png");
                picture.AddAttribute(90, "Style", ImageStyle);
                picture.CloseComponent();
                picture.AddMarkupContent(91, "\r\n        ");

                picture.OpenComponent<Image>(92);
                picture.AddAttribute(93, "Source", "_content/SharedUI/act4_4post.png");
                picture.AddAttribute(94, "Style", ImageStyle);
                picture.CloseComponent();

                // Worked out once per render from the wheelbase item's disabled state and applied
                // to both fields and both inch marks: dimmed white when disabled, warning color
                // otherwise.
                TextColor rigTextColor = VM.IsDisabled("Numerical1Wheelbase") ? TextColor.White50 : TextColor.Warning;

                picture.OpenComponent<Div>(95);
                picture.AddAttribute(96, "TextColor", TextColor.Light);
                // Places the length badge at 119px down and 148px across the picture box.
                picture.AddAttribute(97, "Style", "position:absolute; top:119px; left:148px; font-size:large;");
                picture.AddAttribute(98, "ChildContent", (RenderFragment)(lengthBox =>
                {
                    lengthBox.OpenComponent<Badge>(99);
                    lengthBox.AddAttribute(100, "Background", Background.Primary);
                    lengthBox.AddAttribute(101, "ChildContent", (RenderFragment)(badge =>
                    {
                        badge.OpenComponent<Div>(102);
                        badge.AddAttribute(103, "Style", "display:inline-block;");
                        badge.AddAttribute(104, "TextColor", TextColor.Light);
                        badge.AddAttribute(105, "ChildContent", (RenderFragment)(label =>
                        {
                            label.OpenComponent<Tooltip>(106);
                            label.AddAttribute(107, "Text", LengthToolTip);
                            label.AddAttribute(108, "Placement", TooltipPlacement.Top);
                            label.AddAttribute(109, "ChildContent", (RenderFragment)(text =>
                                text.AddMarkupContent(110, "\r\n                        Length:&nbsp\r\n                    ")));
                            label.CloseComponent();
                        }));
                        badge.CloseComponent();
                        badge.AddMarkupContent(111, "\r\n                ");

                        badge.OpenComponent<Div>(112);
                        badge.AddAttribute(113, "Style", "width:50px; font-size:large; display:inline-block;");
                        // The border passed here changes with focus, giving the active field a
                        // full outline.
                        badge.AddAttribute(114, "Border", _lengthBorder);
                        badge.AddAttribute(115, "ChildContent", (RenderFragment)(field =>
                        {
                            field.OpenComponent<TextEdit>(116);
                            field.AddAttribute(117, "MaskType", MaskType.RegEx);
                            field.AddAttribute(118, "EditMask", NumberMask);
                            // Focus and blur are wired as EventCallbacks on this component, so
                            // once a handler finishes the component re-renders and the new
                            // background and border take effect.
                            field.AddAttribute(119, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnLengthFocus));
                            field.AddAttribute(120, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnLengthFocusOut));
                            // Enter in this field moves focus to the width field.
                            field.AddAttribute(121, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, (Action<KeyboardEventArgs>)LengthKeyPress));
                            field.AddAttribute(122, "Background", _lengthBackground);
                            field.AddAttribute(123, "TextColor", rigTextColor);
                            field.AddAttribute(124, "Style", "padding-left:5px; height:20px;");
                            field.AddAttribute(125, "Disabled", VM.IsDisabled("Numerical1Wheelbase"));
                            // Text comes from RigLength, so while focused it shows exactly what
                            // was typed, and after blur it shows the view model value with two
                            // decimals.
                            field.AddAttribute(126, "Text", RigLength);
                            // Each keystroke goes through the RigLength setter: typing 48.7 stores
                            // "48.7" as the typed text and writes 48.7 to the view model, while
                            // text that does not parse only updates the typed text.
                            field.AddAttribute(127, "TextChanged", EventCallback.Factory.Create<string>(this, value => RigLength = value));
                            field.AddAttribute(128, "TextExpression", (Expression<Func<string>>)(() => RigLength));
                            // Captures the TextEdit so WidthKeyPress can move focus back here.
                            field.AddComponentReferenceCapture(129, component => _lengthTextEdit = (TextEdit)component);
                            field.CloseComponent();
                        }));
                        badge.CloseComponent();
                        badge.AddMarkupContent(130, "\r\n                ");

                        badge.OpenComponent<Div>(131);
                        badge.AddAttribute(132, "Style", "display:inline-block");
                        badge.AddAttribute(133, "TextColor", rigTextColor);
                        // Renders the inch mark after the field in the same color as the field
                        // text.
                        badge.AddAttribute(134, "ChildContent", (RenderFragment)(unit => unit.AddMarkupContent(135, "&quot")));
                        badge.CloseComponent();
                    }));
                    lengthBox.CloseComponent();
                }));
                picture.CloseComponent();
                picture.AddMarkupContent(136, "\r\n        ");

                picture.OpenComponent<Div>(137);
                picture.AddAttribute(138, "TextColor", TextColor.Light);
                // Places the width badge at 297px down and 48px across the picture box, below the
                // length badge.
                picture.AddAttribute(139, "Style", "position:absolute; top:297px; left:48px; font-size:large;");
                picture.AddAttribute(140, "ChildContent", (RenderFragment)(widthBox =>
                {
                    widthBox.OpenComponent<Badge>(141);
                    widthBox.AddAttribute(142, "Background", Background.Primary);
                    widthBox.AddAttribute(143, "ChildContent", (RenderFragment)(badge =>
                    {
                        badge.OpenComponent<Div>(144);
                        badge.AddAttribute(145, "Style", "display:inline-block;");
                        badge.AddAttribute(146, "TextColor", TextColor.Light);
                        badge.AddAttribute(147, "ChildContent", (RenderFragment)(label =>
                        {
                            label.OpenComponent<Tooltip>(148);
                            label.AddAttribute(149, "Text", WidthToolTip);
                            label.AddAttribute(150, "Placement", TooltipPlacement.Top);
                            label.AddAttribute(151, "ChildContent", (RenderFragment)(text =>
                                text.AddMarkupContent(152, "\r\n                        Width:&nbsp \r\n                    ")));
                            label.CloseComponent();
                        }));
                        badge.CloseComponent();
                        badge.AddMarkupContent(153, "\r\n                ");

                        badge.OpenComponent<Div>(154);
                        badge.AddAttribute(155, "Style", "width:50px; font-size:large; display:inline-block;");
                        badge.AddAttribute(156, "Border", _widthBorder);
                        badge.AddAttribute(157, "ChildContent", (RenderFragment)(field =>
                        {
                            field.OpenComponent<TextEdit>(158);
                            field.AddAttribute(159, "MaskType", MaskType.RegEx);
                            field.AddAttribute(160, "EditMask", NumberMask);
                            field.AddAttribute(161, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnWidthFocus));
                            field.AddAttribute(162, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnWidthFocusOut));
                            // Enter in this field moves focus back to the length field, so Enter
                            // alternates between the two fields.
                            field.AddAttribute(163, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, (Action<KeyboardEventArgs>)WidthKeyPress));
                            field.AddAttribute(164, "Background", _widthBackground);
                            field.AddAttribute(165, "TextColor", rigTextColor);
                            field.AddAttribute(166, "Style", "padding-left:5px; height:20px;");
                            field.AddAttribute(167, "Disabled", VM.IsDisabled("Numerical2TrackWidth"));
                            // Bound to RigWidth the same way the length field is bound to
                            // RigLength.
                            field.AddAttribute(168, "Text", RigWidth);
                            field.AddAttribute(169, "TextChanged", EventCallback.Factory.Create<string>(this, value => RigWidth = value));
                            field.AddAttribute(170, "TextExpression", (Expression<Func<string>>)(() => RigWidth));
                            // Captures the width TextEdit so LengthKeyPress can focus it.
                            field.AddComponentReferenceCapture(171, component => _widthTextEdit = (TextEdit)component);
                            field.CloseComponent();
                        }));
                        badge.CloseComponent();
                        badge.AddMarkupContent(172, "\r\n                ");

                        badge.OpenComponent<Div>(173);
                        badge.AddAttribute(174, "Style", "display:inline-block");
                        badge.AddAttribute(175, "TextColor", rigTextColor);
                        badge.AddAttribute(176, "ChildContent", (RenderFragment)(unit => unit.AddMarkupContent(177, "&quot")));
                        badge.CloseComponent();
                    }));
                    widthBox.CloseComponent();
                }));
                picture.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Switches the length field to its focused look; the returned task lets it be used as an
        /// EventCallback handler.
        /// </summary>
        private Task OnLengthFocus()
        {
            _lengthBackground = Background.Dark;
            _lengthBorder = Border.Is1.Light.OnAll.Rounded;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing the typed text makes the field show the view model value formatted to two
        /// decimals again, so any partial or rejected entry disappears on blur; the styling goes
        /// back to the resting look.
        /// </summary>
        private Task OnLengthFocusOut()
        {
            _rigLengthText = null;
            _lengthBackground = Background.Primary;
            _lengthBorder = Border.Is2.Dark.OnBottom.Rounded;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Width counterpart of OnLengthFocus.
        /// </summary>
        private Task OnWidthFocus()
        {
            _widthBackground = Background.Dark;
            _widthBorder = Border.Is1.Light.OnAll.Rounded;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Width counterpart of OnLengthFocusOut, clearing _rigWidthText so the stored width shows
        /// again.
        /// </summary>
        private Task OnWidthFocusOut()
        {
            _rigWidthText = null;
            _widthBackground = Background.Primary;
            _widthBorder = Border.Is2.Dark.OnBottom.Rounded;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only Enter matters; the null check covers key presses that arrive before the width field
        /// reference has been captured.
        /// </summary>
        private async void LengthKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" && _widthTextEdit != null)
                await _widthTextEdit.ElementRef.FocusAsync();
        }

        /// <summary>
        /// Mirrors LengthKeyPress in the other direction.
        /// </summary>
        private async void WidthKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" && _lengthTextEdit != null)
                await _lengthTextEdit.ElementRef.FocusAsync();
        }
        /// <summary>
        /// Danger color while the view model's Toggle1RedFlag is on, Info otherwise.
        /// </summary>
        private Color MessageColor { get => VM.IsOn("Toggle1RedFlag") ? Color.Danger : Color.Info; }
        /// <summary>
        /// Created disabled and fired once each time the view model reports a change, turning those
        /// events into a re-render.
        /// </summary>
        private System.Threading.Timer _timer;
        protected override void OnInitialized()
        {
            // Due time and period of -1 create the timer stopped; OnChange starts it.
            _timer = new System.Threading.Timer(OnTimer, null, -1, -1);

            // Both events go to the same handler; Dispose removes them, so the view model does not
            // keep calling into a disposed component.
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;

            // Tells the view model's navigation which page is current, using the full URI.
            VM.Navigation.SetCurrentPage(Navigation.Uri);

            // Sends the user straight to the disconnected page when there is no connection at
            // start-up; the event subscriptions above are already in place at that point.
            if (VM.Status == API.ViewModelCommon.Status.Disconnected)
                Navigation.NavigateTo("/Disconnected");

            // Sets the resting look for both fields so their first render matches the state after
            // a blur.
            _lengthBorder = Border.Is2.Dark.OnBottom.Rounded;
            _lengthBackground = Background.Primary;

            _widthBorder = Border.Is2.Dark.OnBottom.Rounded;
            _widthBackground = Background.Primary;
        }

        /// <summary>
        /// Stops the timer and removes the event handlers added in OnInitialized.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the re-render request goes through InvokeAsync to reach
        /// the component's renderer context.
        /// </summary>
        private void OnTimer(object state)
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sets the timer to fire once right away without repeating, so each change event leads to
        /// one scheduled re-render.
        /// </summary>
        private void OnChange()
        {
            _timer?.Change(0, -1);
        }

        /// <summary>
        /// True when the selected text equals the selection item at index 1; setting it selects
        /// index 1 for true and index 0 for false. Both the switch and the picture read it.
        /// </summary>
        private bool ToggleIsFourPost
        {
            get => VM.GetSelected("Selection2PostConfiguration") == VM.GetSelectionItem("Selection2PostConfiguration", 1);
            set { if (value) VM.SetSelection("Selection2PostConfiguration", 1); else VM.SetSelection("Selection2PostConfiguration", 0); }
        }

        /// <summary>
        /// Written in RenderRigPicture on each render just before the images read them; they hold
        /// no state between renders.
        /// </summary>
        private Blazorise.Visibility _visibilityFourPost;
        private Blazorise.Visibility _visibilityThreePost;
    }
}
