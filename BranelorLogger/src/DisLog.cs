/*
 * Static front for one BranelorLogger writing dispatching logs to a DisLog subfolder under its own
 * file names. Unlike BranelorLog, EmbedLog and RemoteLog, it initializes with high-frequency
 * logging on.
 */
using Serilog;

namespace BranelorLogger
{
    public sealed class DisLog
    {
        private static readonly BranelorLogger _instance = new BranelorLogger
        {
            LogFolder = "\\DisLog",
            MainLogName = "\\Dis.log",
            HighFreqLogName = "\\DisHighFreq.log",
        };

        /// <summary>
        ///     Initialize Dispatching Logging
        /// </summary>
        public static void Initialize()
        {
            // True lets HighFreqLog write to DisHighFreq.log.
            _instance.Initialize(true);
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
