/*
 * Static front for one BranelorLogger writing to a RemoteLog subfolder under its own file names.
 * Initialize passes false, so HighFreqLog discards every event, and Log, HighFreqLog and
 * WriteBytes are usable only after Initialize.
 */
using Serilog;

namespace BranelorLogger
{
    public sealed class RemoteLog
    {
        private static readonly BranelorLogger _instance = new BranelorLogger
        {
            LogFolder = "\\RemoteLog",
            MainLogName = "\\Remote.log",
            HighFreqLogName = "\\RemoteHighFreq.log",
        };

        /// <summary>
        ///     Initialize Remote Logging
        /// </summary>
        public static void Initialize()
        {
            _instance.Initialize(false);
        }
        public static ILogger Log => _instance.MainLog;
        public static ILogger HighFreqLog => _instance.HighFreqLog;
        public static void WriteBytes(string fileName, byte[] byteStream)
        {
            _instance.WriteBytes(fileName, byteStream);
        }

        public static void Close()
        {
            _instance.Close();
        }
    }
}
