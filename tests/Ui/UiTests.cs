/*
 * Runs the UI's view-model client against a real named-pipe server inside the test process, then
 * checks both the mirrored state and the actions sent back. Each test instance sets up its own
 * pipe and server, which answers a view-model request with a fixed set of 12 controls. Every other
 * message from the client goes into a blocking queue, which tests drain with NextAction. The bUnit
 * contexts inject that same connected service, so rendered pages read the server's values and
 * their events reach the queue.
 */
using System.Collections.Concurrent;
using API.ViewModelCommon;
using API.ViewModelServer;
using Blazorise;
using Blazorise.Localization;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Data;

namespace Tests.Ui
{
    /// <summary>
    /// The UI's ViewModelService against a view-model server on a test pipe (APIViewModelServer's NamedPipeServer):
    /// the server answers the client's view-model request with its controls and records the actions
    /// that come back; pages render through bUnit with that service.
    /// </summary>
    public sealed class UiTests : IDisposable
    {
        /// <summary>
        /// Builds an update message from whole controls: each one goes through AddControl, and
        /// selections are also added to the Selection list.
        /// </summary>
        private sealed class Updates : ViewUpdates
        {
            public Updates(IEnumerable<ViewBasic> controls)
            {
                foreach (ViewBasic control in controls)
                {
                    AddControl(control);
                    if (control is ViewSelection selection) Selection.Add(selection);
                }
            }
        }

        private readonly NamedPipeServer _server;
        /// <summary>
        /// The full view, sent whenever the client asks for a view model; tests send smaller lists
        /// to update only some controls.
        /// </summary>
        private readonly List<ViewBasic> _controls;
        /// <summary>
        /// Filled from the pipe's Data event and drained by NextAction, so arrival order is the
        /// order tests assert in.
        /// </summary>
        private readonly BlockingCollection<UserAction> _actions = new();
        private readonly ViewModelService _vm;

        public UiTests()
        {
            // The variable is process-wide and is set before the logger starts, so anything that
            // resolves the XDG data directory afterwards uses a fresh temporary folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("ui-data").FullName);
            BranelorLogger.BranelorLog.Initialize();
            ViewSelection games = new ViewSelection { Key = "Selection1Game", IsVisible = true, IsEnabled = true, ItemSelected = "DR2" };
            games.Items.AddRange(new[] { "DR2", "WRC", "AC" });
            _controls = new List<ViewBasic>
            {
                Numerical("Slider12Global", 3, 0, 10), Numerical("Slider2Pitch", 2, 0, 10), Numerical("Slider11EvDistribution", 3, 0, 10),
                Numerical("Numerical3Dr2UdpPort", 20777, 20000, 30000), Numerical("Numerical14WrcUdpPort", 1500, 1000, 2000),
                new ViewToggle { Key = "Toggle10UdpBngMotion", IsVisible = true, IsEnabled = true, IsOn = false },
                new ViewToggle { Key = "Toggle11UdpBngGauges", IsVisible = true, IsEnabled = true, IsOn = true },
                new ViewToggle { Key = "Toggle14GasPitch", IsVisible = true, IsEnabled = true, IsOn = false, OnLabel = "On", OffLabel = "Off" },
                new ViewBasic { Key = "Label13Global", IsVisible = true, IsEnabled = true, Text = "Global" },
                new ViewBasic { Key = "Button1Main", IsVisible = true, IsEnabled = true, Text = "Turn On" },
                new ViewBasic { Key = "BranelorState", IsVisible = true, IsEnabled = true, Text = "3" },
                games
            };
            // The GUID in "N" format is 32 hex digits, so each test instance gets its own pipe and
            // parallel instances cannot connect to each other's server.
            string pipeName = "_UiTestPipe" + Guid.NewGuid().ToString("N");
            _server = new NamedPipeServer(pipeName);
            _server.Data += (sender, e) =>
            {
                // A view-model request is answered at once with all controls and is not queued, so
                // the queue only ever holds real user actions.
                UserAction action = new UserAction(e.Data);
                if (action.Action == UserActions.ViewModelRequest) Send(_controls);
                else _actions.Add(action);
            };
            // The server starts listening before the client is created, so the client has a pipe
            // to connect to.
            _server.Start();
            _vm = new ViewModelService(pipeName, "SimpleUI", isWebUi: true);
            // Waits up to 10 seconds until all 12 controls are mirrored, so no test starts against
            // a partial view.
            Assert.True(SpinWait.SpinUntil(() => _vm.Status == Status.Connected && _vm.Basics.Count == _controls.Count, 10000));
        }

