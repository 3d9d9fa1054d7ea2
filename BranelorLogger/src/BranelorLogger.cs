/*
 * Sets up two Serilog file loggers under the local application data folder, stamping each event
 * with the managed thread id and, in the main log only, the first calling method outside the
 * Serilog assembly. Set a BranelorLogger's name properties first; Initialize then builds the
 * folders, paths and both loggers. Close flushes and disposes them through Serilog's static
 * logger, and WriteBytes drops raw data into the same folder. BranelorLog is a static front for
 * one default instance whose high-frequency log is switched off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace BranelorLogger
{
    internal class ThreadIdEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Matches the {ThreadId} placeholder in both templates; AddPropertyIfAbsent keeps any
        /// ThreadId already on the event, such as one pushed through the log context.
        /// </summary>
        public const string Id = "ThreadId";

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(Id, Thread.CurrentThread.ManagedThreadId));
        }
    }
    internal class CallerEnricher : ILogEventEnricher
    {
        public const string Id = "Caller";

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // The walk starts a few frames up and climbs until it leaves the assembly holding
            // Serilog's Log class, so Serilog's own call chain is never reported as the caller.
            var stackFrameIdx = 3;
            while (true)
            {
                var stackFrame = new StackFrame(stackFrameIdx);
                // Running off the top of the stack yields "<unknown method>" instead of an
                // exception.
                if (!stackFrame.HasMethod())
                {
                    logEvent.AddPropertyIfAbsent(new LogEventProperty(Id, new ScalarValue("<unknown method>")));
                    return;
                }
                var method = stackFrame.GetMethod();
                var methodDeclaringType = method!.DeclaringType;
                if (methodDeclaringType!.Assembly != typeof(Log).Assembly)
                {
                    // For example, a method Run(int, string) on App.Worker becomes
                    // "App.Worker.Run(System.Int32, System.String)".
                    var callerName = $"{methodDeclaringType.FullName}.{method.Name}({string.Join(", ", method.GetParameters().Select(pi => pi.ParameterType.FullName))})";
                    logEvent.AddPropertyIfAbsent(new LogEventProperty(Id, new ScalarValue(callerName)));
                    return;
                }
                stackFrameIdx++;
            }
        }
    }
    internal static class LoggerCallerEnrichmentConfiguration
    {
        public static LoggerConfiguration WithCaller(
            this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            return enrichmentConfiguration.With<CallerEnricher>();
        }
    }

    public sealed class BranelorLog
    {
        /// <summary>
        /// Log and HighFreqLog stay null until Initialize has run.
        /// </summary>
        private static readonly BranelorLogger _instance = new BranelorLogger();
        public static void Initialize()
        {
            // Passing false makes this instance's HighFreqLog drop every event.
            _instance.Initialize(false);
        }
        public static ILogger Log => _instance.MainLog;
        public static ILogger HighFreqLog => _instance.HighFreqLog;
        public static void Close()
        {
            _instance.Close();
        }
    }

    public sealed class BranelorLogger
    {
        public ILogger MainLog;
        public ILogger HighFreqLog;

        private const string RenmeZaFolder = "\\RenmeZa";

        private string _logFolderPath;

        private string _mainLogPath;
        private string _highFreqLogPath;

        public string LogFolder { get; set; } = "\\Log";
        public string MainLogName { get; set; } = "\\Branelor.log";
        public string HighFreqLogName { get; set; } = "\\BranelorHighFreq.log";

        /// <summary>
        /// Builds &lt;LocalAppData&gt;\RenmeZa&lt;LogFolder&gt; and creates both loggers. The
        /// folder and file names start with a backslash, which is dropped when the paths are
        /// combined.
        /// </summary>
        public void Initialize(bool isHighFreqLogging)
        {
            // Get Local%\AppData folder and create log folder under RenmeZa company folder
            var logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), RenmeZaFolder.TrimStart('\\'));
            if (!Directory.Exists(logFolderPath))
            {
                Directory.CreateDirectory(logFolderPath);
            }

            // The trim matters because Path.Combine treats a segment starting with a backslash as
            // rooted and drops the folder before it.
            _logFolderPath = Path.Combine(logFolderPath, LogFolder.TrimStart('\\'));
            if (!Directory.Exists(_logFolderPath))
            {
                Directory.CreateDirectory(_logFolderPath);
            }

            // With the defaults the main log is <LocalAppData>\RenmeZa\Log\Branelor.log, and the
            // daily rolling inserts the day into each file name.
            _mainLogPath = Path.Combine(_logFolderPath, MainLogName.TrimStart('\\'));
            _highFreqLogPath = Path.Combine(_logFolderPath, HighFreqLogName.TrimStart('\\'));

            // Writes Debug and above through a background async wrapper to a file that rolls daily
            // and at 100,000,000 bytes, keeping the 5 newest files; the null and false arguments
            // leave format provider, level switch, buffering, sharing and flush interval unset or
            // off.
            MainLog = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.FromLogContext()
                .Enrich.With(new ThreadIdEnricher())
                .Enrich.WithCaller()
                .WriteTo.Async(a =>
                    a.File(_mainLogPath,
                        LogEventLevel.Verbose,
                        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] ({ThreadId}) ({Caller}) {Message:lj}{NewLine}{Exception}",
                        null,
                        100000000,
                        null,
                        false,
                        false,
                        null,
                        RollingInterval.Day, true, 5))
                .CreateLogger();

            // The filter is fixed when the logger is built, so with isHighFreqLogging false every
            // event is excluded; there is no caller enricher, so no stack walk runs per event.
            HighFreqLog = new LoggerConfiguration()
               .Filter.ByExcluding(_ => !isHighFreqLogging)
                .MinimumLevel.Debug()
                .Enrich.FromLogContext()
                .Enrich.With(new ThreadIdEnricher())
                .WriteTo.Async(a =>
                    a.File(_highFreqLogPath,
                        LogEventLevel.Verbose,
                        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] ({ThreadId}) {Message:lj}{NewLine}{Exception}",
                        null,
                        100000000,
                        null,
                        false,
                        false,
                        null,
                        RollingInterval.Day, true, 5))
                .CreateLogger();
        }

        public void Close()
        {
            // CloseAndFlush acts on whatever the static Serilog logger holds, so each logger is
            // put there in turn to be flushed and disposed; this replaces any logger the
            // application had assigned to Log.Logger.
            Log.Logger = MainLog;
            Serilog.Log.CloseAndFlush();
            Log.Logger = HighFreqLog;
            Serilog.Log.CloseAndFlush();
        }

        /// <summary>
        /// Overwrites any existing file of that name in the log folder, and works only after
        /// Initialize has set the folder.
        /// </summary>
        public void WriteBytes(string fileName, byte[] byteStream)
        {
            using var writer = new StreamWriter(Path.Combine(_logFolderPath, fileName), false);
            writer.BaseStream.Write(byteStream, 0, byteStream.Length);
            writer.Flush();
            writer.Close();
        }
    }
}
