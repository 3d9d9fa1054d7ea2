using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using API.RenmeZa;
using API.ViewModelClient;
using API.ViewModelCommon;
using API.ViewModelServer;
using ControlUnit;

namespace Tests.RcCar
{
    // The DorvaTia view model served over a pipe, as the web UI uses it, with the wheel and pedals
    // from the DirectInput stand-in's device file and both boards played by the control unit stand-in.
    [Collection("MotionControlSystem")]
    public class RcCarTests : IDisposable
    {
        private readonly string _dataHome = Directory.CreateTempSubdirectory("rccar").FullName;
        /// <summary>
        /// Holds the first two calculated outputs of the latest DeviceInputSystem frame, copied by
        /// OnSent. With full wheel and throttle both reach 2000, and the throttle output drops to
        /// 1750 once the throttle maximum is set to 50.
        /// </summary>
        private readonly int[] _sent = new int[2];
        private MotionBoard _rig;
        private CarBoard _car;
        private ViewModelManager _manager;
        private ViewModelClient _client;

        [Fact]
        public void DrivingFollowsTheCarsStatesAndTheLimits()
        {
            Start();
            // Full steering on the wheel's X axis and full throttle on the pedals' RotationX axis.
            Plug(65535, 65535);
            Click("DisButton1Main");
            Wait(() => DeviceInputSystem.Instance.State == DisSystemStates.Ready && _sent[0] == 2000 && _sent[1] == 2000);

            // Sets the throttle maximum to 50. The check that follows expects both a smaller
            // throttle output and the new value saved into the active profile on disk.
            _client.SendToServer(new UserAction { Key = "DisSlider3ThrottleMax", Action = UserActions.SetValue, Type = API.ViewModelCommon.ValueType.Double, Value = 50 });
            Wait(() => _sent[1] == 1750);
            Assert.Contains("Key=\"DisThrottleMax\" Value=\"50\"", File.ReadAllText(Path.Combine(_dataHome, "RenmeZa", "MotionProfiles", "DK2", "MotionParameters.xml")));

            // Slowing down ends when the car has stopped and its board is back in standby.
            Plug(32768, 0);
            // The second click on the main button comes after the wheel is centred and the
            // throttle released.
            Click("DisButton1Main");
            Wait(() => DeviceInputSystem.Instance.State == DisSystemStates.SlowingDown);
            Wait(() => DeviceInputSystem.Instance.State == DisSystemStates.On);
        }

        [Fact]
        public void CarImuMovesTheRigAlsoAfterTheRigRestarts()
        {
            Start();
            Plug(40000, 65535);
            Click("DisButton1Main");
            // Kept so the restart check can tell it apart from the signal created afterwards.
            var signal = MotionControlSystem.Instance.MotionSignal;
            Assert.Equal("VwRc", signal.GetType().Name);
            var frames = 0;
            signal.Data += (_, _) => Interlocked.Increment(ref frames);
            Wait(() => frames > 0);

            // The rig powers on and off again, which makes its motion system start a new signal.
            MotionControlSystem.Instance.State = SystemStates.TurningOn;
            Wait(() => MotionControlSystem.Instance.State == SystemStates.On);
            MotionControlSystem.Instance.State = SystemStates.TurningOff;
            // Waits until the rig is off and holds a signal instance other than the one captured
            // before the restart.
            Wait(() => MotionControlSystem.Instance.State == SystemStates.Off && MotionControlSystem.Instance.MotionSignal is { } s && s != signal);
            var restarted = MotionControlSystem.Instance.MotionSignal;
            var restartedFrames = 0;
            // Counts frames on the new instance, since the handler added earlier is only on the
            // old one.
            restarted.Data += (_, _) => Interlocked.Increment(ref restartedFrames);
            Wait(() => restartedFrames > 0);
        }

        [Fact]
        public void BoardReplyThatComesWithTheRequestIsNotLost()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            BranelorLogger.BranelorLog.Initialize();
            const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Instance;
            // PlatformState is not public, so it is looked up by name in the assembly of
            // PlatformController and created and driven through reflection.
            var type = typeof(Controls.Platform.PlatformController).Assembly.GetType("Controls.Platform.PlatformState");
            var platform = Activator.CreateInstance(type, true);
            var state = type.GetProperty("State", Internal);
            // Calls the internal state handler as if the board had sent this state.
            void Report(Controls.Platform.EmbedDisStates s) => type.GetMethod("OnEmbedDisState", Internal).Invoke(platform, new object[] { null, new SRTA.EmbedStateEventArgs((int)s) });
            // The board answers each request at once, before the request call has returned.
            type.GetEvent("RequestEmbedState", Internal).GetAddMethod(true).Invoke(platform, new object[] { new EventHandler<SRTA.EmbedStateEventArgs>((_, e) => Report((Controls.Platform.EmbedDisStates)e.State)) });
            // Start runs only after the request handler is attached, so every request made after
            // it gets its reply at once.
            type.GetMethod("Start", Internal).Invoke(platform, null);
            try
            {
                // Reports Shutdown first, then sets TurningOn; the assertion checks the state
                // still reads TurningOn 1.5 s later.
                Report(Controls.Platform.EmbedDisStates.Shutdown);
                state.SetValue(platform, Controls.Platform.PlatformStates.TurningOn);
                Thread.Sleep(1500);
                Assert.Equal(Controls.Platform.PlatformStates.TurningOn, state.GetValue(platform));
            }
            finally { type.GetMethod("Stop", Internal).Invoke(platform, null); }
        }

