using System.Net;
using BranelorLogger;
using ControlUnit;
using Motion.Platform;
using Motion.Signal.Common;
using SRTA;

namespace Tests.Srta
{
    /// <summary>
    /// The rig's PlatformController (MotionPlatform) over SRTA against the stand-in board on loopback.
    /// One collection: the firmware test puts a Firmware folder beside the tests for a moment.
    /// </summary>
    [Collection("Srta")]
    public class SrtaTests : IDisposable
    {
        /// <summary>
        /// (ProcessId % 500) * 10 spreads processes over 10-port blocks from 47400 to 52390; pid
        /// 1234 gives 47400 + 2340 = 49740.
        /// </summary>
        private static int _nextPort = 47400 + Environment.ProcessId % 500 * 10;
        /// <summary>
        /// Interlocked.Increment gives each test instance its own port, one above the previous one;
        /// the first instance of pid 1234 gets 49741.
        /// </summary>
        private readonly int _port = Interlocked.Increment(ref _nextPort);
        private readonly string _dataHome = Directory.CreateTempSubdirectory("srta").FullName;
        /// <summary>
        /// Every state the controller reports, in order, for the sequence asserts.
        /// </summary>
        private readonly List<PlatformStates> _states = new List<PlatformStates>();
        /// <summary>
        /// Copies of each readback dictionary, so later changes by the controller can't alter what
        /// was recorded.
        /// </summary>
        private readonly List<Dictionary<int, int>> _readbacks = new List<Dictionary<int, int>>();
        private PlatformController _controller;
        private MotionBoard _board;

        public SrtaTests()
        {
            // Set before both logs initialise, so their files land under this instance's folder,
            // where the diagnostics test looks for them.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            BranelorLog.Initialize();
            EmbedLog.Initialize();
        }

        private void StartController()
        {
            // ServerIp matches the address the board binds in StartBoard, and both sides share
            // _port.
            _controller = new PlatformController(new SrtaSettings { ClientIp = "127.0.0.1", ServerIp = "127.0.0.2", UdpPort = _port });
            _controller.StateChanged += (s, e) => { lock (_states) _states.Add(e.State); };
            _controller.Readbacks += (s, e) => { lock (_readbacks) _readbacks.Add(new Dictionary<int, int>(e.Readbacks)); };
            _controller.Start();
        }

        private void StopController()
        {
            // The null-conditional lets Dispose run after a test that already stopped the
            // controller or never started one.
            _controller?.Stop();
            _controller = null;
        }

        private void StartBoard(int firmware = 5, int newFirmware = 6)
        {
            // Arguments after the endpoints are the hardware id and the current and next firmware
            // versions, which the readback checks match: 42, 5 and 6.
            _board = new MotionBoard(new IPEndPoint(IPAddress.Parse("127.0.0.2"), _port), new IPEndPoint(IPAddress.Loopback, _port), 42, firmware, newFirmware);
            _board.Start();
        }

