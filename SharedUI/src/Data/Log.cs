/*
 * Keeps a bounded, time-stamped history of HTML log lines for display. AddEntry and GetCopy share
 * one lock: AddEntry appends an entry, marks the log as changed and drops the oldest entry once
 * the limit is passed. GetCopy rebuilds its snapshot list only when that change mark is set.
 * Readers can therefore enumerate a list that later additions do not modify.
 */
namespace SharedUI.Data
{
    using Microsoft.AspNetCore.Components;

    /// <summary>
    /// One log line stored as a MarkupString, so a Blazor page renders its HTML, including the
    /// inserted line breaks, instead of escaping it.
    /// </summary>
    public class LogEntry
    {
        public DateTime Time { get; private set; }

        public MarkupString Entry { get; private set; }

        public LogEntry(DateTime time, MarkupString entry)
        {
            Time = time;
            Entry = entry;
        }
    }

    public class Log
    {
        private List<LogEntry> _logEntries;

        /// <summary>
        /// Snapshot handed out by GetCopy; it is replaced, never modified, once it has been
        /// returned.
        /// </summary>
        private List<LogEntry> _logEntriesCopy;

        /// <summary>
        /// Set by AddEntry and cleared by GetCopy, so the snapshot is rebuilt at most once per
        /// batch of additions.
        /// </summary>
        private bool _isNewLog;

        private readonly object _locker;

        public int NumberOfEntries { get; set; }

        /// <summary>
        /// Set to true by AddEntry; nothing in this class clears it.
        /// </summary>
        public bool IsNewEntry { get; set; }

        public Log(int numberOfEntries)
        {
            _logEntries = new List<LogEntry>();

            _logEntriesCopy = new List<LogEntry>();

            NumberOfEntries = numberOfEntries;

            _locker = new object();
        }

        /// <summary>
        /// The copy is rebuilt only after a new entry. Callers between rebuilds share the same list
        /// instance, so they must not change it.
        /// </summary>
        public List<LogEntry> GetCopy()
        {
            lock (_locker)
            {
                if (_isNewLog)
                {
                    _isNewLog = false;

                    _logEntriesCopy = new List<LogEntry>();

                    foreach (LogEntry entry in _logEntries)
                    {
                        _logEntriesCopy.Add(entry);
                    }
                }

                return _logEntriesCopy;
            }
        }

        public void AddEntry(string entry)
        {
            lock (_locker)
            {
                // Newlines become <br /> tags, so "a\nb" shows on two lines.
                _logEntries.Add(new LogEntry(DateTime.Now, (MarkupString)entry.Replace("\n", "<br />")));
                IsNewEntry = true;
                _isNewLog = true;

                // Only one entry is removed per call. With a limit of 20, the 21st addition
                // removes the first entry.
                if (_logEntries.Count > NumberOfEntries)
                {
                    _logEntries.RemoveAt(0);
                }
            }
        }
    }
}