        public void Dispose()
        {
            // The client stops before the server it is connected to.
            _vm.Stop();
            _server.Stop();
        }

        private static ViewNumerical Numerical(string key, double value, double min, double max) =>
            new ViewNumerical { Key = key, IsVisible = true, IsEnabled = true, Value = value, Minimum = min, Maximum = max, Increment = 1, Text = "Intensity" };

        private void Send(IEnumerable<ViewBasic> controls) => _server.Send(new Updates(controls).Serialize());

        private UserAction NextAction()
        {
            // Fails the test if no action arrives within 5 seconds.
            Assert.True(_actions.TryTake(out UserAction action, 5000));
            return action;
        }

        private BunitContext NewContext()
        {
            BunitContext context = new BunitContext();
            // In loose mode, JavaScript calls that no test has set up return defaults instead of
            // throwing, so components that call JS can still render.
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            // Pages get the connected service, so what they show comes from _controls.
            context.Services.AddSingleton(_vm);
            context.Services.AddSingleton<IVersionProvider, VersionProvider>();
            context.Services.AddSingleton<ITextLocalizerService, TextLocalizerService>();
            return context;
        }

        [Fact]
        public void Service_MirrorsTheFullViewThenTheChangedControls()
        {
            Assert.Equal(3, _vm.GetValue("Slider12Global"));
            Assert.Equal("DR2", _vm.GetSelected("Selection1Game"));
            Assert.Equal(3, _vm.GetSelectionItems("Selection1Game").Count);
            Assert.True(_vm.IsOn("Toggle11UdpBngGauges"));
            // The state control's text "3" is expected to be reported as "On".
            Assert.Equal("On", _vm.GetBranelorState());

            // Only one control is sent; the label checked below shows that the other mirrored
            // controls are kept.
            Send(new[] { Numerical("Slider12Global", 7, 0, 10) });

            Assert.True(SpinWait.SpinUntil(() => _vm.GetValue("Slider12Global") == 7, 5000));
            Assert.Equal("Global", _vm.GetText("Label13Global"));
        }

        [Fact]
        public void Service_SendsUserActionsUnderTheWireNames_AndNothingForDisabledControls()
        {
            // Disables Slider2Pitch through a partial update before trying to change it.
            Send(new[] { new ViewNumerical { Key = "Slider2Pitch", IsVisible = true, IsEnabled = false, Value = 2 } });
            Assert.True(SpinWait.SpinUntil(() => _vm.IsDisabled("Slider2Pitch"), 5000));

            _vm.SetValue("Slider2Pitch", 9);
            _vm.SetValue("Slider12Global", 5.5);
            // The first queued action must be Slider12Global; if the disabled slider had sent
            // anything, it would be taken here instead.
            UserAction value = NextAction();
            Assert.Equal(("Slider12Global", UserActions.NumericalUpdated, API.ViewModelCommon.ValueType.Double, 5.5), (value.Key, value.Action, value.Type, value.Value));

            _vm.SetToggle("Toggle14GasPitch", true);
            UserAction toggle = NextAction();
            // A toggle switched on travels as a Boolean with the value 1.0.
            Assert.Equal((UserActions.ToggleSwitched, API.ViewModelCommon.ValueType.Boolean, 1.0), (toggle.Action, toggle.Type, toggle.Value));

            _vm.SetSelection("Selection1Game", 1);
            UserAction selection = NextAction();
            // Index 1 of DR2, WRC, AC is sent as the item's text "WRC", not as the index.
            Assert.Equal((UserActions.ItemSelected, "WRC"), (selection.Action, selection.StringValue));

            _vm.ButtonClick("Button1Main");
            Assert.Equal(UserActions.ButtonClicked, NextAction().Action);
        }

