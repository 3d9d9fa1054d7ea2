using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using API.RenmeZa;
using API.ViewModelClient;
using API.ViewModelCommon;
using API.ViewModelServer;
using ControlUnit;
using GameStandIn;

namespace Tests.Tuning
{
    // The SimpleUI view model served over a pipe, as the web UI uses it, against the real
    // MotionControlSystem and the control unit stand-in.
    [Collection("MotionControlSystem")]
    public class TuningTests : IDisposable
    {
        /// <summary>
        /// Holds every update batch in arrival order. It is guarded by a lock because the client
        /// adds to it from its own thread.
        /// </summary>
        private readonly List<ViewUpdates> _updates = new();
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own game ports, which
        /// Start writes into the profile.
        /// </summary>
        private readonly int _dr2Port = FreePort();
        private readonly int _f123Port = FreePort();
        private MotionBoard _board;
        private ViewModelManager _manager;
        private ViewModelClient _client;
        private string _dataHome;

        [Fact]
        public void SliderDrivesTheRunningAlgorithmAndIsKeptPerGame()
        {
            Start(xml => xml);
            Select("Selection1Game", "F1 23");
            Wait(() => GlobalInAlgorithm() != null);
            // Keeps the global value the profile gives this game before the slider moves.
            var stored = GlobalInAlgorithm();

            Send("Slider12Global", UserActions.SetValue, 7);
            Wait(() => GlobalInAlgorithm() == 7);
            // The new value also reaches the active profile's MotionParameters.xml under the key
            // AlgorithmsMotionGlobal.
            Wait(() => File.ReadAllText(Path.Combine(_dataHome, "RenmeZa", "MotionProfiles", "DK2", "MotionParameters.xml")).Contains("Key=\"AlgorithmsMotionGlobal\" Value=\"7\""));

            Select("Selection1Game", "DiRT Rally 2.0");
            // Switching games reloads the other game's own value into both the algorithm and the
            // slider.
            Wait(() => GlobalInAlgorithm() == stored && LastNumerical("Slider12Global") == stored);

            Select("Selection1Game", "F1 23");
            Wait(() => GlobalInAlgorithm() == 7 && LastNumerical("Slider12Global") == 7);
        }

        [Fact]
        public void UdpPortInUseIsMarkedUnavailable()
        {
            Start(xml => xml);
            // The bound socket keeps the port busy, so the server cannot listen on it.
            using var busy = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var busyPort = ((IPEndPoint)busy.Client.LocalEndPoint).Port;
            Send("Numerical3Dr2UdpPort", UserActions.SetValue, busyPort);
            Wait(() => Last(u => u.Toggle, "Toggle4UdpDr2")?.IsOn == false);
            Assert.Contains(busyPort.ToString(), Last(u => u.Basic, "Label12VisualLog").Text);

            // Returning to a free port turns the toggle back on and stores the port in the
            // parameters.
            Send("Numerical3Dr2UdpPort", UserActions.SetValue, _dr2Port);
            Wait(() => Last(u => u.Toggle, "Toggle4UdpDr2")?.IsOn == true);
            Assert.Equal(_dr2Port, MotionControlSystem.Instance.MotionParameters.GetParameterDouble("MotionSignalDr2UdpPort"));
        }

