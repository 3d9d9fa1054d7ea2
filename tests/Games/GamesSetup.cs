using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameStandIn;
using Motion.Signal.Common;
using Tests.Signal;

namespace Tests
{
    internal static class GamesSetup
    {
        /// <summary>
        /// The shipped DK2 profile's motion settings on SignalSetup's rig, with unit global
        /// intensity, listening on the given UDP ports.
        /// </summary>
        internal static PlatformSettings Settings(int[] ports)
        {
            var settings = SignalSetup.Platform();
            settings.PitchPercent = 40;
            settings.RollPercent = 30;
            settings.PitchRollPercent = 70;
            settings.HeavePercent = 30;
            // The two arrays pair up by index with the rig's pitch, roll and heave maxima. A
            // GlobalIntensity of 10 leaves results unscaled in MotionCalculator, and 5 halves
            // them.
            settings.MotionSettings = new MotionSettings(new[] { 5, 3, 2 }, new[] { settings.MaxPitch, settings.MaxRoll, settings.MaxDeltaHeave })
            {
                GlobalIntensity = 10
            };
            // Every motion of every calibration set gets the same four parameter values, so no
            // motion is tuned apart from the others.
            foreach (var calibrations in settings.MotionSettings.MotionCalibrations)
            {
                for (var motion = 0; motion < calibrations.NumberOfMotions; motion++)
                {
                    var values = new[] { 50, 1, 0.5, 20 };
                    for (var parameter = 0; parameter < 4; parameter++)
                    {
                        calibrations.Calibrations[motion, parameter] = values[parameter];
                    }
                }
            }
            settings.SmoothingSettings = new SmoothingSettings();
            // Only smoothing entries 2 to 7 are set to 5; entries 0 and 1 keep their defaults.
            for (var index = 2; index < 8; index++)
            {
                settings.SmoothingSettings.Values[index].UserValue = 5;
            }
            settings.HighFrequencySettings = new HighFrequencySettings
            {
                RoadEnabled = true, RoadAmplitudeMin = 0.1, RoadCalSlope = 1,
                ImpactsEnabled = true, ImpactsAmplitudeMin = 0.1, ImpactsCalSlope = 1
            };
            // The whole array is passed on, so a game that reads two ports (portCount 2) listens
            // on both.
            settings.UdpPort = ports;
            return settings;
        }

        /// <summary>
        /// All sockets stay open until every port has been read, so the count ports returned are
        /// distinct from one another.
        /// </summary>
        internal static int[] FreePorts(int count)
        {
            var sockets = Enumerable.Range(0, count).Select(_ => new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))).ToList();
            var ports = sockets.Select(s => ((IPEndPoint)s.Client.LocalEndPoint).Port).ToArray();
            sockets.ForEach(s => s.Dispose());
            return ports;
        }

        /// <summary>
        /// Creates the game's class through the provider, plays the stand-in game at the given time
        /// scale through its first braking and right corner, and returns the median pitch, roll and frame
        /// time of the frames in the second half of each phase, and the heave farthest from zero in it.
        /// </summary>
        internal static Dictionary<Phase, (double Pitch, double Roll, double DeltaMs, double Heave)> Play(string key, double timeScale, int portCount = 1)
        {
            var ports = FreePorts(portCount);
            var settings = Settings(ports);
            var signal = new MotionSignalProvider().CreateInstance(key, settings);
            Assert.NotNull(signal);
            using var game = new GamePlayer(key, ports, timeScale);
            var frames = new List<(Phase Phase, double Progress, double Pitch, double Roll, double DeltaMs, double Heave)>();
            signal.Data += (_, e) =>
            {
                // This runs on the signal's thread and records the vehicle's phase and progress at
                // the moment each frame arrives.
                lock (frames) frames.Add((game.Vehicle.Phase, game.Vehicle.Progress, e.PitchPosition, e.RollPosition, e.DeltaTimeMs, e.Heave));
            };
            signal.Start();
            // The wall time shrinks with the scale so the game time stays at 5 s; at scale 8 the
            // game runs for 0.625 s.
            game.Run(5 / timeScale, CancellationToken.None);
            signal.Stop();
            lock (frames)
            {
                // Takes the element at index Count/2 of the sorted values, which is the upper
                // middle: for 4 values it is index 2. An empty sequence makes ElementAt throw.
                double Median(IEnumerable<double> values) => values.OrderBy(v => v).ElementAt(values.Count() / 2);
                return frames.GroupBy(f => f.Phase).ToDictionary(g => g.Key, g =>
                {
                    // Only frames past the phase's midpoint are kept for the medians.
                    var late = g.Where(f => f.Progress > 0.5).ToList();
                    // Heave is taken over the whole phase, and MaxBy(Math.Abs) keeps the sign:
                    // from -3 and 2 it returns -3.
                    return (Median(late.Select(f => f.Pitch)), Median(late.Select(f => f.Roll)), Median(late.Select(f => f.DeltaMs)),
                        g.Select(f => f.Heave).MaxBy(Math.Abs));
                });
            }
        }
    }
}
