/*
 * Polls a read-only shared memory block on a background thread and turns each new frame into a
 * call to the subclass's AddMotionData, optionally republishing the converted data through a
 * MotionSignalPublisher. Start opens the block, starts the publisher when Publish is set and
 * launches ReadMotionData. Stop raises the shutdown flag under a lock and waits up to three
 * seconds for that thread. Subclasses supply GetId, which reads a frame counter from the buffer,
 * and AddMotionData, which also receives how far that counter moved. The loop reopens the block
 * once a second while it is unavailable and drops it when the counter holds still for longer than
 * the heartbeat timeout.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Diagnostics = System.Diagnostics;

namespace Motion.Signal.Common.DataStream
{
    public abstract class MemoryMappedMotion
    {
        private MotionSignalPublisher _publisher;
        private readonly string _mmfName;
        private readonly int _mmfViewSize;

        private MemoryMappedFile _memoryMappedFile;
        private MemoryMappedViewStream _viewStream;
        private Thread _motionDataThread;

        /// <summary>
        /// A frame counter that stays the same for longer than this many milliseconds is treated as
        /// the source having stopped, and the mapping is released so it can be reopened.
        /// </summary>
        private const double HeartbeatTimeoutMs = 250;

        // First data or system time
        private readonly Diagnostics.Stopwatch _heartbeatStopwatch;

        // Used for processing time
        private readonly Diagnostics.Stopwatch _stopwatch;

        /// <summary>
        /// Read and written only through ShutdownRequest, whose lock makes a write from Stop
        /// visible to the reading thread.
        /// </summary>
        private bool _shutdownRequest;
        private readonly object _shutdownLocker = new object();

        /// <summary>
        /// Must be set before Start, which is the only place the publisher is created and started.
        /// </summary>
        public bool Publish { get; set; }

        // Used by other objects to verify if this object is active
        protected bool IsFirstMotionData { get; private set; }

        // Properties
        private bool ShutdownRequest
        {
            get
            {
                lock (_shutdownLocker)
                {
                    return _shutdownRequest;
                }
            }
            set
            {
                lock (_shutdownLocker)
                {
                    _shutdownRequest = value;
                }
            }
        }

        #region Public Methods
        public MemoryMappedMotion(string mmfName, int mmfViewSize)
        {
            _mmfName = mmfName;
            _mmfViewSize = mmfViewSize;

            _heartbeatStopwatch = new Diagnostics.Stopwatch();
            _stopwatch = new Diagnostics.Stopwatch();
        }

        public virtual void Start()
        {
            // A failure here is only logged, because ReadMotionData retries while the view stream
            // is null; Start may therefore run before the source exists.
            InitializedMemoryMappedFile();

            if (Publish)
            {
                if (_publisher == null)
                {
                    _publisher = new MotionSignalPublisher();
                }
                _publisher.Start();
            }


            // Cleared before the thread starts so that a flag left by an earlier Stop does not end
            // the new loop at once.
            ShutdownRequest = false;
            _heartbeatStopwatch.Start();

            _stopwatch.Start();
            _motionDataThread = new Thread(ReadMotionData);
            _motionDataThread.Start();
        }

        public virtual void Stop()
        {
            BranelorLogger.BranelorLog.Log.Debug("Stopping");
            ShutdownRequest = true;
            if (_motionDataThread != null && _motionDataThread.IsAlive)
            {
                // Waits at most three seconds, and the method goes on even if the thread has not
                // ended by then.
                _motionDataThread.Join(3000);
            }

            if (Publish)
            {
                _publisher?.Stop();
            }
            _heartbeatStopwatch.Stop();

            _stopwatch.Stop();

            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Receives the raw frame and the number of counter steps since the previous frame; the
        /// step is 1 when the counter went backwards.
        /// </summary>
        protected abstract void AddMotionData(byte[] buffer, int idIncrement);

        /// <summary>
        /// Returns the frame counter stored in the buffer; only how it compares with the previous
        /// value is used.
        /// </summary>
        protected abstract int GetId(byte[] buffer);

        #endregion

        #region Private Methods

        /// <summary>
        /// Hands the data to the publisher when Publish is set, then stamps ProcessingTimeMs with
        /// the time since the last counter change, because _stopwatch is restarted just before
        /// AddMotionData runs.
        /// </summary>
        protected void PublishDataAndMeasureTime(MotionDataEventArgs data, int idIncrement)
        {
            if (Publish)
            {
                // Async check
                _publisher?.AddMotionData(data, idIncrement);
            }

            data.ProcessingTimeMs = _stopwatch.Elapsed.TotalMilliseconds;
        }

        private bool InitializedMemoryMappedFile()
        {
            var result = false;
            try // If application is not loaded yet (plug-in needs to wait and start with the game) an exception will fire.
            {
                // Named blocks exist on Windows only; elsewhere the same block is the file
                // /dev/shm/<name without "Local\">.
                _memoryMappedFile = OperatingSystem.IsWindows()
                    ? MemoryMappedFile.OpenExisting(_mmfName, MemoryMappedFileRights.Read)
                    : MemoryMappedFile.CreateFromFile(Path.Combine("/dev/shm", _mmfName.Replace(@"Local\", "")), FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
                // A view of _mmfViewSize bytes from offset 0 is created only when the open
                // succeeded, and the result is true once that view exists.
                if (_memoryMappedFile != null)
                    _viewStream = _memoryMappedFile.CreateViewStream(0, _mmfViewSize, MemoryMappedFileAccess.Read);

                result = (_viewStream != null);
            }
            catch (Exception ex)
            {
                BranelorLogger.BranelorLog.Log.Debug($"Exception, message: {ex.Message}");
            }

            return result;
        }

        private void ReadMotionData()
        {
            // One buffer is reused for every frame, so AddMotionData must copy anything it keeps
            // after the call returns.
            var buffer = new byte[_mmfViewSize];
            var previousId = 0;
            var firstMotionData = true;

            while (!ShutdownRequest)
            {
                // While the block is missing, the loop tries again once a second and leaves the
                // counter state untouched.
                if (_viewStream == null)
                {
                    InitializedMemoryMappedFile();
                    Thread.Sleep(1000);
                    continue;
                }

                // Reads the whole view, records how long the counter has stood still before any
                // restart, and rewinds to offset 0 so the next pass rereads the same region.
                var bytesRead = _viewStream.Read(buffer, 0, _mmfViewSize);
                var heartbeatMs = _heartbeatStopwatch.ElapsedMilliseconds;
                _viewStream.Position = 0;

                // A zero-byte read ends the loop for good, and Start must be called again to
                // resume.
                if (bytesRead == 0)
                {
                    BranelorLogger.BranelorLog.Log.Debug("Stopping because bytes read is zero.");
                    ShutdownRequest = true;
                    continue;
                }

                var id = GetId(buffer);
                // The first frame after opening only sets a baseline; nothing is sent because
                // there is no earlier counter to subtract.
                if (firstMotionData)
                {
                    firstMotionData = false;
                    _heartbeatStopwatch.Restart();
                    _stopwatch.Restart();

                    IsFirstMotionData = true;
                }
                else if (id > previousId)
                {
                    // The counter advanced; for example, a previous value of 100 and a current
                    // value of 103 give an increment of 3 for frames skipped between polls.
                    _heartbeatStopwatch.Restart();
                    _stopwatch.Restart();

                    // Send
                    AddMotionData(buffer, id - previousId);

                    IsFirstMotionData = false;
                }
                else if (id < previousId)
                {
                    // An earlier counter value is still sent, with an increment of 1, so the
                    // subclass never receives a zero or negative step.
                    _heartbeatStopwatch.Restart();
                    _stopwatch.Restart();

                    // Read faster than frame rate, thus use previous data
                    AddMotionData(buffer, 1);

                    IsFirstMotionData = false;
                }
                else if (heartbeatMs > HeartbeatTimeoutMs)
                {
                    // A counter unchanged within the timeout is a repeat poll of the same frame
                    // and is skipped. Beyond the timeout the mapping is dropped so the next pass
                    // reopens it, and the next frame becomes a new baseline.
                    _memoryMappedFile.Dispose();
                    _memoryMappedFile = null;
                    _viewStream.Dispose();
                    _viewStream = null;
                    firstMotionData = true;
                }

                previousId = id;

                // This thread allows switching to another thread that's ready to run on the current processor.
                Thread.Sleep(0);
            }
        }
        #endregion
    }
}