        [Fact]
        public void AutomationPowersOnAtFirstDataAndOffWhenTheGameStops()
        {
            Start(xml => xml);
            // The profile allows whole minutes only: a zero delay makes the countdown end on its first tick.
            var viewModel = typeof(ViewModelManager).GetField("_viewModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_manager);
            var automation = viewModel.GetType().GetField("_automation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);
            automation.GetType().GetProperty("PowerOffTimeMin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(automation, 0);
            Select("Selection1Game", "DiRT Rally 2.0");
            // Both automation switches are turned on: power on at first data, and power off when
            // the game stops.
            Send("Toggle3AutoPower", UserActions.ToggleOnOffValue, 1);
            Send("Toggle7AutoPowerOff", UserActions.ToggleOnOffValue, 1);
            // Waiting for Off first means the later On can only come from the game's data.
            WaitForState(SystemStates.Off);

            using (var game = new GamePlayer("DR2", new[] { _dr2Port }))
            {
                using var stop = new CancellationTokenSource();
                // The game plays on its own thread for up to 30 s and is cancelled once the system
                // is On. Join ensures the player has stopped before it is disposed.
                var play = new Thread(() => game.Run(30, stop.Token));
                play.Start();
                WaitForState(SystemStates.On);
                stop.Cancel();
                play.Join();
            }

            // With data gone and a zero delay, the power-off countdown ends on its first tick.
            WaitForState(SystemStates.Off);
        }

        [Fact]
        public void AlarmIsResetAutomatically()
        {
            Start(xml => xml);
            Send("Toggle2AutoReset", UserActions.ToggleOnOffValue, 1);
            WaitForState(SystemStates.Off);
            // The board raises an alarm; with auto reset on, the state must pass through
            // AlarmLanded and then come back to Off with no user action.
            _board.Alarm(false);
            WaitForState(SystemStates.AlarmLanded);
            WaitForState(SystemStates.Off);
        }

        [Fact]
        public void RunningGameProcessIsSelected()
        {
            Start(xml => xml);
            // An executable named F1_23 that only sleeps for 30 s; its name is the only link to
            // the game.
            var game = Path.Combine(_dataHome, "F1_23");
            File.Copy("/bin/sleep", game);
            File.SetUnixFileMode(game, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            using var process = Process.Start(game, "30");
            try
            {
                // While the game runs, the game selection shows it and is disabled, and
                // MotionSignalSource holds its key.
                Wait(() => Last(u => u.Selection, "Selection1Game") is { ItemSelected: "F1 23", IsDisabled: true });
                Assert.Equal("F1_23", MotionControlSystem.Instance.MotionParameters.GetParameterString("MotionSignalSource"));
            }
            finally
            {
                process.Kill();
                process.WaitForExit();
                // The detection timers of every view model made so far see the game end before the next test.
                Thread.Sleep(1500);
            }
        }

        [Fact]
        public void RenameToAnExistingProfileShowsTheErrorPrompt()
        {
            Start(xml => xml);
            // Each name is typed into the file label, then NewProfile creates a profile with that
            // name, so both A and B exist.
            foreach (var name in new[] { "A", "B" })
            {
                _client.SendToServer(new UserAction { Key = "Label15ProfilesFile", Action = UserActions.SetText, Type = API.ViewModelCommon.ValueType.String, StringValue = name });
                Select("Selection7ProfilesCommands", "NewProfile");
            }

            // Renaming A to B, which already exists, must show the modal message box and leave
            // A.sqlite3 in the documents folder that Start set.
            Select("Selection5ProfilesFile", "A.sqlite3");
            _client.SendToServer(new UserAction { Key = "Label15ProfilesFile", Action = UserActions.SetText, Type = API.ViewModelCommon.ValueType.String, StringValue = "B" });
            _client.SendToServer(new UserAction { Key = "Selection7ProfilesCommands", Action = UserActions.SetItem, Type = API.ViewModelCommon.ValueType.String, StringValue = "Rename" });
            Wait(() => Last(u => u.Selection, ViewModelBase.ModalMessageBox)?.IsVisible == true);
            Assert.True(File.Exists(Path.Combine(_dataHome, "docs", "RenmeZa", "A.sqlite3")));
        }

        [Fact]
        public void RigDimensionsAndPostConfigurationReachTheControlUnitAtPowerOn()
        {
            Start(xml => xml);
            // The rig controls are enabled once the control unit reports Off.
            Wait(() => Last(u => u.Numerical, "Numerical1Wheelbase")?.IsDisabled == false);
            // The assertion reads the control unit's configuration line from console output. The
            // writer is synchronized because other threads write to the console, and the finally
            // restores the console even when a wait fails.
            var board = new StringWriter();
            var console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(board));
            try
            {
                // With a 700 track, half is 350, and the expected 1458.595 equals the square root
                // of 1500² − 350².
                Send("Numerical1Wheelbase", UserActions.SetValue, 1500);
                Send("Numerical2TrackWidth", UserActions.SetValue, 700);
                Select("Selection2PostConfiguration", "Three Post");
                // The main button must be enabled before it is pressed.
                Wait(() => Last(u => u.Basic, "Button1Main")?.IsDisabled == false);
                _client.SendToServer(new UserAction { Key = "Button1Main", Action = UserActions.ButtonPress });
                WaitForState(SystemStates.On);
            }
            finally
            {
                Console.SetOut(console);
            }

            // A three-post rig gets the distance from the front posts' middle to the rear post.
            Assert.Contains("PlatformPostConfiguration=3 PlatformWheelbase=1458.595 Track=700", board.ToString());
        }

        /// <summary>
        /// Each call makes a new data home and sets both environment variables before the manager
        /// starts. The shipped values 50000, 20777 and 20779 become the board port and the two game
        /// ports.
        /// </summary>
        private void Start(Func<string, string> editProfile)
        {
            _dataHome = Directory.CreateTempSubdirectory("tuning").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(_dataHome, "docs"));
            var boardPort = FreePort();
            var active = Path.Combine(_dataHome, "RenmeZa", "MotionProfiles", "DK2");
            Directory.CreateDirectory(active);
            var xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MotionProfiles", "DK2", "MotionParameters.xml"))
                .Replace("Value=\"50000\"", $"Value=\"{boardPort}\"")
                .Replace("Value=\"20777\"", $"Value=\"{_dr2Port}\"")
                .Replace("Value=\"20779\"", $"Value=\"{_f123Port}\"");
            // editProfile lets a test change the XML; every test shown passes it through
            // unchanged.
            File.WriteAllText(Path.Combine(active, "MotionParameters.xml"), editProfile(xml));

            _board = new MotionBoard(new IPEndPoint(IPAddress.Parse("127.0.0.2"), boardPort), new IPEndPoint(IPAddress.Loopback, boardPort), 42, 5, 6);
            _board.Start();
            _manager = new ViewModelManager();
            // The client opens the returned pipe name with 0 appended.
            var pipe = Core.CoreTests.UsePrivatePipes(_manager, "Tuning");

            _manager.Start("DK2");
            _client = new ViewModelClient(pipe + 0);
            _client.ViewUpdates += (_, e) => { lock (_updates) _updates.Add(e.Updates); };
            _client.Start("SimpleUI");
            // Tests begin only once the first game selection update has arrived.
            Wait(() => Last(u => u.Selection, "Selection1Game") != null);
        }

        /// <summary>
        /// The null checks let Dispose run after a Start that failed partway.
        /// </summary>
        public void Dispose()
        {
            _client?.Stop();
            _manager?.Stop();
            _board?.Stop();
        }

        /// <summary>
        /// The port is released when the socket is disposed, so the number is free only when it is
        /// read.
        /// </summary>
        private static int FreePort()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// SetValue is sent as a Double. Any other action is sent as a Bool with the same Value,
        /// for example ToggleOnOffValue with 1.
        /// </summary>
        private void Send(string key, UserActions action, double value) =>
            _client.SendToServer(new UserAction { Key = key, Action = action, Type = action == UserActions.SetValue ? API.ViewModelCommon.ValueType.Double : API.ViewModelCommon.ValueType.Bool, Value = value });

        /// <summary>
        /// Waits until the server echoes the selected item back for that key.
        /// </summary>
        private void Select(string key, string item)
        {
            _client.SendToServer(new UserAction { Key = key, Action = UserActions.SetItem, Type = API.ViewModelCommon.ValueType.String, StringValue = item });
            Wait(() => Last(u => u.Selection, key)?.ItemSelected == item);
        }

        /// <summary>
        /// Returns the value from the first algorithm whose parameters hold the key. It is null
        /// while no algorithm is loaded or none holds it, which the first slider wait relies on.
        /// </summary>
        private static double? GlobalInAlgorithm()
        {
            var algorithms = MotionControlSystem.Instance.Algorithms;
            return algorithms?.Values.FirstOrDefault(a => a.Parameters?.ContainsKey("AlgorithmsMotionGlobal") == true)?.Parameters["AlgorithmsMotionGlobal"];
        }

        private double? LastNumerical(string key) => Last(u => u.Numerical, key)?.Value;

        /// <summary>
        /// Searches all batches in arrival order, so the latest entry for the key wins; it is null
        /// when the key has never been sent.
        /// </summary>
        private T Last<T>(Func<ViewUpdates, IEnumerable<T>> list, string key) where T : ViewBasic
        {
            lock (_updates) return _updates.SelectMany(list).LastOrDefault(c => c.Key == key);
        }

        private void WaitForState(SystemStates state) => Wait(() => MotionControlSystem.Instance.State == state);

        /// <summary>
        /// Polls up to 750 times at 20 ms, about 15 s, then checks once more. On timeout it first
        /// asserts that no modal message box was shown, so an error prompt is reported as such, and
        /// then fails with the state and the update count.
        /// </summary>
        private void Wait(Func<bool> done)
        {
            for (var i = 0; i < 750 && !done(); i++) Thread.Sleep(20);
            if (done()) return;
            lock (_updates) Assert.DoesNotContain(_updates, u => u.Selection.Any(s => s.Key == ViewModelBase.ModalMessageBox && s.IsVisible));
            Assert.Fail($"state {MotionControlSystem.Instance.State}, {_updates.Count} updates");
        }
    }
}
