// The web host of the rig UI: a Blazor Server program serving SharedUI's pages against the RenmeZa
// service's view model on the web pipe. The URL comes from --urls; the view-model id from the setting
// ViewModelId (appsettings.json, --ViewModelId or the environment), SimpleUI by default.
using Blazorise;
using Blazorise.Localization;
using DortanexWebUI.Components;
using SharedUI.Data;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var viewModel = new ViewModelService("_DortanexViewModelPipe", builder.Configuration["ViewModelId"] ?? "SimpleUI", isWebUi: true);
builder.Services.AddSingleton(viewModel);
builder.Services.AddSingleton<IVersionProvider, VersionProvider>();
builder.Services.AddSingleton<ITextLocalizerService, TextLocalizerService>();

var app = builder.Build();
app.Lifetime.ApplicationStopping.Register(viewModel.Stop);
app.UseStaticFiles();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode().AddAdditionalAssemblies(typeof(SharedUI.Pages.Dashboard).Assembly);
app.Run();
