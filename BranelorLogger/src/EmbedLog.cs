/*
 * Static front for one BranelorLogger writing to an EmbedLog subfolder under its own file names,
 * with every member forwarding to that instance. Initialize passes false, so HighFreqLog accepts
 * calls but writes nothing, and WriteBytes needs Initialize first.
 */
using Serilog;

namespace BranelorLogger
{
    public sealed class EmbedLog
    {
        private static readonly BranelorLogger _instance = new BranelorLogger
        {
            LogFolder = "\\EmbedLog",
            MainLogName = "\\BranelorEmbed.log",
            HighFreqLogName = "\\BranelorEmbedHighFreq.log"
        };

        /// <summary>
        ///     Initialize Embed Logging (write inputs & outputs between EDGE and BRANELOR)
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
