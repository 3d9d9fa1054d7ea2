/*
 * Watches a 12-byte shared memory region written elsewhere and raises Data whenever its leading
 * update counter changes. Start opens the region, clears the shutdown flag and launches a
 * background thread. That thread polls the region in a tight loop, or retries opening it once a
 * second while it is unavailable. Stop sets the flag under a lock and waits up to three seconds
 * for the thread.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using BranelorLogger;
using SRTA;

namespace API.FirmwareDiagnostics
{
    public class Configuration
    {
        /// <summary>
        /// Raised on the reader thread with the same event object each time, so a kept reference
        /// sees its Name and Value overwritten by later changes.
        /// </summary>
        public event EventHandler<ConfigurationEvent> Data;

        private readonly ConfigurationEvent _event;
        private MemoryMappedFile _memoryMappedFile;
        private MemoryMappedViewStream _viewStream;
        private readonly string _mmfName = "Local\\WelteFenFwConfig";
        /// <summary>
        /// Bytes 0 to 3 hold the update counter, 4 to 7 the setting id and 8 to 11 the value in
        /// thousandths, each read as an int32 in the machine's byte order.
        /// </summary>
        private readonly int _mmfViewSize = 12;
        private Thread _readThread;


        /// <summary>
        /// Guards the flag shared by Stop on the caller's thread and the loop on the reader thread.
        /// </summary>
        private readonly object _shutdownLocker = new object();
        private bool _shutdownRequest;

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

        public Configuration()
        {
            _event = new ConfigurationEvent { Name = SrtaConfiguration.Unknown, Value = 0 };
        }

        public void Start()
        {
            InitializedMemoryMappedFile();

            ShutdownRequest = false;
            _readThread = new Thread(ReadConfigurationUpdates);
            _readThread.Start();
        }

        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            ShutdownRequest = true;

            if ((_readThread != null) && (_readThread.IsAlive))
            {
                // If the thread has not seen the flag after 3000 ms, Stop returns anyway.
                _readThread.Join(3000);
            }

            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Any exception is logged and false returned.
        /// </summary>
        private bool InitializedMemoryMappedFile()
        {
            var success = false;

            try
            {
                // Opens the region read-only, so it must already exist. If it does not, this
                // throws and the reader thread retries every second. Elsewhere than on Windows the
                // region is the file /dev/shm/<name without "Local\">.
                _memoryMappedFile = OperatingSystem.IsWindows()
                    ? MemoryMappedFile.OpenExisting(_mmfName, MemoryMappedFileRights.Read)
                    : MemoryMappedFile.CreateFromFile(System.IO.Path.Combine("/dev/shm", _mmfName.Replace("Local\\", "")), System.IO.FileMode.Open, null, 0, MemoryMappedFileAccess.Read);

                if (_memoryMappedFile != null)
                {
                    _viewStream = _memoryMappedFile.CreateViewStream(0, _mmfViewSize, MemoryMappedFileAccess.Read);
                }

                success = _viewStream != null;
            }
            catch (Exception ex)
            {
                BranelorLog.Log.Debug("Exception, message: " + ex.Message);
            }

            return success;
        }

        private void ReadConfigurationUpdates()
        {
            var data = new byte[_mmfViewSize];
            var previousUpdateCounter = 0;
            var isFirst = true;

            while (!ShutdownRequest)
            {
                if (_viewStream != null)
                {
                    var bytesRead = _viewStream.Read(data, 0, _mmfViewSize);
                    // Rewinding lets the next pass reread the same twelve bytes from the start.
                    _viewStream.Position = 0;

                    if (bytesRead == 0)
                    {
                        BranelorLog.Log.Debug("Stopping because bytes read is zero.");
                        ShutdownRequest = true;
                    }
                    else
                    {
                        var updateCounter = BitConverter.ToInt32(data, 0);

                        // The first read only records the counter, so values already present at
                        // startup raise no event.
                        if (isFirst)
                        {
                            isFirst = false;
                        }
                        else if (updateCounter != previousUpdateCounter)
                        {
                            _event.Name = (SrtaConfiguration)BitConverter.ToInt32(data, 4);
                            // A stored 2500 becomes 2.5.
                            _event.Value = BitConverter.ToInt32(data, 8) / 1000.0;

                            Data?.Invoke(this, _event);
                        }

                        previousUpdateCounter = updateCounter;
                        // Yields the time slice without a delay, so polling continues at full
                        // speed.
                        Thread.Sleep(0);
                    }
                }
                else
                {
                    InitializedMemoryMappedFile();
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
