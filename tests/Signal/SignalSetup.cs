using System;
using System.IO;
using System.Linq;
using BranelorLogger;
using Motion.Signal.Common;

namespace Tests.Signal
{
    /// <summary>
    /// The native motion library keeps one global session, and the plug-in tests move the user
    /// folders, so these tests run on their own after the parallel ones.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SignalCollection
    {
        public const string Name = "Signal";
    }

    internal static class SignalSetup
    {
        /// <summary>
        /// The signal classes log through BranelorLog, which needs initialising; its files go under
        /// a temporary XDG_DATA_HOME.
        /// </summary>
        internal static void Logging()
        {
            if (BranelorLog.Log != null)
            {
                return;
            }
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("XDG_DATA_HOME")))
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("signal-data").FullName);
            }
            BranelorLog.Initialize();
        }

        /// <summary>
        /// Four actuators with 50 of travel either side of stance on a 1000 x 800 rig: about 5.7
        /// degrees of pitch, 7.2 of roll and 50 of heave.
        /// </summary>
        internal static PlatformSettings Platform()
        {
            Logging();
            var settings = new PlatformSettings(new double[4], Enumerable.Repeat(100.0, 4).ToArray(),
                Enumerable.Repeat(50.0, 4).ToArray(), Enumerable.Repeat(1.0, 4).ToArray())
            {
                Wheelbase = 1000,
                Track = 800
            };
            settings.CalculateMaxMotion();
            return settings;
        }
    }
}
