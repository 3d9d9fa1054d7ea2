using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Tests.Signal
{
    [Collection(SignalCollection.Name)]
    public class SignalPathTests
    {
        /// <summary>
        /// The profile key "MotionTest" gives the test signal generator through the provider, and
        /// it streams a 0.5 Hz, 1 degree pitch sine (about 333 frames a second on an idle machine).
        /// </summary>
        [Fact]
        public void MotionTestKeyStreamsPitchFramesThroughTheProvider()
        {
            var settings = SignalSetup.Platform();
            var signal = new MotionSignalProvider().CreateInstance("MotionTest", settings);
            Assert.Equal("Motion.Signal.Test.MotionTest", signal?.GetType().FullName);

            var frames = new List<(double Pitch, double Roll, double Heave, ushort DeltaMs)>();
            signal.Data += (_, e) => { lock (frames) frames.Add((e.PitchPosition, e.RollPosition, e.Heave, e.DeltaTimeMs)); };
            signal.Start();
            SpinWait.SpinUntil(() => { lock (frames) return frames.Any(f => f.Pitch > 0.5); }, 10000);
            signal.Stop();

            lock (frames)
            {
                Assert.True(frames.Count >= 10);
                Assert.Contains(frames, f => f.Pitch > 0.5);
                Assert.All(frames, f => Assert.InRange(f.Pitch, -1, 1));
                Assert.All(frames, f => Assert.Equal(0, f.Roll + f.Heave));
                Assert.All(frames, f => Assert.InRange(f.DeltaMs, 0, 1000));
            }
        }

        /// <summary>
        /// The key "VwRc" gives the RC car's IMU signal: the car's pitch (first value, as the
        /// DorvaTia controller fills it) tilts the rig forward and leaves roll alone.
        /// </summary>
        [Fact]
        public void VwRcKeyTurnsImuSamplesIntoFrames()
        {
            var settings = GamesSetup.Settings(new int[1]);
            var signal = (IMotionSignalImu)new MotionSignalProvider().CreateInstance("VwRc", settings);
            var frames = new List<(double Pitch, double Roll)>();
            signal.Data += (_, e) => frames.Add((e.PitchPosition, e.RollPosition));
            signal.Start();
            for (int i = 0; i < 100; ++i)
            {
                signal.AddMotionData(new double[] { 3, 0, 9.80665, 0, 0, 5 });
                Thread.Sleep(5);
            }
            signal.Stop();

            Assert.Equal(100, frames.Count);
            Assert.True(frames[^1].Pitch > 0.1);
            Assert.Equal(0, frames[^1].Roll, 6);
        }

        /// <summary>
        /// Pitch and roll accelerations come from their own integrated positions: a pitch rate
        /// with no roll rate leaves roll at zero. Clear starts them anew.
        /// </summary>
        [Fact]
        public void RoadVibrationsKeepRollApartFromPitch()
        {
            var vibrations = new RoadVibrations(100, 3);
            var pitch = new List<double>();
            for (int i = 0; i < 20; ++i)
            {
                var result = vibrations.Calculate(10, i < 10 ? 1 : 0, 0);
                pitch.Add(result[0]);
                Assert.Equal(0, result[1]);
            }
            Assert.Contains(pitch, p => p != 0);

            var fresh = (double[])new RoadVibrations(100, 3).Calculate(10, 1, 0).Clone();
            vibrations.Clear();
            Assert.Equal(fresh, vibrations.Calculate(10, 1, 0));
        }
    
        /// <summary>
        /// After a receive error (here its socket is closed under it) the UDP server binds again
        /// and goes on receiving.
        /// </summary>
        [Fact]
        public void UdpServerReceivesAgainAfterAReceiveError()
        {
            SignalSetup.Logging();
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            var server = new AsyncUdpServer(port);
            var received = new SemaphoreSlim(0);
            server.Data += (_, e) => received.Release();
            server.Start();
            using var sender = new UdpClient();
            bool Send() => Enumerable.Range(0, 30).Any(_ => { sender.Send(new byte[] { 1 }, 1, "127.0.0.1", port); return received.Wait(100); });

            Assert.True(Send());
            ((Socket)typeof(AsyncUdpServer).GetField("_socket", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).Close();
            Assert.True(Send());
            server.Stop();
        }
    }
}
