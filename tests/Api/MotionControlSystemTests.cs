/*
 * Runs the MotionControlSystem singleton against a MotionBoard on local UDP ports. One test forces
 * board states and records, for each StateChanged event, the state and whether a motion signal
 * exists. The other feeds the motion algorithms by hand to check that the roll slider and the
 * global slider scale a steady corner's roll. LoadWithBoard gives both tests a fresh data folder
 * and the DK2 profile, and each test stops the system and the board in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using API.RenmeZa;
using ControlUnit;
using Motion.Signal.Common.Algorithms;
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
            var (system, board, _) = LoadWithBoard();
            system.MotionParameters.SetParameterString("MotionSignalSource", "MotionTest");

            var seen = new List<(SystemStates State, bool Signal)>();
            // Each entry pairs the new state with whether MotionSignal is set at that moment; the
            // list is locked here and in Count.
            EventHandler<SystemStateEventArgs> onState = (_, e) => { lock (seen) seen.Add((e.State, system.MotionSignal != null)); };
            system.StateChanged += onState;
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
                // A count of 2 is needed because the first Off entry with a signal was already
                // recorded after Start.
                WaitFor(seen, (SystemStates.Off, true), 2);
                board.Alarm(false);
                WaitFor(seen, (SystemStates.Alarm, false));
            }
            finally
            {
                // The singleton outlives the test, so the handler has to be removed or it would
                // keep filling this list.
                system.StateChanged -= onState;
                system.Stop();
                board.Stop();
            }
        }

        /// <summary>
        /// The Turning Roll slider, through Settings and RealTimeSliders into the running game's
        /// algorithms: at 0 a corner's sway gives no roll, and the roll rises with the slider up to
        /// 10; the global intensity scales it.
        /// </summary>
        [Fact]
        public void RollSliderRaisesTheCornerRollFromNoneAtZero()
        {
            var (system, board, port) = LoadWithBoard();
            // One above the board's port, so the two numbers differ.
            system.MotionParameters.SetParameterDouble("MotionSignalDr2UdpPort", port + 1);
            try
            {
                Assert.True(system.Start());
                Assert.True(SpinWait.SpinUntil(() => system.Algorithms != null, 5000));
                var algorithms = system.Algorithms.Values.OfType<MotionAlgorithms>().Single();
                // Sets the slider, then feeds 500 frames of a steady corner (level pitch and roll,
                // 20 m/s, 0.6 g on the sway argument) and returns the roll after the last frame;
                // Calculate's second argument is true only on the first frame.
                double Corner(double slider)
                {
                    system.Settings.RollSliderValue = slider;
                    for (var frame = 0; frame < 500; frame++)
                    {
                        algorithms.AddPitchRollDegrees(0, 0);
                        algorithms.AddSpeedMps(20);
                        algorithms.AddSurgeSwayGForces(0, 0.6);
                        algorithms.Calculate(10, frame == 0);
                    }
                    return algorithms.Roll;
                }

                var rolls = new double[] { 0, 1, 5, 10 }.Select(Corner).ToArray();
                Assert.Equal(0, rolls[0], 3);
                // The roll must rise strictly from slider 1 through 5 to 10; the message lists all
                // four rolls.
                Assert.True(0 < rolls[1] && rolls[1] < rolls[2] && rolls[2] < rolls[3], string.Join(", ", rolls));
                system.Settings.GlobalSliderValue = system.MotionParameters.GetParameterDouble("AlgorithmsMotionGlobal") / 2;
                // Halving the global value must halve the roll at slider 10 to six decimals, e.g.
                // 4.0 becomes 2.0.
                Assert.Equal(rolls[3] / 2, Corner(10), 6);
            }
            finally
            {
                system.Stop();
                board.Stop();
            }
        }

        /// <summary>
        /// The DK2 profile in a fresh data folder, with the control unit stand-in running on a port of
        /// this run.
        /// </summary>
        private static (MotionControlSystem System, MotionBoard Board, int Port) LoadWithBoard()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("api").FullName);
            var port = 53000 + Environment.ProcessId % 500;
            var system = MotionControlSystem.Instance;
            Assert.True(system.LoadMotionProfile("DK2"));
            system.MotionParameters.SetParameterDouble("SrtaUdpPortBranelor", port);
            var board = new MotionBoard(new IPEndPoint(IPAddress.Parse("127.0.0.2"), port), new IPEndPoint(IPAddress.Loopback, port), 42, 5, 6);
            board.Start();
            return (system, board, port);
        }

        private static void WaitFor(List<(SystemStates, bool)> seen, (SystemStates, bool) entry, int count = 1)
        {
            // Polls for up to about five seconds (250 rounds of 20 ms) until the entry has been
            // seen count times.
            for (var i = 0; i < 250 && Count(seen, entry) < count; i++)
            {
                Thread.Sleep(20);
            }

            Assert.True(Count(seen, entry) >= count, string.Join(", ", seen));
        }

        private static int Count(List<(SystemStates, bool)> seen, (SystemStates, bool) entry)
        {
            // Tuple equality compares both the state and the signal flag.
            lock (seen) return seen.FindAll(s => s.Equals(entry)).Count;
        }
    }
}