        [Fact]
        public void MotionPage_ShowsTheServersValues_AndSendsASliderMove()
        {
            using BunitContext context = NewContext();
            IRenderedComponent<SharedUI.Pages.Motion> page = context.Render<SharedUI.Pages.Motion>();

            Assert.Contains("Global", page.Markup);
            Assert.Contains("70/30", page.Markup);
            // The first range input is expected to be the global slider, whose value is 3.
            AngleSharp.Dom.IElement global = page.FindAll("input[type=range]")[0];
            Assert.Equal("3", global.GetAttribute("value"));

            global.Change(new ChangeEventArgs { Value = "6" });

            UserAction action = NextAction();
            Assert.Equal(("Slider12Global", 6.0), (action.Key, action.Value));
        }

        [Fact]
        public void GamePage_MarksEachBeamNgPortByItsOwnToggle_AndTheDialogShowsTheChosenPortsRange()
        {
            using BunitContext context = NewContext();
            IRenderedComponent<SharedUI.Pages.Game> page = context.Render<SharedUI.Pages.Game>();

            string marks = page.Markup;
            // The gauges toggle is on and the motion toggle is off. The check below requires the
            // "available" mark to come before the "unavailable" one, and it fails if either mark
            // is missing.
            int gauges = marks.IndexOf("Port is available.", StringComparison.Ordinal);
            int motion = marks.IndexOf("Port is unavailable.", StringComparison.Ordinal);
            Assert.True(gauges >= 0 && gauges < motion);

            // Clicks the fourth anchor on the page; the dialog should show the 1000 to 2000 range,
            // which matches Numerical14WrcUdpPort.
            page.FindAll("a.anchor")[3].Click();

            page.WaitForAssertion(() => Assert.Contains("UDP port (1000 to 2000)", page.Markup));
        }

        [Fact]
        public void Header_GoesToTheDisconnectedPageWhenTheServiceStops()
        {
            using BunitContext context = NewContext();
            context.Render<SharedUI.Components.Layout.HeaderMenu>();
            NavigationManager navigation = context.Services.GetRequiredService<NavigationManager>();

            // Only the server is stopped. The header must notice the lost connection through the
            // service and navigate within 5 seconds.
            _server.Stop();

            Assert.True(SpinWait.SpinUntil(() => navigation.Uri.EndsWith("/Disconnected"), 5000));
        }

        [Fact]
        public void EveryPage_RendersWithTheServersView()
        {
            using BunitContext context = NewContext();
            foreach (Type page in new[] { typeof(SharedUI.Pages.Dashboard), typeof(SharedUI.Pages.Motion), typeof(SharedUI.Pages.RigDimensions),
                typeof(SharedUI.Pages.Log), typeof(SharedUI.Pages.Settings), typeof(SharedUI.Pages.Automation), typeof(SharedUI.Pages.Game),
                typeof(SharedUI.Pages.RadioControlled), typeof(SharedUI.Pages.WebUI), typeof(SharedUI.Pages.VR), typeof(SharedUI.Pages.Disconnected),
                typeof(SharedUI.Components.Modals.ProfilesBrowser), typeof(SharedUI.Layouts.MainLayout) })
            {
                // Renders the type through a render fragment, so one loop covers all 13 components
                // in a single shared context; the page name in the assertion identifies which one
                // rendered empty.
                var rendered = context.Render(builder => { builder.OpenComponent(0, page); builder.CloseComponent(); });
                Assert.False(string.IsNullOrWhiteSpace(rendered.Markup), page.Name);
            }
        }
    }
}
