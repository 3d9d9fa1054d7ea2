/*
 * Renders the root dashboard page as a Blazor render tree built by hand from Blazorise components.
 * Every label, value, visibility flag and selection is read from the injected ViewModelService by
 * string key. The page has a system-status panel with the main action button, a motion-tuning
 * summary, a rig-dimensions picture and a scrolling log, followed by the ProfilesBrowser component
 * and an inline grid stylesheet. Re-rendering is driven by the view model's StatusChanged and
 * ViewUpdates events: OnChange arms a one-shot timer whose callback calls StateHasChanged through
 * InvokeAsync. When the log reports a new entry, OnChange also arms a second timer that asks the
 * browser, through JavaScript interop, to scroll the log to the bottom; OnInitialized wires these
 * handlers up and Dispose removes them and releases both timers.
 */
using API.ViewModelClient;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;
using SharedUI.Data;

namespace SharedUI.Pages
{
    /// <summary>
    /// The component is registered for the root path, so the base address renders it. Because it
    /// implements IDisposable, Blazor calls Dispose when the component leaves the page, and that is
    /// where the view-model subscriptions are removed.
    /// </summary>
    [Route("/")]
    public class Dashboard : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used only by OnLatest to call the log-scroll script. It is declared nullable but
        /// dereferenced with ! there, inside a try block.
        /// </summary>
        [Inject]
        private IJSRuntime? JsRuntime { get; set; }
        /// <summary>
        /// Used twice: its current Uri is passed to the view model at start-up, and it redirects to
        /// the disconnected page.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;
        /// <summary>
        /// Source of every string, number, visibility flag and selection the page shows. Its
        /// StatusChanged and ViewUpdates events are what make the page re-render.
        /// </summary>
        [Inject]
        private ViewModelService VM { get; set; } = null!;
        [Inject]
        private IVersionProvider VersionProvider { get; set; } = null!;

        /// <summary>
        /// Created dormant in OnInitialized and fired on demand by OnChange, so a re-render request
        /// is moved off whatever thread raised the view-model event. It is null before
        /// OnInitialized and after Dispose, and OnLatest reads null as meaning the page is gone.
        /// </summary>
        private System.Threading.Timer? _timer;
        /// <summary>
        /// One-shot timer that triggers the log scroll. It stays null when OnInitialized redirects
        /// to the disconnected page, so every use goes through the ?. operator.
        /// </summary>
        private System.Threading.Timer? _scrollTimer;
        /// <summary>
        /// Scratch values for the log loop. Each render of the log resets them, and their current
        /// value is passed to AddAttribute as soon as each row is emitted, so changing them
        /// afterwards doesn't alter rows already written.
        /// </summary>
        private Background _entryBackground;
        private IFluentBorder _entryBorder = null!;
        /// <summary>
        /// Recomputed from ToggleIsFourPost on each render of the rig picture, just before the
        /// images that use them.
        /// </summary>
        private Visibility _visibilityFourPost;
        private Visibility _visibilityThreePost;
        /// <summary>
        /// Reads and writes go straight to the view model under the key Selection1Game. The games
        /// dropdown items assign through the setter, so a click stores the choice in the view model
        /// and not in this component.
        /// </summary>
        private string SelectedValueGame
        {
            get { return VM.GetSelected("Selection1Game"); }
            set { VM.SetSelection("Selection1Game", value); }
        }

        public bool IsProfilesVisible { get; set; }
        public bool IsProfilesPrompt { get; set; }

