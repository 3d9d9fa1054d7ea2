using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using API.RenmeZa;
using ControlUnit;
using SRTA;

namespace Tests.Api
{
    // MotionControlSystem is a process-wide singleton, and the Api tests set XDG_DATA_HOME: they
    // share one collection.
    [Collection("MotionControlSystem")]
    public class MotionControlSystemTests
    {
        [Fact]
        public void MotionSignalRunsWhileOffOrOnAndStopsWhenTurningOffOrFailing()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("api").FullName);
            var port = 53000 + Environment.ProcessId % 500;
            var system = MotionControlSystem.Instance;
            Assert.True(system.LoadMotionProfile("DK2"));
            system.MotionParameters.SetParameterDouble("SrtaUdpPortBranelor", port);
            system.MotionParameters.SetParameterString("MotionSignalSource", "MotionTest");

            var seen = new List<(SystemStates State, bool Signal)>();
            EventHandler<SystemStateEventArgs> onState = (_, e) => { lock (seen) seen.Add((e.State, system.MotionSignal != null)); };
            system.StateChanged += onState;
            var board = new MotionBoard(new IPEndPoint(IPAddress.Parse("127.0.0.2"), port), new IPEndPoint(IPAddress.Loopback, port), 42, 5, 6);
            board.Start();
            try
            {
                Assert.True(system.Start());
                WaitFor(seen, (SystemStates.Off, true));
                // The board reports its states itself, so no state request is involved.
                board.ForceState((int)EmbedMotionStates.Stancing);
                WaitFor(seen, (SystemStates.TurningOn, true));
                board.ForceState((int)EmbedMotionStates.Stanced);
                WaitFor(seen, (SystemStates.On, true));
                board.ForceState((int)EmbedMotionStates.Landing);
                WaitFor(seen, (SystemStates.TurningOff, false));
                board.ForceState((int)EmbedMotionStates.Landed);
                WaitFor(seen, (SystemStates.Off, true), 2);
                board.Alarm(false);
                WaitFor(seen, (SystemStates.Alarm, false));
            }
            finally
            {
                system.StateChanged -= onState;
                system.Stop();
                board.Stop();
            }
        }

        private static void WaitFor(List<(SystemStates, bool)> seen, (SystemStates, bool) entry, int count = 1)
        {
            for (var i = 0; i < 250 && Count(seen, entry) < count; i++)
            {
                Thread.Sleep(20);
            }

            Assert.True(Count(seen, entry) >= count, string.Join(", ", seen));
        }

        private static int Count(List<(SystemStates, bool)> seen, (SystemStates, bool) entry)
        {
            lock (seen) return seen.FindAll(s => s.Equals(entry)).Count;
        }
    }
}
