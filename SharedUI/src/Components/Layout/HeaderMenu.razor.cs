/*
 * Draws the fixed top bar: a back button on the left, the current navigation title, a status line
 * with the view-model's state text, and an optional red action button. Everything is read live
 * from the injected view-model and its Navigation object on each render. View and navigation
 * events, and a Connected status, arm a one-shot timer whose callback re-renders through
 * InvokeAsync. Status events also move the browser to "/" or "/Disconnected". OnInitialized
 * attaches three handlers and Dispose detaches the same three.
 */
using System;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Components;

namespace SharedUI.Components.Layout;

public class HeaderMenu : ComponentBase, IDisposable
{
    /// <summary>
    /// Stays null until OnInitialized creates it stopped; event handlers arm it, hence the
    /// null-conditional calls.
    /// </summary>
    private System.Threading.Timer? _timer = null;

    [Inject]
    private SharedUI.Data.ViewModelService VM { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// The tree is rebuilt from current view-model values on every render and nothing is cached
    /// between renders, so a fresh StateHasChanged is enough to show new titles, states or button
    /// settings.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Div>(0);
        __builder.AddAttribute(1, "TextColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TextColor>(TextColor.Light));
        __builder.AddAttribute(2, "Background", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Background>(Background.Dark));
        __builder.AddAttribute(3, "Style", "position:absolute; top:0px; left:0px; height:47px; width:100%;");
        __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<Div>(5);
            __builder2.AddAttribute(6, "Style", "position:absolute; top:12px; left:0px; width:65px;");
            __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // Chooses between a plain back button (web UI, or navigation currently not
                // allowed) and one wrapped in a tooltip showing VM.Navigation.LinkTitle. Example:
                // IsWebUi() false with IsButtonEnabled true takes the tooltip branch;
                // IsButtonEnabled false always lands here, whatever IsWebUi() returns.
                if (VM.IsWebUi() || IsNavButtonDisabled)
                {
                    __builder3.OpenComponent<Button>(8);
                    __builder3.AddAttribute(9, "Background", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Background>(Background.Primary));
                    __builder3.AddAttribute(10, "Block", true);
                    __builder3.AddAttribute(11, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Size?>(Size.ExtraSmall));
                    // Clicks go to OnButtonClick, which navigates to VM.Navigation.Link; the
                    // Disabled attribute blocks the click whenever IsButtonEnabled is false.
                    __builder3.AddAttribute(12, "Clicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(OnButtonClick))));
                    __builder3.AddAttribute(13, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsNavButtonDisabled));
                    __builder3.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // Both cases use the same image file; only the id differs, and the style
                        // block at the end of the tree gives the disabled id 0.25 opacity so a
                        // blocked button looks faded.
                        if( VM.Navigation.IsButtonEnabled)
                        {
                            __builder4.OpenComponent<Image>(15);
                            __builder4.AddAttribute(16, "id", "image-back-arrow-enabled");
                            __builder4.AddAttribute(17, "Source", "_content/SharedUI/BackArrow.png");
                            __builder4.CloseComponent();
                        }
                        else
                        {
                            __builder4.OpenComponent<Image>(18);
                            __builder4.AddAttribute(19, "id", "image-back-arrow-disabled");
                            __builder4.AddAttribute(20, "Source", "_content/SharedUI/BackArrow.png");
                            __builder4.CloseComponent();
                        }
                    }
                     ));
                    __builder3.CloseComponent();
                }
                else
                {
                    // Reached only when IsWebUi() is false and IsButtonEnabled is true, so the
                    // Disabled attribute below evaluates to false and the arrow is always the
                    // full-opacity enabled image.
                    __builder3.OpenComponent<Tooltip>(21);
                    __builder3.AddAttribute(22, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(VM.Navigation.LinkTitle));
                    __builder3.AddAttribute(23, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TooltipPlacement>(Blazorise.TooltipPlacement.Bottom));
                    __builder3.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Button>(25);
                        __builder4.AddAttribute(26, "Background", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Background>(Background.Primary));
                        __builder4.AddAttribute(27, "Block", true);
                        __builder4.AddAttribute(28, "Style", "width:65px;");
                        __builder4.AddAttribute(29, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Size?>(Size.ExtraSmall));
                        __builder4.AddAttribute(30, "Clicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(OnButtonClick))));
                        __builder4.AddAttribute(31, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsNavButtonDisabled));
                        __builder4.AddAttribute(32, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<Image>(33);
                            __builder5.AddAttribute(34, "id", "image-back-arrow-enabled");
                            __builder5.AddAttribute(35, "Source", "_content/SharedUI/BackArrow.png");
                            __builder5.CloseComponent();
                        }
                         ));
                        __builder4.CloseComponent();
                    }
                     ));
                    __builder3.CloseComponent();
                }
            }
             ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(36, "\r\n\r\n    ");
            __builder2.OpenComponent<Div>(37);
            __builder2.AddAttribute(38, "Style", "position:absolute; margin-left:10px; top:24px; left:65px; width:100%; font-size:large; font-weight:bold;");
            __builder2.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // Title is read on every render, so a NavigationUpdate that changes it appears
                // once the timer-driven re-render runs.
                __builder3.AddContent(40, VM.Navigation.Title);
            }
             ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(41, "\r\n    ");
            __builder2.OpenComponent<Div>(42);
            __builder2.AddAttribute(43, "Style", "position:absolute; margin-left:10px; top:1px; left:65px; width:305px; text-align:left;");
            __builder2.AddAttribute(44, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // When "DisState" is visible the line reads "RC: <state>  Motion: <branelor state>";
                // otherwise it reads "Status: <branelor state>". The state value after the label is
                // shown in both cases.
                if (VM.IsVisible("DisState"))
                {
                    __builder3.OpenComponent<Div>(45);
                    __builder3.AddAttribute(46, "Style", "display:inline-block;");
                    __builder3.AddAttribute(47, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(48, "RC:&nbsp");
                    }
                     ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(49, "\r\n            ");
                    __builder3.OpenComponent<Div>(50);
                    __builder3.AddAttribute(51, "Style", "display:inline-block;");
                    __builder3.AddAttribute(52, "TextColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TextColor>(TextColor.Warning));
                    __builder3.AddAttribute(53, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(54, VM.GetDisState());
                    }
                     ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(55, "\r\n            ");
                    __builder3.OpenComponent<Div>(56);
                    __builder3.AddAttribute(57, "Style", "display:inline-block;");
                    __builder3.AddAttribute(58, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(59, "&nbsp&nbspMotion:&nbsp");
                    }
                     ));
                    __builder3.CloseComponent();
                }
                else
                {
                    __builder3.OpenComponent<Div>(60);
                    __builder3.AddAttribute(61, "Style", "display:inline-block;");
                    __builder3.AddAttribute(62, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(63, "Status:&nbsp");
                    }
                     ));
                    __builder3.CloseComponent();
                }
                // Shared by both label layouts: the state text's colour comes from MessageColor,
                // switching from warning to danger when the red-flag toggle is on.
                __builder3.OpenComponent<Div>(64);
                __builder3.AddAttribute(65, "Style", "display:inline-block;");
                __builder3.AddAttribute(66, "TextColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TextColor>(MessageColor));
                __builder3.AddAttribute(67, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(68, VM.GetBranelorState());
                }
                 ));
                __builder3.CloseComponent();
                // The action button appears only when the view-model marks Button1Main visible and
                // the current title is not exactly "Dashboard" (a case-sensitive ordinal compare);
                // its text, tooltip and disabled state are all queried from the view-model by that
                // same key.
                if (VM.IsVisible("Button1Main") && VM.Navigation.Title != "Dashboard")
                {
                    __builder3.OpenComponent<Div>(69);
                    __builder3.AddAttribute(70, "Style", "position:absolute; top:0px; width:100%; padding-top:0px; padding-right:20px; text-align:right");
                    __builder3.AddAttribute(71, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Tooltip>(72);
                        __builder4.AddAttribute(73, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(VM.GetTooltip("Button1Main")));
                        __builder4.AddAttribute(74, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TooltipPlacement>(Blazorise.TooltipPlacement.Top));
                        __builder4.AddAttribute(75, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<Button>(76);
                            __builder5.AddAttribute(77, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Color>(Color.Danger));
                            __builder5.AddAttribute(78, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.Size?>(Size.Small));
                            __builder5.AddAttribute(79, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(VM.IsDisabled("Button1Main")));
                            // Because the callback is created with this component as receiver,
                            // Blazor re-renders it after VM.ButtonClick returns; later changes
                            // still need the subscribed events to reach the bar.
                            __builder5.AddAttribute(80, "Clicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
() => VM.ButtonClick("Button1Main")
                            )));
                            __builder5.AddAttribute(81, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(82, VM.GetText("Button1Main"));
                            }
                             ));
                            __builder5.CloseComponent();
                        }
                         ));
                        __builder4.CloseComponent();
                    }
                     ));
                    __builder3.CloseComponent();
                }
            }
             ));
            __builder2.CloseComponent();
        }
         ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(83, "\r\n\r\n\r\n");
        // Emitted after the bar on every render; it defines the two arrow ids used above, full
        // opacity for enabled and 0.25 for disabled, both at 90% height.
        __builder.AddMarkupContent(84, "<style>\r\n\r\n#image-back-arrow-enabled\r\n{\r\n    height: 90%;\r\n    margin-left: 0px;\r\n    opacity: 1;\r\n}\r\n\r\n#image-back-arrow-disabled {\r\n    height: 90%;\r\n    margin-left: 0px;\r\n    opacity: 0.25;\r\n}\r\n\r\n</style>");
    }

    /// <summary>
    /// Danger when VM.IsOn("Toggle1RedFlag") returns true, Warning otherwise; used only for the
    /// state text after the Status or Motion label.
    /// </summary>
    private TextColor MessageColor
    {
        get
        {
            if(!VM.IsOn("Toggle1RedFlag"))
            {
                return TextColor.Warning;
            }

            return TextColor.Danger;
        }
    }

    /// <summary>
    /// Inverse of VM.Navigation.IsButtonEnabled; it both disables the back button and forces the
    /// tooltip-free layout.
    /// </summary>
    private bool IsNavButtonDisabled
    {
        get
        {
            return VM.Navigation.IsButtonEnabled == false;
        }
    }
    protected override void OnInitialized()
    {
        // A dueTime and period of -1 (Timeout.Infinite) create the timer stopped, so no render is
        // queued until a handler calls Change. The timer is created before the subscriptions
        // below; otherwise an early event would find _timer null and its re-render would be lost.
        _timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimer), null, -1, -1);
        VM.StatusChanged += OnStatusChanged;
        VM.ViewUpdates += OnChange;
        VM.Navigation.NavigationUpdate += OnChange;
    }

    /// <summary>
    /// Disposes the timer, then removes the same three handlers OnInitialized added; the event
    /// delegates would otherwise keep referencing this component.
    /// </summary>
    public void Dispose()
    {
        _timer?.Dispose();
        VM.StatusChanged -= OnStatusChanged;
        VM.ViewUpdates -= OnChange;
        VM.Navigation.NavigationUpdate -= OnChange;
    }

    private void OnTimer(object? state)
    {
        // Timer callbacks run on a thread-pool thread, so StateHasChanged is marshalled onto the
        // component's dispatcher with InvokeAsync rather than called directly.
        InvokeAsync(() => StateHasChanged());
    }

    /// <summary>
    /// Every status event navigates: Connected goes to the root page, any other status goes to the
    /// disconnected page. Only the Connected case also schedules a re-render.
    /// </summary>
    private void OnStatusChanged()
    {
        if (VM.Status == API.ViewModelCommon.Status.Connected)
        {
            // The re-render is queued before navigating to "/", and the false argument keeps it a
            // client-side navigation without a full page reload.
            _timer?.Change(0, -1);
            Navigation.NavigateTo("/", false);
        }
        else
        {
            Navigation.NavigateTo("/Disconnected", false);
        }
    }

    private void OnChange()
    {
        // Re-arms the timer to fire once right away instead of rendering here, so handlers raised
        // on any thread never touch the renderer directly.
        _timer?.Change(0, -1);
    }

    private Task OnButtonClick()
    {
        // Uses the view-model's current Link at click time with default options, so no forced
        // reload; the work is synchronous, so a completed task is returned to satisfy the
        // Func<Task> callback.
        Navigation.NavigateTo(VM.Navigation.Link);

        return Task.CompletedTask;
    }
}
