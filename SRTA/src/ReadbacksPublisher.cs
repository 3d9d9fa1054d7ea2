using BranelorLogger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace SRTA
{
    /// <summary>
    /// Publishes the SRTA readbacks to target (UI, logger) in a fixed rate
    /// </summary>
    class ReadbacksPublisher
    {
        /// <summary>
        /// Readback data key-value pairs. A dictionary is required over
        /// array or list because the send readbacks may be non-contiguous.
        /// Note: readback.GetByKey returns 0 for missing keys
        /// </summary>
        private readonly Dictionary<int, int> _readbacks;

        /// <summary>
        /// Holds readbacks before they are publish in a FIFO mode
        /// </summary>
        private readonly ConcurrentQueue<Dictionary<int, int>> _queue;

        /// <summary>
        /// The readback data with its event
        /// </summary>
        private readonly EmbedReadbacksEventArgs _readbacksEvent;

        /// <summary>
        /// Notify starting of new motion data in a thread safe manner
        /// </summary>
        private readonly object _publishLocker;
        /// <summary>
        /// Volatile because the decoding thread sets it and the publisher thread clears it outside
        /// the lock.
        /// </summary>
        private volatile bool _isDataReady;
        private bool _publishShutdownRequest;
        private Thread _publisherThread;

        public event EventHandler<EmbedReadbacksEventArgs> EmbedReadbacks;

        /// <summary>
        /// Initialize the publisher, notify that readbacks are ready, initialize publishing thread
        /// </summary>
        internal ReadbacksPublisher()
        {
            // Fast-path buffer reused for every publish; the event args below wrap this same
            // dictionary.
            _readbacks = new Dictionary<int, int>(1);
            _queue = new ConcurrentQueue<Dictionary<int, int>>();
            _readbacksEvent = new EmbedReadbacksEventArgs(_readbacks);

            // Handle publish thread locking
            _publishLocker = new object();
            _isDataReady = false;
            _publishShutdownRequest = false;
        }

        /// <summary>
        /// Requests the SRTA publisher thread to start
        /// </summary>
        internal void Start()
        {
            // Create a new publishing thread to distribute readbacks
            _publisherThread = new Thread(PublishReadbacks);
            _publisherThread.Start();
        }

        /// <summary>
        /// Request the SRTA publisher thread to stop
        /// </summary>
        internal void Stop()
        {
            BranelorLog.Log.Debug("Stopping");

            // Shutdown the publisher thread
            lock (_publishLocker)
            {
                _publishShutdownRequest = true;
                Monitor.Pulse(_publishLocker);
            }
            // Waits at most 3000 ms; a handler still running past that is left behind.
            _publisherThread.Join(3000);

            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Adds readbacks to be published
        /// </summary>
        /// <param name="readbacks">readbacks to be published</param>
        internal void AddReadbacks(Dictionary<int, int> readbacks)
        {
            // Only when nothing is pending is the shared buffer overwritten, so a buffer the
            // publisher is still handing out is not replaced mid-publish.
            if (_isDataReady == false && _queue.IsEmpty == true)
            {
                // Fast path
                _readbacks.Clear();
                foreach (KeyValuePair<int, int> entry in readbacks)
                {
                    _readbacks.Add(entry.Key, entry.Value);
                }
                _isDataReady = true;
            }
            else
            {
                // While the fast buffer is busy, each set is copied so the caller's dictionary can
                // be reused once this returns.
                Dictionary<int, int> readbacksClone = new Dictionary<int, int>();
                foreach (KeyValuePair<int, int> entry in readbacks)
                {
                    readbacksClone.Add(entry.Key, entry.Value);
                }
                _queue.Enqueue(readbacksClone);
            }

            // Notify the polisher that readbacks are available for publishing
            lock (_publishLocker)
            {
                // The pulse is sent under the lock so the publisher cannot miss it between its
                // check and its wait.
                Monitor.Pulse(_publishLocker);
            }
        }

        /// <summary>
        /// This method is the main loop for handling publishing tasks
        /// </summary>
        private void PublishReadbacks()
        {
            while (true)
            {
                // Wait for requests of stopping or readbacks published
                lock (_publishLocker)
                {
                    // A loop rather than a single wait guards against wakeups with no data.
                    while (!_publishShutdownRequest && !_isDataReady && _queue.IsEmpty == true)
                    {
                        Monitor.Wait(_publishLocker);

                        if (_publishShutdownRequest == true)
                        {
                            break;
                        }
                    }
                }

                // Shutdown is checked after leaving the lock, so pending queued readbacks are
                // dropped on stop.
                if (_publishShutdownRequest == true)
                {
                    break;
                }

                // The fast-path buffer is always published before queued copies, so ordering
                // between the two is not strictly preserved.
                if (_isDataReady == true)
                {
                    EmbedReadbacks?.Invoke(this, _readbacksEvent);
                    // Cleared only after the handlers return, so AddReadbacks queues copies until
                    // the subscribers finish with the shared buffer.
                    _isDataReady = false;
                }
                else
                {
                    if (_queue.TryDequeue(out Dictionary<int, int> readbacks))
                    {
                        EmbedReadbacks?.Invoke(this, new EmbedReadbacksEventArgs(readbacks));
                    }
                }
            }
        }
    }
}
