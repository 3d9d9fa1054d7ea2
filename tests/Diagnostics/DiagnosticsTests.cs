using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using API.FirmwareDiagnostics;
using GameStandIn;
using Motion.Signal.Common;
using SRTA;
using Tests.Signal;

namespace Tests.Diagnostics
{
    /// <summary>
    /// The two diagnostics blocks: firmware configuration entries come in through
    /// `WelteFenFwConfig`, and each motion frame goes out through `WelteFenMS` (on Linux the files
    /// /dev/shm/&lt;name&gt;). The motion test uses the native motion library, so these run with the
    /// Signal tests.
    /// </summary>
    [Collection(SignalCollection.Name)]
    public class DiagnosticsTests
    {
        [Fact]
        public void ValueWrittenIntoTheFirmwareConfigBlockComesOutAsAConfigurationEntry()
        {
            SignalSetup.Logging();
            using var map = MemoryMappedFile.CreateFromFile("/dev/shm/WelteFenFwConfig", FileMode.OpenOrCreate, null, 12);
            using var view = map.CreateViewAccessor(0, 12);
            var configuration = new Configuration();
            (SrtaConfiguration Name, double Value)? entry = null;
            configuration.Data += (_, e) => entry ??= (e.Name, e.Value);
            configuration.Start();

            view.Write(4, (int)SrtaConfiguration.Track);
            view.Write(8, 2500);
            // The reader takes the first counter it sees as a baseline, so the counter moves until a change is seen.
            for (var i = 0; i < 100 && entry == null; i++)
            {
                view.Write(0, view.ReadInt32(0) + 1);
                Thread.Sleep(30);
            }
            configuration.Stop();

            Assert.Equal((SrtaConfiguration.Track, 2.5), entry);
        }

        [Fact]
        public void PublishedBlockHoldsTheLatestFrameWithItsCounterAdvancing()
        {
            var ports = GamesSetup.FreePorts(1);
            var settings = GamesSetup.Settings(ports);
            settings.PublishDiagnostics = true;
            var signal = new MotionSignalProvider().CreateInstance("DR2", settings);
            using var game = new GamePlayer("DR2", ports, 8);
            var counters = new System.Collections.Generic.List<int>();
            double[] last = null;
            using var published = MemoryMappedFile.CreateFromFile("/dev/shm/WelteFenMS", FileMode.OpenOrCreate, null, 118);
            using var view = published.CreateViewAccessor(0, 118);
            signal.Data += (_, e) =>
            {
                counters.Add(view.ReadInt32(0));
                last = new[] { e.PitchPosition, e.RollPosition, e.Heave };
            };
            signal.Start();
            game.Run(1, CancellationToken.None);
            signal.Stop();

            Assert.True(counters.Count > 10 && counters[^1] > counters[0], string.Join(",", counters));
            Assert.Equal(last, new[] { view.ReadDouble(4), view.ReadDouble(12), view.ReadDouble(20) });
        }
    }
}
