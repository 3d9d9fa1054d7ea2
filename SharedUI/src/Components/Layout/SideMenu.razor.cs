/*
 * Renders a vertical Blazorise navigation bar with five links (dashboard, motion, rig, log,
 * settings) and marks one of them with a red end border and bold text. Two parallel lists,
 * _borders and _textWeights, hold each item's styling by BarItems index, and BuildRenderTree reads
 * them. HighlightItem rewrites the lists, either from a click on an item or from the VM navigation
 * event through EvaluateNavigationTitle. A dormant one-shot timer then triggers a re-render
 * through InvokeAsync. OnInitialized must fill both lists before the first render, and Dispose
 * stops the timer and unhooks the event.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BranelorLogger;

namespace SharedUI.Components.Layout
{
    /// <summary>
    /// Implements IDisposable so the framework calls Dispose when the component is removed, which
    /// releases the timer and the event subscription taken in OnInitialized.
    /// </summary>
    public class SideMenu : ComponentBase, IDisposable
    {
        /// <summary>
        /// Created in OnInitialized with infinite due time and period, so it never fires on its
        /// own. Each Change(0, Infinite) call makes it fire once right away, which schedules a
        /// single re-render. It is null before OnInitialized, hence the null-conditional calls.
        /// </summary>
        private System.Threading.Timer _timer;

        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Its Navigation.NavigationUpdate event is subscribed in OnInitialized and unsubscribed in
        /// Dispose, and its Navigation.Title drives EvaluateNavigationTitle.
        /// </summary>
        [Inject]
        private SharedUI.Data.ViewModelService VM { get; set; }


        #region Declarations
        /// <summary>
        /// Icon content passed to the Dashboard BarIcon as IconName: a 40x40 image with a small
        /// caption in a nested Div below it. The sequence numbers here (78 to 84) and in the other
        /// icon fragments are fixed literals, which the renderer uses to match frames between
        /// renders, and they stay apart from the 0 to 77 used in BuildRenderTree.
        /// </summary>
        private RenderFragment _dashboardIcon = __builder2 =>
        {
            __builder2.OpenComponent<Blazorise.Div>(78);
            __builder2.AddAttribute(79, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddMarkupContent(80, "<img src=\"_content/SharedUI/Dashboard.png\" style=\"width: 40px; height: 40px\">");
                __builder3.OpenComponent<Blazorise.Div>(81);
                // Unlike the other icons, this caption's Div also zeroes its margin and bottom
                // padding.
                __builder3.AddAttribute(82, "Style", "font-size:small; margin:0px; padding-bottom:0px;");
                __builder3.AddAttribute(83, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.AddContent(84, "Dash");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        };

        /// <summary>
        /// Same layout as _dashboardIcon, used for the Rig link (/RigDimensions).
        /// </summary>
        private RenderFragment _measureIcon = __builder2 =>
        {
            __builder2.OpenComponent<Blazorise.Div>(85);
            __builder2.AddAttribute(86, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddMarkupContent(87, "<img src=\"_content/SharedUI/Measure.png\" style=\"width: 40px; height: 40px\">");
                __builder3.OpenComponent<Blazorise.Div>(88);
                __builder3.AddAttribute(89, "Style", "font-size:small;");
                __builder3.AddAttribute(90, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.AddContent(91, "Rig");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        };

        /// <summary>
        /// Icon for the Motion link (/Motion), captioned Motion.
        /// </summary>
        private RenderFragment _lowFrequency = __builder2 =>
        {
            __builder2.OpenComponent<Blazorise.Div>(92);
            __builder2.AddAttribute(93, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddMarkupContent(94, "<img src=\"_content/SharedUI/LowFrequency.png\" style=\"width: 40px; height: 40px\">");
                __builder3.OpenComponent<Blazorise.Div>(95);
                __builder3.AddAttribute(96, "Style", "font-size:small;");
                __builder3.AddAttribute(97, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.AddContent(98, "Motion");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        };

        /// <summary>
        /// Icon for the Log link (/Log).
        /// </summary>
        private RenderFragment _log = __builder2 =>
        {
            __builder2.OpenComponent<Blazorise.Div>(99);
            __builder2.AddAttribute(100, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddMarkupContent(101, "<img src=\"_content/SharedUI/Log.png\" style=\"width: 40px; height: 40px\">");
                __builder3.OpenComponent<Blazorise.Div>(102);
                __builder3.AddAttribute(103, "Style", "font-size:small;");
                __builder3.AddAttribute(104, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.AddContent(105, "Log");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        };

        /// <summary>
        /// Icon for the Settings link (/Settings).
        /// </summary>
        private RenderFragment _settings = __builder2 =>
        {
            __builder2.OpenComponent<Blazorise.Div>(106);
            __builder2.AddAttribute(107, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddMarkupContent(108, "<img src=\"_content/SharedUI/Settings.png\" style=\"width: 40px; height: 40px\">");
                __builder3.OpenComponent<Blazorise.Div>(109);
                __builder3.AddAttribute(110, "Style", "font-size:small;");
                __builder3.AddAttribute(111, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.AddContent(112, "Settings");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        };
        #endregion

        #region Hilighting
        /// <summary>
        /// Seed values only. OnInitialized copies them into _borders, and later highlighting
        /// replaces list entries rather than these fields, so the fields keep Border.Is0.
        /// </summary>
        private IFluentBorder _borderDash = Blazorise.Border.Is0;
        private IFluentBorder _borderMotion = Blazorise.Border.Is0;
        private IFluentBorder _borderRig = Blazorise.Border.Is0;
        private IFluentBorder _borderLog = Blazorise.Border.Is0;
        private IFluentBorder _borderSettings = Blazorise.Border.Is0;

        /// <summary>
        /// The values double as indexes into _borders and _textWeights (Dash 0 through Settings 4).
        /// The enum order must therefore match the order in which OnInitialized adds the fields and
        /// the order of the items in BuildRenderTree.
        /// </summary>
        private enum BarItems { Dash, Motion, Rig, Log, Settings }
        /// <summary>
        /// Border for each item, indexed by BarItems. It is empty until OnInitialized adds five
        /// entries, and BuildRenderTree reads indexes 0 to 4, so rendering before that would throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private List<IFluentBorder> _borders = new List<IFluentBorder>();

        /// <summary>
        /// Like the border fields, these only seed _textWeights.
        /// </summary>
        private TextWeight _textWeightDash = TextWeight.Light;
        private TextWeight _textWeightMotion = TextWeight.Light;
        private TextWeight _textWeightRig = TextWeight.Light;
        private TextWeight _textWeightLog = TextWeight.Light;
        private TextWeight _textWeightSettings = TextWeight.Light;

        /// <summary>
        /// Text weight for each item, parallel to _borders. Clear walks both lists using
        /// _borders.Count, so the two lists must stay the same length.
        /// </summary>
        private List<TextWeight> _textWeights = new List<TextWeight>();

        /// <summary>
        /// Builds a dark Bar in VerticalSmall mode, with Visible false and CollapseMode Small.
        /// Inside is a scrollable BarMenu whose BarStart holds five BarItems. Each item reads its
        /// Border and its icon's TextWeight from the lists at its BarItems index, so a re-render
        /// after HighlightItem shows the new highlight.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Blazorise.Bar>(0);
            __builder.AddAttribute(1, "Breakpoint", (object)global::Blazorise.Breakpoint.Desktop);
            __builder.AddAttribute(2, "NavigationBreakpoint", (object)global::Blazorise.Breakpoint.Desktop);
            __builder.AddAttribute(3, "ThemeContrast", (object)global::Blazorise.ThemeContrast.Dark);
            __builder.AddAttribute(5, "Mode", (object)global::Blazorise.BarMode.VerticalSmall);
            __builder.AddAttribute(6, "CollapseMode", (object)global::Blazorise.BarCollapseMode.Small);
            __builder.AddAttribute(7, "Visible", (object)false);
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<Blazorise.BarMenu>(9);
                // Vertical scrolling keeps every item reachable when the window is shorter than
                // the menu, and horizontal overflow is hidden.
                __builder2.AddAttribute(10, "Style", "overflow-y:auto; overflow-x:hidden;");
                __builder2.AddAttribute(11, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Blazorise.BarStart>(12);
                    __builder3.AddAttribute(13, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<Blazorise.BarItem>(14);
                        __builder4.AddAttribute(15, "Border", _borders[0]); // Highlight this one to start
                        // The click updates the lists, and the EventCallback bound to this
                        // component re-renders it after the handler. The BarLink inside handles
                        // navigation to its To route.
                        __builder4.AddAttribute(16, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                        {
                            HighlightItem((int)BarItems.Dash);
                        }));
                        __builder4.AddAttribute(17, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<Blazorise.BarLink>(18);
                            // Root route; the Dashboard title in EvaluateNavigationTitle maps back
                            // to this item.
                            __builder5.AddAttribute(19, "To", "/");
                            __builder5.AddAttribute(20, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.OpenComponent<Blazorise.BarIcon>(21);
                                __builder6.AddAttribute(22, "IconName", _dashboardIcon);
                                __builder6.AddAttribute(23, "Margin", Margin.Is0);
                                __builder6.AddAttribute(24, "TextWeight", _textWeights[0]);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(25, "\r\n                    Dashboard\r\n                ");
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(26, "\r\n            ");
                        // Motion item, index 1. Only the click handler highlights it, because
                        // EvaluateNavigationTitle leaves the lists unchanged for the Motion Tuning
                        // title.
                        __builder4.OpenComponent<Blazorise.BarItem>(27);
                        __builder4.AddAttribute(28, "Border", _borders[1]);
                        __builder4.AddAttribute(29, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                        {
                            HighlightItem((int)BarItems.Motion);
                        }));
                        __builder4.AddAttribute(30, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<Blazorise.BarLink>(31);
                            __builder5.AddAttribute(32, "To", "/Motion");
                            __builder5.AddAttribute(33, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.OpenComponent<Blazorise.BarIcon>(34);
                                __builder6.AddAttribute(35, "IconName", _lowFrequency);
                                __builder6.AddAttribute(36, "Margin", Margin.Is0);
                                __builder6.AddAttribute(37, "TextWeight", _textWeights[1]);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(38, "\r\n                    Motion\r\n                ");
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(39, "\r\n            ");
                        // Rig item, index 2, routed to /RigDimensions.
                        __builder4.OpenComponent<Blazorise.BarItem>(40);
                        __builder4.AddAttribute(41, "Border", _borders[2]);
                        __builder4.AddAttribute(42, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                        {
                            HighlightItem((int)BarItems.Rig);
                        }));
                        __builder4.AddAttribute(43, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<Blazorise.BarLink>(44);
                            __builder5.AddAttribute(45, "To", "/RigDimensions");
                            __builder5.AddAttribute(46, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.OpenComponent<Blazorise.BarIcon>(47);
                                __builder6.AddAttribute(48, "IconName", _measureIcon);
                                __builder6.AddAttribute(49, "Margin", Margin.Is0);
                                __builder6.AddAttribute(50, "TextWeight", _textWeights[2]);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(51, "\r\n                    Rig\r\n                ");
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(52, "\r\n            ");
                        // Log item, index 3.
                        __builder4.OpenComponent<Blazorise.BarItem>(53);
                        __builder4.AddAttribute(54, "Border", _borders[3]);
                        __builder4.AddAttribute(55, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                        {
                            HighlightItem((int)BarItems.Log);
                        }));
                        __builder4.AddAttribute(56, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<Blazorise.BarLink>(57);
                            __builder5.AddAttribute(58, "To", "/Log");
                            __builder5.AddAttribute(59, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.OpenComponent<Blazorise.BarIcon>(60);
                                __builder6.AddAttribute(61, "IconName", _log);
                                __builder6.AddAttribute(62, "Margin", Margin.Is0);
                                __builder6.AddAttribute(63, "TextWeight", _textWeights[3]);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(64, "\r\n                    Log\r\n                ");
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(65, "\r\n            ");
                        // Settings item, index 4. EvaluateNavigationTitle highlights this index
                        // when the title is Settings.
                        __builder4.OpenComponent<Blazorise.BarItem>(66);
                        __builder4.AddAttribute(67, "Border", _borders[4]);
                        __builder4.AddAttribute(68, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                        {
                            HighlightItem((int)BarItems.Dash);
                        }));
                        __builder4.AddAttribute(69, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<Blazorise.BarLink>(70);
                            __builder5.AddAttribute(71, "To", "/Settings");
                            __builder5.AddAttribute(72, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.OpenComponent<Blazorise.BarIcon>(73);
                                __builder6.AddAttribute(74, "IconName", _settings);
                                __builder6.AddAttribute(75, "Margin", Margin.Is0);
                                __builder6.AddAttribute(76, "TextWeight", _textWeights[4]);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(77, "\r\n                    Settings\r\n                ");
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Resets every item to no border and light text. The loop runs to _borders.Count and
        /// writes _textWeights at the same index, so a shorter _textWeights list would throw.
        /// </summary>
        private void Clear()
        {
            for (int i = 0; i < _borders.Count; i++)
            {
                _borders[i] = Blazorise.Border.Is0;
                _textWeights[i] = TextWeight.Light;
            }
        }

        /// <summary>
        /// Highlights exactly one item: Clear runs first, then the chosen index is set. For
        /// example, HighlightItem(2) leaves items 0, 1, 3 and 4 at Border.Is0 and Light, and gives
        /// item 2 a width-2 Danger border on its end side plus Bold text. An index outside 0 to 4
        /// throws ArgumentOutOfRangeException after Clear has already run.
        /// </summary>
        private void HighlightItem(int index)
        {
            Clear();
            _borders[index] = Blazorise.Border.Is2.Danger.OnEnd;
            _textWeights[index] = TextWeight.Bold;
            // Fires the timer once right away, so a re-render happens even when this runs from the
            // navigation event, whose handler does not re-render by itself. After a click, the
            // extra render repeats the same state.
            _timer?.Change(0, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// This is a bit of a cheat, but works until it is less hacky, should be good enough.
        /// </summary>
        private void EvaluateNavigationTitle()
        {
            // Maps the current title to a highlight. Dashboard and Settings select items 0 and 4.
            // Motion Tuning, Rig Dimensions and Log keep the current highlight, such as one set by
            // clicking that item. Any other title, including null, which a string switch sends to
            // default, clears all items. For example, a title of About leaves nothing highlighted
            // and fires the timer to re-render.
            switch (VM.Navigation.Title)
            {
                case "Dashboard":
                    HighlightItem((int)BarItems.Dash);
                    break;
                case "Motion Tuning":
                case "Rig Dimensions":
                case "Log":
                    break;
                case "Settings":
                    HighlightItem((int)BarItems.Settings);
                    break;
                default:
                    Clear(); // None selected
                    // Clear does not touch the timer, so the re-render is requested here
                    // explicitly.
                    _timer?.Change(0, System.Threading.Timeout.Infinite);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Runs before the first render, so both lists are filled before BuildRenderTree indexes
        /// them.
        /// </summary>
        protected override void OnInitialized()
        {
            // Dormant timer with OnTimer as its callback, no state, and neither a due time nor a
            // period.
            _timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);

            // Subscribed here and removed in Dispose. Without the removal, the VM's event would
            // keep referencing this component after it is gone.
            VM.Navigation.NavigationUpdate += OnChange;

            _borders.Add(_borderDash);
            _borders.Add(_borderMotion);
            _borders.Add(_borderRig);
            _borders.Add(_borderLog);
            _borders.Add(_borderSettings);

            // Dashboard (index 0) starts highlighted, replacing the Is0 copied from _borderDash.
            _borders[0] = Blazorise.Border.Is2.Danger.OnEnd;

            _textWeights.Add(_textWeightDash);
            _textWeights.Add(_textWeightMotion);
            _textWeights.Add(_textWeightRig);
            _textWeights.Add(_textWeightLog);
            _textWeights.Add(_textWeightSettings);

            // Dashboard also starts bold, pairing with its initial border.
            _textWeights[0] = TextWeight.Bold;
        }

        /// <summary>
        /// Disposes the timer so no pending callback re-renders a removed component, then unhooks
        /// the navigation event.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            VM.Navigation.NavigationUpdate -= OnChange;
        }

        private void OnTimer(object state)
        {
            // Timer callbacks run on a thread-pool thread. InvokeAsync moves StateHasChanged onto
            // the component's dispatcher, because calling it directly from another thread throws.
            // The returned task is not awaited.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handler for NavigationUpdate; it re-evaluates the highlight from the current title.
        /// </summary>
        private void OnChange()
        {
            EvaluateNavigationTitle();
        }
    }
}