        /// <summary>
        /// Each Open/Add call carries a sequence number fixed to its place in the source. Blazor's
        /// diff matches frames between renders by these numbers, so they stay unique and ascending
        /// in source order, and code inside a loop reuses the same numbers on every pass. Each
        /// ChildContent lambda runs when its child component renders its content, so the VM values
        /// it reads are those current at that moment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer container for the three panels. The grid and grid-auto-fill classes come from
            // the style block emitted at the end of this method, which sets fixed 305px columns
            // that wrap as the page width allows.
            builder.OpenComponent<Div>(0);
            builder.AddAttribute(1, "class", "grid grid-auto-fill");
            builder.AddAttribute(2, "style", "position:relative; top:-5px; width:100%; cursor:default");
            builder.AddAttribute(3, "TextColor", TextColor.Light);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                // System status
                grid.OpenComponent<Div>(5);
                // The grid-item class, also defined in that style block, gives each panel its
                // padding and a dark left border.
                grid.AddAttribute(6, "class", "grid-item");
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(status =>
                {
                    status.OpenComponent<Div>(8);
                    status.AddAttribute(9, "Style", "position:relative; text-align:left; font-size:medium; font-weight:bold;");
                    status.AddAttribute(10, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(11, "System Status")));
                    status.CloseComponent();
                    // The whitespace markup frames between elements are plain text nodes. They are
                    // kept so inline elements keep their spacing, and each takes its own sequence
                    // number.
                    status.AddMarkupContent(12, "\r\n        ");
                    status.OpenComponent<Div>(13);
                    status.AddAttribute(14, "Style", "position:relative; margin-top:5px;");
                    status.AddAttribute(15, "TextColor", TextColor.Warning);
                    // Label2Main is shown in the warning colour directly under the heading, and
                    // its text is whatever the view model currently returns.
                    status.AddAttribute(16, "ChildContent", (RenderFragment)(label => label.AddContent(17, VM.GetText("Label2Main"))));
                    status.CloseComponent();
                    status.AddMarkupContent(18, "\r\n        ");
                    status.OpenComponent<Div>(19);
                    // Each newline in the message becomes a <br /> tag. The cast to MarkupString
                    // makes Blazor insert the string as HTML, so those tags render as line breaks
                    // and not as literal text; a message "Ready\nWaiting" shows on two lines.
                    status.AddAttribute(20, "ChildContent", (RenderFragment)(message =>
                        message.AddContent(21, (MarkupString)VM.GetText("Label3Message").Replace("\n", "<br />"))));
                    status.CloseComponent();

                    // The rig reminder and the main button appear only while the view model
                    // reports Button1Main visible. Otherwise the panel ends after the message.
                    if (VM.IsVisible("Button1Main"))
                    {
                        // Only when the state string is exactly "Off" is a reminder inserted above
                        // the button. The reminder links to the RigDimensions page and repeats the
                        // current length and width; any other state omits it.
                        if (VM.GetBranelorState() == "Off")
                        {
                            status.AddMarkupContent(22, "<br>\r\n                ");
                            status.OpenComponent<Div>(23);
                            status.AddAttribute(24, "Style", "display:inline-block;");
                            status.AddAttribute(25, "ChildContent", (RenderFragment)(hint => hint.AddContent(26, "Remember to update the")));
                            status.CloseComponent();
                            status.AddMarkupContent(27, "\r\n                ");
                            status.OpenComponent<Anchor>(28);
                            status.AddAttribute(29, "To", "RigDimensions");
                            status.AddAttribute(30, "TextColor", TextColor.Light);
                            status.AddAttribute(31, "Style", "display:inline-block; text-decoration:underline");
                            status.AddAttribute(32, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(33, "rig dimensions.")));
                            status.CloseComponent();
                            status.AddMarkupContent(34, "\r\n                ");
                            status.OpenComponent<Div>(35);
                            status.AddAttribute(36, "Style", "position:relative; margin-top:0px; margin-bottom:5px;");
                            status.AddAttribute(37, "TextColor", TextColor.Light);
                            // Names sit at left 0 and values at left 55px, both absolutely
                            // positioned, so they line up row by row through matching <br> counts.
                            // Because both children are absolute, they add no height to this
                            // wrapper.
                            status.AddAttribute(38, "ChildContent", (RenderFragment)(dimensions =>
                            {
                                dimensions.OpenComponent<Div>(39);
                                dimensions.AddAttribute(40, "Style", "position:absolute; width:55px;");
                                dimensions.AddAttribute(41, "ChildContent", (RenderFragment)(names =>
                                    names.AddMarkupContent(42, "\r\n                        Length<br>\r\n                        Width<br>")));
                                dimensions.CloseComponent();
                                dimensions.AddMarkupContent(43, "\r\n                    ");
                                dimensions.OpenComponent<Div>(44);
                                dimensions.AddAttribute(45, "Style", "position:absolute; left:55px; width:50px;");
                                dimensions.AddAttribute(46, "TextColor", TextColor.Warning);
                                dimensions.AddAttribute(47, "ChildContent", (RenderFragment)(values =>
                                {
                                    // "0.00" gives two decimals, e.g. 52.5 is shown as 52.50. The
                                    // "&quot" markup that follows renders a double quote as an
                                    // inch mark.
                                    values.AddContent(48, VM.GetValue("Numerical1Wheelbase").ToString("0.00"));
                                    // Each value is followed by the inch mark and a break, so
                                    // Length pairs with the wheelbase and Width with the track
                                    // width on the same row.
                                    values.AddMarkupContent(49, "&quot<br>\r\n                        ");
                                    values.AddContent(50, VM.GetValue("Numerical2TrackWidth").ToString("0.00"));
                                    values.AddMarkupContent(51, "&quot<br>");
                                }));
                                dimensions.CloseComponent();
                            }));
                            status.CloseComponent();
                        }

                        // The two breaks separate the button from the text above, whether or not
                        // the rig reminder was inserted.
                        status.AddMarkupContent(52, "<br><br>\r\n            ");
                        status.OpenComponent<Tooltip>(53);
                        // Tooltip text comes from the view model under the button's own key, so it
                        // can change with the button's state.
                        status.AddAttribute(54, "Text", VM.GetTooltip("Button1Main"));
                        status.AddAttribute(55, "Placement", TooltipPlacement.Top);
                        status.AddAttribute(56, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<Button>(57);
                            tooltip.AddAttribute(58, "Color", Color.Danger);
                            tooltip.AddAttribute(59, "Size", (Size?)Size.Large);
                            tooltip.AddAttribute(60, "Style", "font-size:large; width:285px;");
                            // The disabled flag is read again on every render. The click callback
                            // is created with this component as receiver, so Blazor re-renders
                            // this component after OnButtonClick returns.
                            tooltip.AddAttribute(61, "Disabled", VM.IsDisabled("Button1Main"));
                            tooltip.AddAttribute(62, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnButtonClick));
                            tooltip.AddAttribute(63, "ChildContent", (RenderFragment)(button =>
                            {
                                button.AddContent(64, VM.GetText("Button1Main"));
                                button.AddMarkupContent(65, "&nbsp");
                                button.OpenComponent<Div>(66);
                                button.AddAttribute(67, "Style", "margin-top:3px; font-size:x-small");
                                // CTRL+S is only a caption inside the button; nothing in this
                                // component listens for that key.
                                button.AddAttribute(68, "ChildContent", (RenderFragment)(shortcut => shortcut.AddContent(69, "CTRL+S")));
                                button.CloseComponent();
                            }));
                            tooltip.CloseComponent();
                        }));
                        status.CloseComponent();
                    }
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(70, "\r\n    ");

                // Motion tuning
                grid.OpenComponent<Div>(71);
                grid.AddAttribute(72, "class", "grid-item");
                // The panel heading is a link to the Motion page; below it is a read-only summary
                // of the motion settings.
                grid.AddAttribute(73, "ChildContent", (RenderFragment)(motion =>
                {
                    motion.OpenComponent<Div>(74);
                    motion.AddAttribute(75, "Style", "position:relative; font-size:medium; text-decoration:underline; font-weight:bold;");
                    motion.AddAttribute(76, "ChildContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<Anchor>(77);
                        title.AddAttribute(78, "To", "Motion");
                        title.AddAttribute(79, "TextColor", TextColor.Light);
                        title.AddAttribute(80, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(81, "Motion Tuning")));
                        title.CloseComponent();
                    }));
                    motion.CloseComponent();
                    motion.AddMarkupContent(82, "\r\n        ");
                    motion.OpenComponent<Div>(83);
                    motion.AddAttribute(84, "Style", "position:relative; margin-top:5px;");
                    // The summary is built from six absolutely positioned columns at fixed left
                    // offsets: labels, values, secondary labels, boost labels, sensitivity, boost
                    // and smoothing values. Rows line up only because every column emits the same
                    // number of line breaks before each row, so adding or hiding a row in one
                    // column needs the same change in the others.
                    motion.AddAttribute(85, "ChildContent", (RenderFragment)(body =>
                    {
                        // Labels
                        body.OpenComponent<Div>(86);
                        // The z-index order places the values column (3) above the labels (2),
                        // which sit above the secondary columns (1), where the columns overlap
                        // horizontally.
                        body.AddAttribute(87, "Style", "position:absolute; width:120px; text-align:left; z-index:2;");
                        body.AddAttribute(88, "ChildContent", (RenderFragment)(labels =>
                        {
                            // Profile and Game are the first two rows, beside the two dropdowns in
                            // the values column. The 8px top margins roughly match the dropdown
                            // heights.
                            labels.AddMarkupContent(89, "\r\n                Profile<br>\r\n                ");
                            labels.OpenComponent<Div>(90);
                            labels.AddAttribute(91, "Style", "margin-top:8px;");
                            labels.AddAttribute(92, "ChildContent", (RenderFragment)(game => game.AddMarkupContent(93, "Game")));
                            labels.CloseComponent();
                            labels.AddMarkupContent(94, "\r\n                ");
                            labels.OpenComponent<Div>(95);
                            labels.AddAttribute(96, "Style", "margin-top:8px;");
                            labels.AddAttribute(97, "ChildContent", (RenderFragment)(names =>
                            {
                                // The global row always comes first. The rows after it follow the
                                // same order as the numbers in the values column.
                                names.AddContent(98, VM.GetText("Label13Global"));
                                names.AddMarkupContent(99, "<br>");
                                // The gas pitch, pitch, shift and roll rows appear only when
                                // Slider2Pitch is visible. The same test gates four matching
                                // values, the extra breaks in the sensitivity and boost columns
                                // and the pitch smoothing values, so every column shifts by the
                                // same amount.
                                if (VM.IsVisible("Slider2Pitch"))
                                {
                                    names.AddContent(100, VM.GetText("Slider22GasPitch"));
                                    names.AddMarkupContent(101, "<br>");
                                    names.AddContent(102, VM.GetText("Slider2Pitch"));
                                    names.AddMarkupContent(103, "<br>");
                                    names.AddContent(104, VM.GetText("Slider20Shift"));
                                    names.AddMarkupContent(105, "<br>");
                                    names.AddContent(106, VM.GetText("Label8Roll"));
                                    names.AddMarkupContent(107, "<br>");
                                }
                                names.AddContent(108, VM.GetText("Label9Heave"));
                                names.AddMarkupContent(109, "<br>\r\n                    ");
                                names.AddContent(110, VM.GetText("Label6Environment"));
                                // The blank row is where the secondary column shows Inclinations.
                                // The fixed Med and High Vibrations labels then pair, by row
                                // order, with the suspension-impact and road-vibration numbers in
                                // the values column.
                                names.AddMarkupContent(111, "<br>\r\n                    <br>\r\n                    Med Vibrations<br>\r\n                    High Vibrations<br>\r\n                    ");
                                names.AddContent(112, VM.GetText("Label11EngineVibrations"));
                                names.AddMarkupContent(113, "<br>\r\n                    ");
                                names.OpenComponent<Div>(114);
                                names.AddAttribute(115, "Style", "position:relative");
                                // The Motion fps row sits in a relatively positioned wrapper with
                                // an absolute child, so this last row adds no height to the labels
                                // column.
                                names.AddAttribute(116, "ChildContent", (RenderFragment)(fpsRow =>
                                {
                                    fpsRow.OpenComponent<Div>(117);
                                    fpsRow.AddAttribute(118, "Style", "position:absolute; top:0px;");
                                    fpsRow.AddAttribute(119, "ChildContent", (RenderFragment)(fps =>
                                    {
                                        fps.OpenComponent<Div>(120);
                                        fps.AddAttribute(121, "Style", "display:inline-block;");
                                        fps.AddAttribute(122, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(123, "Motion fps")));
                                        fps.CloseComponent();
                                        fps.AddMarkupContent(124, "\r\n                            ");
                                        fps.OpenComponent<Div>(125);
                                        fps.AddAttribute(126, "Style", "display:inline-block;");
                                        fps.AddAttribute(127, "ChildContent", (RenderFragment)(info =>
                                        {
                                            info.OpenComponent<Tooltip>(128);
                                            // The help icon's tooltip text comes from the view
                                            // model and is read on each render.
                                            info.AddAttribute(129, "Text", VM.GetTooltip("Label4FpsToolTip"));
                                            info.AddAttribute(130, "Placement", TooltipPlacement.Top);
                                            info.AddAttribute(131, "ChildContent", (RenderFragment)(icon =>
                                            {
                                                icon.OpenComponent<Icon>(132);
                                                icon.AddAttribute(133, "Name", (object)IconName.QuestionCircle);
                                                icon.AddAttribute(134, "IconSize", (IconSize?)IconSize.Large);
                                                icon.CloseComponent();
                                            }));
                                            info.CloseComponent();
                                        }));
                                        fps.CloseComponent();
                                    }));
                                    fpsRow.CloseComponent();
                                }));
                                names.CloseComponent();
                            }));
                            labels.CloseComponent();
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(135, "\r\n            ");

                        // Profile, game and main values
                        body.OpenComponent<Div>(136);
                        // This column starts at left 50px for the two dropdowns and spans the rest
                        // of the width. The numeric list inside it is moved further right to left
                        // 67px.
                        body.AddAttribute(137, "Style", "position:absolute; left:50px; width:calc(100% - 50px); z-index:3;");
                        body.AddAttribute(138, "TextColor", TextColor.Warning);
                        body.AddAttribute(139, "ChildContent", (RenderFragment)(values =>
                        {
                            values.OpenComponent<Dropdown>(140);
                            values.AddAttribute(141, "ChildContent", (RenderFragment)(profiles =>
                            {
                                profiles.OpenComponent<DropdownToggle>(142);
                                profiles.AddAttribute(143, "Color", Color.Primary);
                                profiles.AddAttribute(144, "Size", (Size?)Size.ExtraSmall);
                                profiles.AddAttribute(145, "ChildContent", (RenderFragment)(toggle =>
                                {
                                    toggle.OpenComponent<Div>(146);
                                    toggle.AddAttribute(147, "Style", "text-transform:none; font-size:small; overflow-x:clip;");
                                    toggle.AddAttribute(148, "TextColor", TextColor.Warning);
                                    toggle.AddAttribute(149, "ChildContent", (RenderFragment)(current =>
                                        current.AddContent(150, VM.GetSelectionItem("Selection6ProfilesRecent", 0))));
                                    toggle.CloseComponent();
                                }));
                                profiles.CloseComponent();
                                profiles.AddMarkupContent(151, "\r\n                    ");
                                profiles.OpenComponent<DropdownMenu>(152);
                                profiles.AddAttribute(153, "Style", "font-size:small; font-weight:600;");
                                profiles.AddAttribute(154, "Border", (IFluentBorder)Border.Is1.Dark.OnAll);
                                profiles.AddAttribute(155, "ChildContent", (RenderFragment)(menu =>
                                {
                                    menu.OpenComponent<DropdownItem>(156);
                                    // The New, Open and Save As items only set VM.ProfilesType to
                                    // the matching ProfileCommands value; this component does
                                    // nothing more with it.
                                    menu.AddAttribute(157, "Clicked", EventCallback.Factory.Create<object>(this, () => { VM.ProfilesType = ViewModelService.ProfileCommands.NewProfile; }));
                                    menu.AddAttribute(158, "ChildContent", (RenderFragment)(item => item.AddContent(159, "New...")));
                                    menu.CloseComponent();
                                    menu.AddMarkupContent(160, "\r\n                        ");
                                    menu.OpenComponent<DropdownItem>(161);
                                    menu.AddAttribute(162, "Clicked", EventCallback.Factory.Create<object>(this, () => { VM.ProfilesType = ViewModelService.ProfileCommands.Open; }));
                                    menu.AddAttribute(163, "ChildContent", (RenderFragment)(item => item.AddContent(164, "Open...")));
                                    menu.CloseComponent();
                                    menu.AddMarkupContent(165, "\r\n                        ");
                                    menu.OpenComponent<DropdownItem>(166);
                                    menu.AddAttribute(167, "Clicked", EventCallback.Factory.Create<object>(this, () => { VM.ProfilesType = ViewModelService.ProfileCommands.SaveAs; }));
                                    menu.AddAttribute(168, "ChildContent", (RenderFragment)(item => item.AddContent(169, "Save As...")));
                                    menu.CloseComponent();
                                    menu.AddMarkupContent(170, "\r\n                        ");
                                    menu.OpenComponent<DropdownDivider>(171);
                                    menu.CloseComponent();

                                    // One item is added per recent profile, in the order the view
                                    // model returns them. Each foreach iteration has its own
                                    // profile variable, so each Clicked lambda opens its own name,
                                    // and all items reuse sequence numbers 172 to 175.
                                    foreach (string profile in VM.GetSelectionItems("Selection6ProfilesRecent"))
                                    {
                                        menu.OpenComponent<DropdownItem>(172);
                                        menu.AddAttribute(173, "Clicked", EventCallback.Factory.Create<object>(this, () => OpenRecent(profile)));
                                        menu.AddAttribute(174, "ChildContent", (RenderFragment)(item => item.AddContent(175, profile)));
                                        menu.CloseComponent();
                                    }
                                }));
                                profiles.CloseComponent();
                            }));
                            values.CloseComponent();
                            values.AddMarkupContent(176, "\r\n                ");

                            values.OpenComponent<Dropdown>(177);
                            values.AddAttribute(178, "Style", "margin-top:5px;");
                            // The whole games dropdown is disabled when the view model reports
                            // Selection1Game disabled.
                            values.AddAttribute(179, "Disabled", VM.IsDisabled("Selection1Game"));
                            values.AddAttribute(180, "ChildContent", (RenderFragment)(games =>
                            {
                                games.OpenComponent<DropdownToggle>(181);
                                games.AddAttribute(182, "Color", Color.Primary);
                                games.AddAttribute(183, "Size", (Size?)Size.ExtraSmall);
                                games.AddAttribute(184, "ChildContent", (RenderFragment)(toggle =>
                                {
                                    toggle.OpenComponent<Div>(185);
                                    toggle.AddAttribute(186, "Style", "text-transform:none; font-size:small");
                                    toggle.AddAttribute(187, "TextColor", TextColor.Warning);
                                    toggle.AddAttribute(188, "ChildContent", (RenderFragment)(current =>
                                        current.AddContent(189, VM.GetSelected("Selection1Game"))));
                                    toggle.CloseComponent();
                                }));
                                games.CloseComponent();
                                games.AddMarkupContent(190, "\r\n                    ");
                                games.OpenComponent<DropdownMenu>(191);
                                games.AddAttribute(192, "MaxMenuHeight", "500px");
                                games.AddAttribute(193, "Style", "font-size:small; font-weight:600;");
                                games.AddAttribute(194, "Border", (IFluentBorder)Border.Is1.Dark.OnAll);
                                games.AddAttribute(195, "ChildContent", (RenderFragment)(menu =>
                                {
                                    // The game list is fetched once per render of the menu, and
                                    // one item is added per entry.
                                    List<string> gameItems = VM.GetSelectionItems("Selection1Game");
                                    foreach (string game in gameItems)
                                    {
                                        menu.OpenComponent<DropdownItem>(196);
                                        // Assigning SelectedValueGame stores the game in the view
                                        // model. The callback's receiver is this component, so the
                                        // page re-renders afterwards and the toggle shows the new
                                        // choice.
                                        menu.AddAttribute(197, "Clicked", EventCallback.Factory.Create<object>(this, () => { SelectedValueGame = game; }));
                                        menu.AddAttribute(198, "Background", Background.Light);
                                        menu.AddAttribute(199, "TextColor", TextColor.Dark);
                                        menu.AddAttribute(200, "ChildContent", (RenderFragment)(item => item.AddContent(201, game)));
                                        menu.CloseComponent();
                                    }
                                }));
                                games.CloseComponent();
                            }));
                            values.CloseComponent();
                            values.AddMarkupContent(202, "\r\n                ");

                            values.OpenComponent<Div>(203);
                            values.AddAttribute(204, "Style", "position:absolute; margin-top:5px; left:67px;");
                            values.AddAttribute(205, "ChildContent", (RenderFragment)(numbers =>
                            {
                                // The "0.0" format keeps one decimal, so 12.34 shows as 12.3 and 7
                                // shows as 7.0.
                                numbers.AddContent(206, VM.GetValue("Slider12Global").ToString("0.0"));
                                numbers.AddMarkupContent(207, "<br>");
                                if (VM.IsVisible("Slider2Pitch"))
                                {
                                    // These four values appear only under the same Slider2Pitch
                                    // test as their labels, so the two columns keep the same
                                    // number of rows.
                                    numbers.AddContent(208, VM.GetValue("Slider22GasPitch").ToString("0.0"));
                                    numbers.AddMarkupContent(209, "<br>");
                                    numbers.AddContent(210, VM.GetValue("Slider2Pitch").ToString("0.0"));
                                    numbers.AddMarkupContent(211, "<br>");
                                    numbers.AddContent(212, VM.GetValue("Slider20Shift").ToString("0.0"));
                                    numbers.AddMarkupContent(213, "<br>");
                                    numbers.AddContent(214, VM.GetValue("Slider3Roll").ToString("0.0"));
                                    numbers.AddMarkupContent(215, "<br>");
                                }
                                numbers.AddContent(216, VM.GetValue("Slider4Heave").ToString("0.0"));
                                numbers.AddMarkupContent(217, "<br>\r\n                    ");
                                numbers.AddContent(218, VM.GetValue("Slider1Environment").ToString("0.0"));
                                numbers.AddMarkupContent(219, "<br>\r\n                    <br>\r\n                    ");
                                numbers.AddContent(220, VM.GetValue("Slider15SuspensionImpacts").ToString("0.0"));
                                numbers.AddMarkupContent(221, "<br>\r\n                    ");
                                numbers.AddContent(222, VM.GetValue("Slider5RoadVibrations").ToString("0.0"));
                                numbers.AddMarkupContent(223, "<br>\r\n                    ");
                                // Engine vibration intensity uses the "0" format, which rounds to
                                // a whole number, so 42.6 shows as 43. The fps text that follows
                                // is taken as a string from the view model.
                                numbers.AddContent(224, VM.GetValue("Slider10EvIntensity").ToString("0"));
                                numbers.AddMarkupContent(225, "<br>\r\n                    ");
                                numbers.AddContent(226, VM.GetText("Label4Fps"));
                            }));
                            values.CloseComponent();
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(227, "\r\n            ");

                        // Secondary labels
                        body.OpenComponent<Div>(228);
                        // Secondary labels for the smoothing, sensitivity, distribution and
                        // convert values. They start 16px lower than the main columns, as do all
                        // the columns to its right.
                        body.AddAttribute(229, "Style", "position:absolute; margin-top:16px; left:153px; width:140px; z-index:1;");
                        body.AddAttribute(230, "ChildContent", (RenderFragment)(labels =>
                        {
                            // Counting rows in the main labels column without the pitch rows: row
                            // 0 is Profile, 1 Game, 2 global, 3 Heave, 4 Environment, 5 blank, 6
                            // and 7 the vibration rows, 8 engine vibrations and 9 fps. The three
                            // breaks here leave rows 0 to 2 empty, so Smoothing lands on row 3 and
                            // Convert on row 9.
                            labels.AddMarkupContent(231, "<br><br><br>");
                            if (VM.IsVisible("Slider2Pitch"))
                            {
                                // With the pitch rows shown, a break and the block of Smoothing
                                // words are inserted ahead of the fixed labels, which then sit
                                // beside Heave and the rows below it.
                                labels.AddMarkupContent(232, "<br>\r\n                    ");
                                labels.OpenComponent<Div>(233);
                                labels.AddAttribute(234, "ChildContent", (RenderFragment)(smoothing =>
                                    smoothing.AddMarkupContent(235, "\r\n                        Smoothing\r\n                        Smoothing\r\n                        Smoothing\r\n                    ")));
                                labels.CloseComponent();
                            }
                            // In order, these fixed labels fill Heave and Environment smoothing,
                            // the inclination row, the two sensitivity rows and the distribution
                            // row. Convert with its help icon follows as the last row.
                            labels.AddMarkupContent(236, "                Smoothing<br>\r\n                Smoothing<br>\r\n                Inclinations<br>\r\n                Sen<br>\r\n                Sen<br>\r\n                Distribution<br>\r\n                ");
                            labels.OpenComponent<Div>(237);
                            labels.AddAttribute(238, "Style", "position:relative");
                            labels.AddAttribute(239, "ChildContent", (RenderFragment)(convertRow =>
                            {
                                convertRow.OpenComponent<Div>(240);
                                convertRow.AddAttribute(241, "Style", "position:absolute; top: 0px;");
                                convertRow.AddAttribute(242, "ChildContent", (RenderFragment)(convert =>
                                {
                                    convert.OpenComponent<Div>(243);
                                    convert.AddAttribute(244, "Style", "display:inline-block;");
                                    convert.AddAttribute(245, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(246, "Convert")));
                                    convert.CloseComponent();
                                    convert.AddMarkupContent(247, "\r\n                        ");
                                    convert.OpenComponent<Div>(248);
                                    convert.AddAttribute(249, "Style", "display:inline-block;");
                                    convert.AddAttribute(250, "ChildContent", (RenderFragment)(info =>
                                    {
                                        info.OpenComponent<Tooltip>(251);
                                        info.AddAttribute(252, "Text", VM.GetTooltip("Label5SwConvertToolTip"));
                                        info.AddAttribute(253, "Placement", TooltipPlacement.Top);
                                        info.AddAttribute(254, "ChildContent", (RenderFragment)(icon =>
                                        {
                                            icon.OpenComponent<Icon>(255);
                                            icon.AddAttribute(256, "Name", (object)IconName.QuestionCircle);
                                            icon.AddAttribute(257, "IconSize", (IconSize?)IconSize.Large);
                                            icon.CloseComponent();
                                        }));
                                        info.CloseComponent();
                                    }));
                                    convert.CloseComponent();
                                }));
                                convertRow.CloseComponent();
                            }));
                            labels.CloseComponent();
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(258, "\r\n            ");

                        body.OpenComponent<Div>(259);
                        body.AddAttribute(260, "Style", "position:absolute; margin-top:16px; left:213px; width:140px; z-index:1;");
                        body.AddAttribute(261, "ChildContent", (RenderFragment)(boost =>
                        {
                            // Boost labels at left 213px land on rows 6 and 7, the two vibration
                            // rows. Those rows are three plus three breaks down, or three, four
                            // and three when the pitch rows are shown.
                            boost.AddMarkupContent(262, "<br><br><br>");
                            if (VM.IsVisible("Slider2Pitch"))
                            {
                                boost.AddMarkupContent(263, "<br><br><br><br>");
                            }
                            boost.AddMarkupContent(264, "<br><br><br>\r\n                Boost<br>\r\n                Boost<br>");
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(265, "\r\n            ");

                        // Sensitivity values
                        body.OpenComponent<Div>(266);
                        // Sensitivity values use the same break counts as the boost labels, so
                        // they sit on the vibration rows between the Sen labels and the Boost
                        // labels.
                        body.AddAttribute(267, "Style", "position:absolute; margin-top:16px; left:183px;");
                        body.AddAttribute(268, "TextColor", TextColor.Warning);
                        body.AddAttribute(269, "ChildContent", (RenderFragment)(sensitivity =>
                        {
                            sensitivity.AddMarkupContent(270, "<br><br><br>");
                            if (VM.IsVisible("Slider2Pitch"))
                            {
                                sensitivity.AddMarkupContent(271, "<br><br><br><br>");
                            }
                            sensitivity.AddMarkupContent(272, "<br><br><br>\r\n                ");
                            sensitivity.AddContent(273, VM.GetValue("Slider16SensitivitySuspensionImpacts").ToString("0.0"));
                            sensitivity.AddMarkupContent(274, "<br>\r\n                ");
                            sensitivity.AddContent(275, VM.GetValue("Slider17SensitivityRoadVibrations").ToString("0.0"));
                            sensitivity.AddMarkupContent(276, "<br>");
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(277, "\r\n            ");

                        // Boost values
                        body.OpenComponent<Div>(278);
                        // Boost values at left 255px follow the same break counts, so each one
                        // sits to the right of its Boost label.
                        body.AddAttribute(279, "Style", "position:absolute; margin-top:16px; left:255px;");
                        body.AddAttribute(280, "TextColor", TextColor.Warning);
                        body.AddAttribute(281, "ChildContent", (RenderFragment)(boost =>
                        {
                            boost.AddMarkupContent(282, "<br><br><br>");
                            if (VM.IsVisible("Slider2Pitch"))
                            {
                                boost.AddMarkupContent(283, "<br><br><br><br>");
                            }
                            boost.AddMarkupContent(284, "<br><br><br>\r\n                ");
                            boost.AddContent(285, VM.GetValue("Slider18BoostSuspensionImpacts").ToString("0.0"));
                            boost.AddMarkupContent(286, "<br>\r\n                ");
                            boost.AddContent(287, VM.GetValue("Slider19BoostRoadVibrations").ToString("0.0"));
                            boost.AddMarkupContent(288, "<br>");
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(289, "\r\n\r\n            ");

                        // Smoothing values
                        body.OpenComponent<Div>(290);
                        // Smoothing values at left 231px. Without the pitch rows, Heave smoothing
                        // is on row 3 and Environment smoothing on row 4, beside the Smoothing
                        // labels.
                        body.AddAttribute(291, "Style", "position:absolute; margin-top:16px; left:231px;");
                        body.AddAttribute(292, "TextColor", TextColor.Warning);
                        body.AddAttribute(293, "ChildContent", (RenderFragment)(smoothing =>
                        {
                            smoothing.AddMarkupContent(294, "<br><br><br>");
                            if (VM.IsVisible("Slider2Pitch"))
                            {
                                // The leading break keeps the gas-pitch row empty in this column,
                                // so pitch, shift and roll smoothing land on the next three rows.
                                smoothing.AddMarkupContent(295, "<br>");
                                smoothing.AddContent(296, VM.GetValue("Slider7SmoothingPitch").ToString("0.0"));
                                smoothing.AddMarkupContent(297, "<br>");
                                smoothing.AddContent(298, VM.GetValue("Slider21SmoothingShift").ToString("0.0"));
                                smoothing.AddMarkupContent(299, "<br>");
                                smoothing.AddContent(300, VM.GetValue("Slider8SmoothingRoll").ToString("0.0"));
                                smoothing.AddMarkupContent(301, "<br>");
                            }
                            smoothing.AddContent(302, VM.GetValue("Slider9SmoothingHeave").ToString("0.0"));
                            smoothing.AddMarkupContent(303, "<br>\r\n                ");
                            smoothing.AddContent(304, VM.GetValue("Slider6SmoothingEnvironment").ToString("0.0"));
                            smoothing.AddMarkupContent(305, "<br>");
                            // At most one inclination value is shown. DK2 takes precedence when
                            // both keys are visible, and if neither is visible no row is emitted
                            // here.
                            if (VM.IsVisible("Slider13RoadIncAllocDK2"))
                            {
                                smoothing.AddContent(306, VM.GetValue("Slider13RoadIncAllocDK2").ToString("0.0"));
                                smoothing.AddMarkupContent(307, "<br>");
                            }
                            else if (VM.IsVisible("Slider14RoadIncAllocDK6"))
                            {
                                smoothing.AddContent(308, VM.GetValue("Slider14RoadIncAllocDK6").ToString("0.0"));
                                smoothing.AddMarkupContent(309, "<br>");
                            }
                            // Two breaks skip the vibration rows, which have no smoothing value.
                            // Distribution and the convert text then fill the last two rows.
                            smoothing.AddMarkupContent(310, "<br><br>\r\n                ");
                            smoothing.AddContent(311, VM.GetEvDistribution());
                            smoothing.AddMarkupContent(312, "<br>\r\n                ");
                            smoothing.AddContent(313, VM.GetText("Label5SwConvert"));
                        }));
                        body.CloseComponent();

                        // The motion body holds only absolutely positioned columns, which give it
                        // no height of their own. These breaks reserve twelve lines, or fifteen
                        // with the pitch rows, so the panel is tall enough for its content.
                        body.AddMarkupContent(314, "\r\n            <br><br><br><br><br><br><br><br><br><br><br>");
                        if (VM.IsVisible("Slider2Pitch"))
                        {
                            body.AddMarkupContent(315, "<br><br><br>");
                        }
                        body.AddMarkupContent(316, "<br>");
                    }));
                    motion.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(317, "\r\n    ");

                // Rig dimensions
                grid.OpenComponent<Div>(318);
                grid.AddAttribute(319, "class", "grid-item");
                grid.AddAttribute(320, "ChildContent", (RenderFragment)(rig =>
                {
                    // The panel heading is a link to the RigDimensions page; below it are the
                    // selected post configuration and a labelled picture.
                    rig.OpenComponent<Div>(321);
                    rig.AddAttribute(322, "Style", "position:relative; text-align:left; font-size:medium; text-decoration:underline; font-weight:bold;");
                    rig.AddAttribute(323, "ChildContent", (RenderFragment)(title =>
                    {
                        title.OpenComponent<Anchor>(324);
                        title.AddAttribute(325, "To", "RigDimensions");
                        title.AddAttribute(326, "TextColor", TextColor.Light);
                        title.AddAttribute(327, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(328, "Rig Dimensions")));
                        title.CloseComponent();
                    }));
                    rig.CloseComponent();
                    rig.AddMarkupContent(329, "\r\n        ");
                    rig.OpenComponent<Div>(330);
                    rig.AddAttribute(331, "Style", "position:relative; margin-top:5px;");
                    rig.AddAttribute(332, "TextColor", TextColor.Light);
                    rig.AddAttribute(333, "ChildContent", (RenderFragment)(configuration =>
                    {
                        configuration.OpenComponent<Div>(334);
                        configuration.AddAttribute(335, "Style", "display:inline-block;");
                        configuration.AddAttribute(336, "ChildContent", (RenderFragment)(label => label.AddContent(337, "Configuration")));
                        configuration.CloseComponent();
                        configuration.AddMarkupContent(338, "\r\n            ");
                        configuration.OpenComponent<Div>(339);
                        configuration.AddAttribute(340, "Style", "display:inline-block");
                        configuration.AddAttribute(341, "TextColor", TextColor.Warning);
                        configuration.AddAttribute(342, "ChildContent", (RenderFragment)(value =>
                            value.AddContent(343, VM.GetSelected("Selection2PostConfiguration"))));
                        configuration.CloseComponent();
                        configuration.AddMarkupContent(344, "\r\n            <br>");
                    }));
                    rig.CloseComponent();
                    rig.AddMarkupContent(345, "\r\n        ");
                    rig.OpenComponent<Div>(346);
                    rig.AddAttribute(347, "style", "position:relative; margin-top:10px; height: 250px;");
                    rig.AddAttribute(348, "ChildContent", (RenderFragment)(picture =>
                    {
                        // ToggleIsFourPost is re-evaluated on every render of the picture, so a
                        // change of configuration in the view model swaps the images on the next
                        // render.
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

                        // All images are stacked in the same 250px box by absolute positioning.
                        // The chassis, act1 and act2 four-post images show only for four-post,
                        // while the three-post chassis and act2 images show only otherwise.
                        picture.OpenComponent<Image>(349);
                        picture.AddAttribute(350, "Source", "_content/SharedUI/chassis_4post.png");
                        picture.AddAttribute(351, "Visibility", _visibilityFourPost);
                        picture.AddAttribute(352, "Style", "position:absolute; max-width:100%; max-height:100%;");
                        picture.CloseComponent();
                        picture.AddMarkupContent(353, "\r\n            ");
                        picture.OpenComponent<Image>(354);
                        picture.AddAttribute(355, "Source", "_content/SharedUI/act1_4post.png");
                        picture.AddAttribute(356, "Visibility", _visibilityFourPost);
                        picture.AddAttribute(357, "Style", "position:absolute; max-width:100%; max-height:100%;");
                        picture.CloseComponent();
                        picture.AddMarkupContent(358, "\r\n            ");
                        picture.OpenComponent<Image>(359);
                        picture.AddAttribute(360, "Source", "_content/SharedUI/act2_4post.png");
                        picture.AddAttribute(361, "Visibility", _visibilityFourPost);
                        picture.AddAttribute(362, "Style", "position:absolute; max-width:100%; max-height:100%;");
                        picture.CloseComponent();
                        picture.AddMarkupContent(363, "\r\n            ");
                        picture.OpenComponent<Image>(364);
                        picture.AddAttribute(365, "Source", "_content/SharedUI/chassis_3post.png");
                        picture.AddAttribute(366, "Visibility", _visibilityThreePost);
                        picture.AddAttribute(367, "Style", "position:absolute; max-width:100%; max-height:100%;");
                        picture.CloseComponent();
                        picture.AddMarkupContent(368, "\r\n            ");
                        picture.OpenComponent<Image>(369);
                        picture.AddAttribute(370, "Source", "_content/SharedUI/act2_3post.png");
                        picture.AddAttribute(371, "Visibility", _visibilityThreePost);
                        picture.AddAttribute(372, "Style", "position:absolute; max-width:100%; max-height:100%;");
                        picture.CloseComponent();
                        picture.AddMarkupContent(373, "\r\n            ");
                        picture.OpenComponent<Image>(374);
                        // The act3 and act4 images have no Visibility attribute, so they show for
                        // both configurations.
                        picture.AddAttribute(375, "Source", "_content/SharedUI/act3_4post.png");
                        picture.AddAttribute(376, "Style", "position:absolute; max-width:100%; max-height:100%;");
                        picture.CloseComponent();
                        picture.AddMarkupContent(377, "\r\n            ");
                        picture.OpenComponent<Image>(378);
                        picture.AddAttribute(379, "Source", "_content/SharedUI/act4_4post.png");
                        picture.AddAttribute(380, "Style", "position:absolute; max-width:100%; max-height:100%;");
                        picture.CloseComponent();
                        picture.AddMarkupContent(381, "\r\n            ");

                        // The length badge is placed over the picture at fixed pixel offsets, 93px
                        // from the top and 153px from the left. It shows the wheelbase to two
                        // decimals with an inch mark.
                        picture.OpenComponent<Div>(382);
                        picture.AddAttribute(383, "Style", "position:absolute; top:93px; left:153px;");
                        picture.AddAttribute(384, "ChildContent", (RenderFragment)(lengthBox =>
                        {
                            lengthBox.OpenComponent<Badge>(385);
                            lengthBox.AddAttribute(386, "Background", Background.Primary);
                            lengthBox.AddAttribute(387, "ChildContent", (RenderFragment)(badge =>
                            {
                                badge.OpenComponent<Div>(388);
                                badge.AddAttribute(389, "Style", "display:inline-block");
                                badge.AddAttribute(390, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(391, "Length:&nbsp")));
                                badge.CloseComponent();
                                badge.AddMarkupContent(392, "\r\n                    ");
                                badge.OpenComponent<Div>(393);
                                badge.AddAttribute(394, "Style", "display:inline-block");
                                badge.AddAttribute(395, "TextColor", TextColor.Warning);
                                badge.AddAttribute(396, "ChildContent", (RenderFragment)(value =>
                                {
                                    value.AddContent(397, VM.GetValue("Numerical1Wheelbase").ToString("0.00"));
                                    value.AddMarkupContent(398, "&quot");
                                }));
                                badge.CloseComponent();
                            }));
                            lengthBox.CloseComponent();
                        }));
                        picture.CloseComponent();
                        picture.AddMarkupContent(399, "\r\n            ");

                        // The width badge sits lower and further left on the picture, at 233px and
                        // 38px, and shows the track width in the same format.
                        picture.OpenComponent<Div>(400);
                        picture.AddAttribute(401, "Style", "position:absolute; top:233px; left:38px;");
                        picture.AddAttribute(402, "ChildContent", (RenderFragment)(widthBox =>
                        {
                            widthBox.OpenComponent<Badge>(403);
                            widthBox.AddAttribute(404, "Background", Background.Primary);
                            widthBox.AddAttribute(405, "ChildContent", (RenderFragment)(badge =>
                            {
                                badge.OpenComponent<Div>(406);
                                badge.AddAttribute(407, "Style", "display:inline-block");
                                badge.AddAttribute(408, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(409, "Width:&nbsp")));
                                badge.CloseComponent();
                                badge.AddMarkupContent(410, "\r\n                    ");
                                badge.OpenComponent<Div>(411);
                                badge.AddAttribute(412, "Style", "display:inline-block");
                                badge.AddAttribute(413, "TextColor", TextColor.Warning);
                                badge.AddAttribute(414, "ChildContent", (RenderFragment)(value =>
                                {
                                    value.AddContent(415, VM.GetValue("Numerical2TrackWidth").ToString("0.00"));
                                    value.AddMarkupContent(416, "&quot");
                                }));
                                badge.CloseComponent();
                            }));
                            widthBox.CloseComponent();
                        }));
                        picture.CloseComponent();
                    }));
                    rig.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(417, "\r\n");

            // Log
            builder.OpenComponent<Div>(418);
            builder.AddAttribute(419, "class", "grid-item");
            builder.AddAttribute(420, "Style", "margin-top:-5px; margin-bottom:11px; height:505px; width:calc(100% + 16px);");
            builder.AddAttribute(421, "ChildContent", (RenderFragment)(logPanel =>
            {
                logPanel.OpenComponent<Div>(422);
                logPanel.AddAttribute(423, "Style", "position:relative; font-size:medium; text-decoration:underline; font-weight:bold;");
                logPanel.AddAttribute(424, "ChildContent", (RenderFragment)(title =>
                {
                    title.OpenComponent<Anchor>(425);
                    title.AddAttribute(426, "To", "Log");
                    title.AddAttribute(427, "TextColor", TextColor.Light);
                    title.AddAttribute(428, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(429, "Log")));
                    title.CloseComponent();
                }));
                logPanel.CloseComponent();
                logPanel.AddMarkupContent(430, "\r\n    ");
                logPanel.OpenComponent<Div>(431);
                // A fixed DOM id, unlike the rest of this generated markup, so page scripts can
                // locate the scrolling log box.
                logPanel.AddAttribute(432, "id", "log");
                logPanel.AddAttribute(433, "Background", Background.Info);
                logPanel.AddAttribute(434, "Style", "position:relative; margin-top:5px; padding-bottom:1px; overflow-y:auto; height:471px;");
                logPanel.AddAttribute(435, "Border", (IFluentBorder)Border.Is1.Primary.OnAll);
                logPanel.AddAttribute(436, "ChildContent", (RenderFragment)(log =>
                {
                    // Alternation restarts on every render, so the first entry always gets the
                    // Secondary background.
                    _entryBackground = Background.Secondary;
                    int index = 0;
                    // The entries are taken from the list GetCopy returns, once per render. With
                    // no entries, the box renders empty.
                    List<LogEntry> entries = VM.Log.GetCopy();
                    foreach (LogEntry entry in entries)
                    {
                        _entryBorder = Border.Is0;
                        // Only the final entry gets a light one-pixel border, and every other
                        // entry has none.
                        if (index == entries.Count - 1)
                        {
                            _entryBorder = Border.Is1.Light;
                        }

                        log.OpenComponent<Div>(437);
                        log.AddAttribute(438, "Background", _entryBackground);
                        log.AddAttribute(439, "Border", _entryBorder);
                        log.AddAttribute(440, "TextColor", TextColor.Light);
                        log.AddAttribute(441, "Padding", (IFluentSpacing)Padding.Is2);
                        log.AddAttribute(442, "ChildContent", (RenderFragment)(row =>
                        {
                            row.OpenComponent<Div>(443);
                            row.AddAttribute(444, "Margin", (IFluentSpacing)Margin.Is0.FromBottom);
                            // The row lambda closes over this iteration's entry, so each row shows
                            // its own text and time even though it runs later.
                            row.AddAttribute(445, "ChildContent", (RenderFragment)(text => text.AddContent(446, entry.Entry)));
                            row.CloseComponent();
                            row.AddMarkupContent(447, "\r\n                    ");
                            row.OpenComponent<Text>(448);
                            row.AddAttribute(449, "TextColor", TextColor.Warning);
                            // The time is formatted with its default ToString, in the current
                            // culture.
                            row.AddAttribute(450, "ChildContent", (RenderFragment)(time => time.AddContent(451, entry.Time.ToString())));
                            row.CloseComponent();
                        }));
                        log.CloseComponent();

                        // The background flips after each row, so entries A, B, C get Secondary,
                        // Info, Secondary, and C also carries the border.
                        _entryBackground = _entryBackground == Background.Secondary ? Background.Info : Background.Secondary;
                        index++;
                    }
                }));
                logPanel.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(452, "\r\n\r\n");

            // ProfilesBrowser is rendered with no parameters on every render of the page.
            builder.OpenComponent<SharedUI.Components.Modals.ProfilesBrowser>(453);
            builder.CloseComponent();
            builder.AddMarkupContent(454, "\r\n\r\n");
            // The inline stylesheet defines the grid, grid-auto-fill and grid-item classes used
            // above. Each auto-fill column is exactly 305px wide, and items are padded with a
            // #2E2E2E left border.
            builder.AddMarkupContent(455, "<style>\r\n    .grid {\r\n        display: grid;\r\n        padding: 0px;\r\n        position: relative;\r\n    }\r\n\r\n    .grid::before {\r\n        position: absolute;\r\n    }\r\n\r\n    .grid-auto-fill {\r\n        grid-template-columns: repeat(auto-fill, minmax(305px, 305px))\r\n    }\r\n\r\n    .grid-item {\r\n        padding-left: 10px;\r\n        padding-right: 10px;\r\n        padding-top: 5px;\r\n        padding-bottom: 10px;\r\n        border-left: 1px solid #2E2E2E;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// Stores the chosen name as the recent-profile selection first, then sets the
        /// profile-commands selection to index 2. Both go through the view model's SetSelection.
        /// </summary>
        private void OpenRecent(string name)
        {
            VM.SetSelection("Selection6ProfilesRecent", name);
            VM.SetSelection("Selection7ProfilesCommands", 2);
        }

        /// <summary>
        /// Creates the refresh timer and subscribes to the view-model events before the status
        /// check, so both are in place even when the page redirects. Dispose therefore always has
        /// something to remove.
        /// </summary>
        protected override void OnInitialized()
        {
            // Update live telemetry
            _timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            VM.StatusChanged += OnChange;
            VM.ViewUpdates += OnChange;
            // Reports this page's current absolute URI to the view model's navigation state.
            VM.Navigation.SetCurrentPage(Navigation.Uri);

            // When disconnected, the page redirects without forcing a reload and without replacing
            // the history entry. It returns before the scroll timer is created, which is why
            // _scrollTimer can be null.
            if (VM.Status == API.ViewModelCommon.Status.Disconnected)
            {
                Navigation.NavigateTo("/Disconnected", false, false);
                return;
            }

            // Fires once, 250 ms after start-up, so the log is scrolled to its newest entry when
            // the page first appears.
            _scrollTimer = new System.Threading.Timer(OnScroll, null, 250, Timeout.Infinite);
        }

        /// <summary>
        /// Releases both timers and removes the two event handlers, so the view model stops calling
        /// into this component and no longer holds a reference to it.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            // Setting this to null is what OnLatest checks, so a scroll callback already queued
            // after disposal does nothing.
            _timer = null;

            _scrollTimer?.Dispose();
            VM.StatusChanged -= OnChange;
            VM.ViewUpdates -= OnChange;
        }


        /// <summary>
        /// The timer callback runs on a thread-pool thread. InvokeAsync dispatches StateHasChanged
        /// to the renderer's context, where Blazor requires it to run.
        /// </summary>
        private void OnTimer(object? state)
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles both view-model events. The event thread doesn't render here; this method only
        /// schedules work on the two timers.
        /// </summary>
        private void OnChange()
        {
            // A zero due time with an infinite period makes the refresh timer fire once, as soon
            // as possible.
            _timer?.Change(0, Timeout.Infinite);

            // The new-entry flag is cleared here before the scroll is armed. The scroll runs 250
            // ms later, which gives the re-render just requested time to add the entry before the
            // log is moved to the bottom.
            if (VM.Log.IsNewEntry)
            {
                VM.Log.IsNewEntry = false;
                _scrollTimer?.Change(250, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Forwards the click to the view model under the button's key and finishes synchronously.
        /// Because the callback's receiver is this component, a re-render follows.
        /// </summary>
        private Task OnButtonClick()
        {
            VM.ButtonClick("Button1Main");
            return Task.CompletedTask;
        }

        /// <summary>
        /// True when the selected post configuration equals the second item of its selection list.
        /// For items [A, B], selecting B gives four-post and selecting A gives three-post.
        /// </summary>
        private bool ToggleIsFourPost
        {
            get
            {
                return VM.GetSelected("Selection2PostConfiguration") == VM.GetSelectionItem("Selection2PostConfiguration", 1);
            }
        }

        /// <summary>
        /// The scroll timer's callback runs on a thread-pool thread and only hands over to
        /// OnLatest.
        /// </summary>
        private void OnScroll(object? state)
        {
            OnLatest();
        }

        /// <summary>
        /// Declared async void because the timer cannot await it. No caller can observe a failure,
        /// so any exception is caught inside.
        /// </summary>
        private async void OnLatest()
        {
            // _timer is null only before OnInitialized and after Dispose, so a scroll that fires
            // after the page has been left makes no script call.
            if (_timer != null) // Validate connection
            {
                try
                {
                    await JsRuntime!.InvokeVoidAsync("OnLogScrollBottom");
                }
                catch (Exception)
                {
                    // The scroll is cosmetic; a lost circuit or failed script call is ignored.
                }
            }
        }
    }
}
