/*
 * Renders a sticky dark strip holding the view-model text for "Label1SwVersion" and keeps it
 * current by re-rendering on the view-model's status and view-update events. Handlers never render
 * directly: they arm a one-shot timer whose callback calls StateHasChanged through InvokeAsync, so
 * events raised on any thread reach the renderer on its dispatcher. Dispose undoes what
 * OnInitialized sets up.
 */
using System;
using Blazorise;
using Microsoft.AspNetCore.Components;

namespace SharedUI.Components.Layout;

public class FooterMenu : ComponentBase, IDisposable
{

    private System.Threading.Timer? _timer = null;


    [Inject]
    private SharedUI.Data.ViewModelService VM { get; set; } = default!;


    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Div>(0);
        __builder.AddAttribute(1, "TextColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TextColor>(TextColor.Light));
        __builder.AddAttribute(2, "Style", "background-color:#2E2E2E; position:sticky; top:0px; left:0px; height:31px; width:100%; padding:6px; overflow:hidden;");
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(4, VM.GetText("Label1SwVersion"));
          }
        ));
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Both timeouts of -1 create the timer stopped; OnChange's Change(0, -1) then fires it
        // once, immediately, for each event.
        _timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimer), null, -1, -1);
        VM.StatusChanged += OnChange;
        VM.ViewUpdates += OnChange;
    }

    public void Dispose()
    {
        _timer?.Dispose();
        VM.StatusChanged -= OnChange;
        VM.ViewUpdates -= OnChange;
    }

    private void OnTimer(object? state)
    {
        InvokeAsync(() => StateHasChanged());
    }

    private void OnChange()
    {
        _timer?.Change(0, -1);
    }
 
}
