using GameStandIn;

namespace Tests
{
    /// <summary>
    /// Each game class, created through the provider by its key, turns the stand-in game's
    /// telemetry into frames: braking (a plane's nose going down) pitches the rig forward, a right
    /// corner rolls it as the sway pushes (a plane's right bank rolls it to the right), and each
    /// frame carries the time since the previous one.
    /// The native motion library holds one session, so these run with the Signal tests, one at a
    /// time. Games timed by the wall clock play in real time, the others eight times faster.
    /// </summary>
    [Collection(Tests.Signal.SignalCollection.Name)]
    public class GamesTests
    {
        [Theory]
        [InlineData("DR2", 8, 1, 1)]
        [InlineData("WRCG", 8, 1, 1)]
        [InlineData("F1_22", 8, 1, 1)]
        [InlineData("F1_23", 8, 1, 1)]
        [InlineData("WRC", 8, 1, 1)]
        [InlineData("FH4", 8, 1, 1)]
        [InlineData("FM8", 8, 1, 1)]
        [InlineData("BeamNG", 1, 2, 1)]
        [InlineData("RF2", 8, 0, 1)]
        [InlineData("XPlane", 8, 0, -1)]
        [InlineData("DCS", 8, 0, -1)]
        [InlineData("R3E", 8, 0, 1)]
        [InlineData("PCars2", 1, 0, 1)]
        [InlineData("AC", 8, 0, 1)]
        [InlineData("ACC", 8, 0, 1)]
        [InlineData("ATS", 1, 0, 1)]
        [InlineData("ETS", 1, 0, 1)]
        [InlineData("iRacing", 8, 0, 1)]
        [InlineData("MSFS", 1, 0, -1)]
        public void BrakingPitchesAndCorneringRolls(string key, double timeScale, int ports, int rightRollSign)
        {
            var phases = GamesSetup.Play(key, timeScale, ports);

            Assert.True(phases[Phase.Brake].Pitch < 0, $"{key} braking pitch {phases[Phase.Brake].Pitch}");
            Assert.True(phases[Phase.Right].Roll * rightRollSign > 0, $"{key} right corner roll {phases[Phase.Right].Roll}");
            Assert.InRange(phases[Phase.Right].DeltaMs, 1, 100);
        }

        /// <summary>
        /// A plane's heave follows its vertical acceleration (down as the nose drops, up as it comes
        /// back) and stays within the rig's heave travel of 50: the flight readers turn the
        /// library's metres into inches.
        /// </summary>
        [Theory]
        [InlineData("XPlane")]
        [InlineData("DCS")]
        public void FlightHeaveFollowsThePlaneWithinTheRigsTravel(string key)
        {
            var phases = GamesSetup.Play(key, 8);

            Assert.True(phases[Phase.Brake].Heave < -0.1, $"{key} heave as the nose drops {phases[Phase.Brake].Heave}");
            Assert.True(phases[Phase.Right].Heave > 0.1, $"{key} heave as the nose comes up {phases[Phase.Right].Heave}");
            Assert.All(phases.Values, phase => Assert.InRange(phase.Heave, -50, 50));
        }
    }
}