        private void Start()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICES", Path.Combine(_dataHome, "devices.txt"));
            // The device file must exist before the manager starts: wheel centred, throttle
            // released.
            Plug(32768, 0);
            int rigPort = FreePort(), carPort = FreePort();
            var active = Path.Combine(_dataHome, "RenmeZa", "MotionProfiles", "DK2");
            Directory.CreateDirectory(active);
            // Copies the shipped DK2 profile and swaps the ports 50000 and 50001 for the free
            // ones.
            File.WriteAllText(Path.Combine(active, "MotionParameters.xml"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MotionProfiles", "DK2", "MotionParameters.xml"))
                .Replace("Value=\"50000\"", $"Value=\"{rigPort}\"").Replace("Value=\"50001\"", $"Value=\"{carPort}\""));

            _rig = new MotionBoard(new IPEndPoint(IPAddress.Parse("127.0.0.2"), rigPort), new IPEndPoint(IPAddress.Loopback, rigPort), 42, 5, 6);
            _car = new CarBoard(new IPEndPoint(IPAddress.Parse("127.0.0.2"), carPort), new IPEndPoint(IPAddress.Loopback, carPort), 1, 1, 2);
            _rig.Start();
            _car.Start();
            _manager = new ViewModelManager();
            var pipe = Core.CoreTests.UsePrivatePipes(_manager, "RcCar");

            _manager.Start("DK2");
            DeviceInputSystem.Instance.Data += OnSent;
            _client = new ViewModelClient(pipe + 0);
            _client.Start("DorvaTia");

            // Game detection would switch the signal if another test ran a game process meanwhile.
            object Field(object o, string name) => o?.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(o)
                ?? o?.GetType().BaseType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(o);
            // Follows private fields from the manager down to the game detector; Field also looks
            // one level up, in the base type.
            object Detect() => Field(Field(Field(_manager, "_viewModel"), "_profiles"), "_gameDetect");
            Wait(() => Detect() != null);
            Detect().GetType().GetMethod("Stop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Detect(), null);

            // The car's board homes itself when it is switched on and then waits in standby.
            Wait(() => DeviceInputSystem.Instance.State == DisSystemStates.Off);
            // State 1 moves DeviceInputSystem from Off to TurningOn, and state 2 moves it to On.
            _car.ForceState(1);
            Wait(() => DeviceInputSystem.Instance.State == DisSystemStates.TurningOn);
            _car.ForceState(2);
            Wait(() => DeviceInputSystem.Instance.State == DisSystemStates.On);
        }

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards. The null checks
        /// cover the test that never calls Start.
        /// </summary>
        public void Dispose()
        {
            // Unhooked first so no frame writes into _sent while the rest shuts down.
            DeviceInputSystem.Instance.Data -= OnSent;
            _client?.Stop();
            _manager?.Stop();
            _rig?.Stop();
            _car?.Stop();
        }

        private void OnSent(object sender, Controls.Common.DataEventArgs e) => Array.Copy(e.Calculated, _sent, 2);

        private void Plug(int steering, int throttle) =>
            File.WriteAllText(Path.Combine(_dataHome, "devices.txt"), $"Simucube 2 Pro|{steering}|0|0|0|0|0\nHeusinkveld Sim Pedals Sprint|0|0|0|{throttle}|0|0\n");

        private void Click(string key) => _client.SendToServer(new UserAction { Key = key, Action = UserActions.Click });

        private static int FreePort()
        {
            // Binding to port 0 lets the OS pick a free port, which is returned after the socket
            // closes.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        private static void Wait(Func<bool> done)
        {
            // Tries up to 500 times, 20 ms apart, about 10 s in all; the assertion checks the
            // condition once more.
            for (var i = 0; i < 500 && !done(); i++) Thread.Sleep(20);
            Assert.True(done());
        }
    }
}
