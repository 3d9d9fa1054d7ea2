/*
 * Checks that BranelorLogger, once given a LogFolder and initialised, leaves a Branelor*.log file
 * under LocalApplicationData/RenmeZa/TestLog that holds the logged line after Close.
 */
using System;
using System.IO;
using System.Linq;

namespace Tests.Logging
{
    public class LogTests
    {
        [Fact]
        public void LogIsWrittenUnderLocalApplicationData()
        {
            var logger = new BranelorLogger.BranelorLogger { LogFolder = "\\TestLog" };
            logger.Initialize(false);
            logger.MainLog.Information("written by the test");
            logger.Close();

            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenmeZa", "TestLog");
            // Single fails if that folder holds no log file or more than one.
            var file = Directory.GetFiles(folder, "Branelor*.log").Single();
            Assert.Contains("written by the test", File.ReadAllText(file));
        }
    }
}