        private static void WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.UtcNow < end) Thread.Sleep(20);
            // The condition is checked once more after the loop, so a timeout ends as a failed
            // assertion, not a silent return.
            Assert.True(condition());
        }

        private bool Readback(int key, Func<int, bool> check)
        {
            // True if any recorded readback, not only the latest, has the key with a value that
            // passes the check.
            lock (_readbacks) return _readbacks.Any(r => r.TryGetValue(key, out int v) && check(v));
        }

        public void Dispose()
        {
            StopController();
            _board?.Stop();
        }

        [Fact]
        public void PowerOnAndOffFollowsTheBoardAndStreamsFrames()
        {
            StartBoard();
            StartController();
            // Info packs the hardware id above bit 16 and the firmware version in the low byte:
            // (42 << 16) | 5 passes.
            WaitFor(() => _controller.State == PlatformStates.Off);
            // Hardware id and firmware version come in the Info readback.
            WaitFor(() => Readback(0, v => v >> 16 == 42 && (v & 0xFF) == 5));

            // Values go out as thousandths.
            _controller.SendConfiguration(new Dictionary<SrtaConfiguration, double> { { SrtaConfiguration.PlatformWheelbase, 1200 }, { SrtaConfiguration.PlatformHfEvenPitchFl, 0.0035 } });
            WaitFor(() => _board.Configuration.Count == 2);
            Assert.Equal(1200, _board.Configuration[(int)SrtaConfiguration.PlatformWheelbase]);
            // 0.0035 goes out as 4 thousandths and is stored by the board as 0.004.
            Assert.Equal(0.004, _board.Configuration[(int)SrtaConfiguration.PlatformHfEvenPitchFl]);

            _controller.State = PlatformStates.TurningOn;
            // A repeated report of the old board state while the request waits is not a failure.
            _board.ForceState((int)EmbedMotionStates.Homed);
            WaitFor(() => _controller.State == PlatformStates.On);
            var frame = new MotionDataEventArgs(1);
            frame.SetData(3, 0.1, 0.2, -0.3, 0, 0, 850);
            // The short sleeps spread the 100 frames out so the board's frame count has time to
            // show up in a readback.
            for (int i = 0; i < 100; i++) { _controller.Calculate(frame); Thread.Sleep(3); }
            // The board counts the frames it received and reports them as motion FPS.
            WaitFor(() => Readback((int)SrtaReadbacks.MotionFPS, v => v > 0), 3000);

            _controller.State = PlatformStates.TurningOff;
            WaitFor(() => _controller.State == PlatformStates.Off);
            lock (_states)
                Assert.Equal(new[] { PlatformStates.Off, PlatformStates.TurningOn, PlatformStates.On, PlatformStates.TurningOff, PlatformStates.Off }, _states);
        }

        [Fact]
        public void RequestMadeWhileAnotherIsTimedGetsItsOwnDeadline()
        {
            _board = new LateBoard(new IPEndPoint(IPAddress.Parse("127.0.0.2"), _port), new IPEndPoint(IPAddress.Loopback, _port));
            _board.Start();
            StartController();
            WaitFor(() => _controller.State == PlatformStates.Off);
            // From Shutdown, turning on has to pass through Homing and then Stancing.
            _board.ForceState((int)EmbedMotionStates.Shutdown);
            Thread.Sleep(200);
            // Homing is requested; Homed comes 500 ms later and requests Stancing while Homing is still timed.
            _controller.State = PlatformStates.TurningOn;
            WaitFor(() => _controller.State == PlatformStates.On);
            // A ControllerFault would mean the Stancing request had inherited the older Homing
            // deadline.
            lock (_states) Assert.DoesNotContain(PlatformStates.ControllerFault, _states);
        }

        /// <summary>A board that homes without reporting Homing, and reports Stancing 700 ms after the request.</summary>
        private class LateBoard : MotionBoard
        {
            /// <summary>
            /// Hardware id 42, firmware 5 and next firmware 6, as StartBoard uses by default.
            /// </summary>
            public LateBoard(IPEndPoint local, IPEndPoint peer) : base(local, peer, 42, 5, 6) { }

            /// <summary>
            /// Each pair is a delay in milliseconds and the state reported after it.
            /// </summary>
            protected override void OnStateRequest(int request) => ReportSequence(request == (int)EmbedMotionStates.Homing
                ? new[] { (500, (int)EmbedMotionStates.Homed) }
                : new[] { (700, request), (400, (int)EmbedMotionStates.Stanced) });
        }

        [Fact]
        public void RefusedRequestKeepsStateAndStopDoesNotWaitForPendingRequest()
        {
            // No board is started, so the controller stays Disconnected and no request ever gets
            // an answer.
            StartController();
            // AlarmLanded is only allowed from Alarm: the request is not acknowledged.
            _controller.State = PlatformStates.AlarmLanded;
            Assert.Equal(PlatformStates.Disconnected, _controller.State);
            // TurningOn is acknowledged and sends a board request that nobody answers.
            _controller.State = PlatformStates.TurningOn;
            Assert.Equal(PlatformStates.TurningOn, _controller.State);
            lock (_states) Assert.Equal(new[] { PlatformStates.TurningOn }, _states);

            var watch = System.Diagnostics.Stopwatch.StartNew();
            StopController();
            // Stop has to return without waiting out the TurningOn request that nobody answers.
            Assert.True(watch.ElapsedMilliseconds < 2500, $"Stop took {watch.ElapsedMilliseconds} ms");
        }

        [Fact]
        public void FirmwareFileIsSentActivatedAndBoardRebootsWithNewVersion()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Firmware");
            var image = new byte[4000];
            // A fixed seed gives the same image bytes on every run.
            new Random(1).NextBytes(image);
            Directory.CreateDirectory(folder);
            try
            {
                // A file name with an extension must be found as well.
                File.WriteAllBytes(Path.Combine(folder, "sifw_6.bin"), image);
                StartBoard(firmware: 5, newFirmware: 6);
                StartController();
                // A low byte of 6 in Info shows the board has rebooted into the new firmware.
                WaitFor(() => Readback(0, v => (v & 0xFF) == 6), 10000);
                Assert.Equal(image, _board.Firmware);
                WaitFor(() => _controller.State == PlatformStates.Off);
                lock (_states)
                    Assert.Equal(new[] { PlatformStates.Off, PlatformStates.FirmwareUpdating, PlatformStates.Rebooting, PlatformStates.Off }, _states);
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void ManualFirmwareUpdateFromShutdownIsSentWhole()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Firmware");
            var image = new byte[3000];
            new Random(2).NextBytes(image);
            Directory.CreateDirectory(folder);
            try
            {
                // Not an installer file name, so only the manual request starts the update.
                File.WriteAllBytes(Path.Combine(folder, "manual.bin"), image);
                StartBoard(firmware: 5, newFirmware: 6);
                StartController();
                WaitFor(() => _controller.State == PlatformStates.Off);
                _board.ForceState((int)EmbedMotionStates.Shutdown);
                // Reflection reads the private processor, because the manual firmware update is
                // started on it directly.
                var processor = (SrtaProcessor)typeof(PlatformController).GetField("_srtaProcessor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_controller);
                // Calls FirmwareUpdate again on every poll until it returns true, which happens
                // once the processor accepts the request.
                WaitFor(() => processor.FirmwareUpdate("manual.bin"));
                WaitFor(() => Readback(0, v => (v & 0xFF) == 6), 10000);
                Assert.Equal(image, _board.Firmware);
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void DiagnosticsGoToEmbedLogAndVelocityTrapIsSavedOnStop()
        {
            StartBoard();
            StartController();
            WaitFor(() => _controller.State == PlatformStates.Off);
            // A short velocity-trap entry breaks the receive handler; the link must come back.
            _board.Send((SrtaPayloadTypes.Diagnostics, new byte[] { (byte)SrtaDiagnostics.VelocityTrap, 1, 0, 0, 0, 0 }));
            // Leaves time for the link to recover from the broken entry before the real
            // diagnostics are sent.
            Thread.Sleep(1000);
            _board.SendDiagnostics(SrtaDiagnostics.Warning, "Actuator temperature", 71);
            _board.SendVelocityTrap(3);

            var logFolder = Path.Combine(_dataHome, "RenmeZa", "EmbedLog");
            // Polls until a log file written by EmbedLog holds the warning text and value.
            WaitFor(() => Directory.GetFiles(logFolder, "BranelorEmbed*.log").Any(f => ReadShared(f).Contains("Actuator temperature, 71")));
            Assert.Equal(PlatformStates.Off, _controller.State);

            StopController();
            // Stopping the controller is what writes the velocity trap file, and exactly one is
            // expected.
            var saved = File.ReadAllBytes(Directory.GetFiles(logFolder, "Diagnostics_*.vt").Single());
            // The first int holds 1104, which is 3 * 368; for the three entries of
            // SendVelocityTrap(3), 368 bytes each.
            Assert.Equal(3 * 368, BitConverter.ToInt32(saved, 0));
            // The int at byte 4 + 736 + 364 lies 91 ints into the third 368-byte block, after the
            // 4-byte header.
            Assert.Equal(2091, BitConverter.ToInt32(saved, 4 + 2 * 368 + 91 * 4));
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite allows the read while the logger still has the file open for
            // writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }
    }
}
