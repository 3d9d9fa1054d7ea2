/*
 * Polls iRacing's shared memory on a background thread and raises RawData for each new telemetry
 * tick while the car is on track. Start launches TelemetryLoop, which opens the map and retries
 * every 250 ms until the header reports connected. Once connected, the loop compares the newest
 * buffer's tick with the previous one on every 1 ms poll. A newer or reset tick is read by
 * PublishRawData into one reused RawDataEventArgs. An unchanged tick for more than 250 polls drops
 * the mapping and reconnects. Stop sets the locked shutdown flag, joins the thread and disposes
 * the mapping.
 */
namespace Motion.Signal.iRacing
{
    using System;
    using System.Diagnostics;
    using System.IO.MemoryMappedFiles;
    using System.Threading;
    using BranelorLogger;

    /// <summary>
    ///     Connect to iRacing's 64-bit memory map and relay data to MotionSignal.
    ///     https://forums.iracing.com/discussion/comment/515157#Comment_515157
    ///     From my understanding, / SDK data comes in at 360 (some at 60), n process data at 240. 
    /// </summary>
    internal class iRacingMemoryMap
    {
        private const float StandardGravity = 9.80665f;
        public const int EventAllAccess = 0x1F0003;

        /// <summary>
        /// MemMapFileName is the name opened by InitializedMemoryMappedFile.
        /// </summary>
        public const string DataValidEventName = @"Local\IRSDKDataValidEvent",
            MemMapFileName = @"Local\IRSDKMemMapFileName",
            BroadcastMessageName = @"IRSDK_BROADCASTMSG",
            PadCarNumName = @"IRSDK_PADCARNUM";

        public const int MaxString = 32;
        public const int MaxDesc = 64;
        public const int MaxVars = 4096;
        public const int MaxBufs = 4;

        public const int StatusConnected = 1;

        public const int SessionStringLength = 131072;
        private Thread _telemetryThread;

        internal event EventHandler<RawDataEventArgs> RawData;

        /// <summary>
        /// HeartbeatTimeoutMs is also the retry delay while the map is unavailable. PollIntervalMs
        /// is both the loop's sleep and the step added to msSinceLastTick.
        /// </summary>
        private const int HeartbeatTimeoutMs = 250;
        private const int PollIntervalMs = 1;

        private MemoryMappedFile _mmf;
        private MemoryMappedViewAccessor _mmva;
        /// <summary>
        /// The same instance is refilled and raised on every tick, so handlers must copy anything
        /// they keep.
        /// </summary>
        private readonly RawDataEventArgs _rawData;

        /// <summary>
        /// Newest tick seen on the previous poll; GetHeaderStatus seeds it on connect.
        /// </summary>
        private int _previousTick;

        private readonly Stopwatch _stopwatch;

        /// <summary>
        /// True after a (re)connect until a tick is published, and set again after any tick read
        /// while off track. It is written only on the telemetry thread.
        /// </summary>
        internal bool IsFirstMotionData { get; private set; }

        private readonly object _shutdownLocker = new();

        private bool _isOnTrack;

        private bool _shutdownRequest;
        /// <summary>
        /// Written by Start and Stop on the caller's thread and read on every loop pass on the
        /// telemetry thread, so access is locked.
        /// </summary>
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

        /// <summary>
        /// Time since the stopwatch was last restarted, which TelemetryLoop does on each new tick
        /// just before PublishRawData.
        /// </summary>
        internal double ProcessingTimeMs => _stopwatch.Elapsed.TotalMilliseconds;

        internal iRacingMemoryMap()
        {
            _telemetryThread = null;
            _rawData = new RawDataEventArgs();

            for (var i = 0; i < MaxBufs; i++)
            {
                _pitchVelocity = new float[6];
                _rollVelocity = new float[6];
                _surgeArray = new float[6];
                _swayArray = new float[6];
                _heaveArray = new float[6];

                _suspensionVelocityFL = new float[6];
                _suspensionVelocityFR = new float[6];
                _suspensionVelocityRR = new float[6];
                _suspensionVelocityRL = new float[6];

                _f1SuspensionVelocityFront = new float[6];
                _f1SuspensionVelocityRear = new float[6];
            }

            _stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Stop clears the thread reference, so a Start after Stop creates a new thread. A second
        /// Start while running only resets the flag.
        /// </summary>
        internal void Start()
        {
            ShutdownRequest = false;

            if (_telemetryThread == null)
            {
                _telemetryThread = new Thread(TelemetryLoop);
                _telemetryThread.Start();
            }

            _stopwatch.Start();
        }

        /// <summary>
        /// Waits up to 3000 ms for the loop to see the flag, then releases the mapping.
        /// </summary>
        internal void Stop()
        {
            BranelorLog.Log.Debug("Stopping");

            ShutdownRequest = true;

            if (_telemetryThread is {IsAlive: true})
            {
                _telemetryThread.Join(3000);
            }

            _telemetryThread = null;

            _mmf?.Dispose();
            _mmf = null;

            _mmva?.Dispose();
            _mmva = null;

            _stopwatch.Stop();

            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// The return value says whether a readable header exists, and result says whether iRacing
        /// reports connected. On connect it reloads the variable table and seeds _previousTick with
        /// the newest tick, so the first comparison uses current data.
        /// </summary>
        private bool GetHeaderStatus(ref bool result)
        {
            result = false;
            if (_header == null || !_header.CanReadMemMap())
            {
                return false;
            }

            if ((_header.Status & StatusConnected) > 0)
            {
                _header.GetVarHeaders();
                _header.GetLatestTickIndex(out _previousTick);
                BranelorLog.Log.Debug("iRacing connected");
                result = true;
            }
            else
            {
                result = false;

                BranelorLog.Log.Debug("Waiting for iRacing status");
            }

            return true;
        }

        /// <summary>
        /// Reuses an existing readable header; otherwise it disposes any old mapping and opens it
        /// again. Any exception, such as the map not existing yet, is logged and yields false, so
        /// the loop retries.
        /// </summary>
        private bool InitializedMemoryMappedFile()
        {
            var result = false;
            try
            {
                if (GetHeaderStatus(ref result))
                {
                    return result;
                }

                if (_mmf != null)
                {
                    _mmf.Dispose();
                    _mmf = null;
                }

                if (_mmva != null)
                {
                    _mmva.Dispose();
                    _mmva = null;
                }

                // Outside Windows the map is the file /dev/shm/IRSDKMemMapFileName, which is the
                // name with the Local\ prefix removed.
                _mmf = OperatingSystem.IsWindows() ? MemoryMappedFile.OpenExisting(MemMapFileName)
                    : MemoryMappedFile.CreateFromFile(new System.IO.FileStream("/dev/shm/" + MemMapFileName.Replace(@"Local\", ""), System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite), null, 0, MemoryMappedFileAccess.ReadWrite, System.IO.HandleInheritability.None, false);
                if (_mmf != null)
                {
                    _mmva = _mmf.CreateViewAccessor();
                }

                if (_mmva != null)
                {
                    _header = new iRSDKHeader(_mmva);
                    GetHeaderStatus(ref result);
                }
            }
            catch
            {
                BranelorLog.HighFreqLog.Debug("iRacing memory map not ready");
            }

            return result;
        }

        /// <summary>
        /// Reads every variable from buffer index into _rawData but raises RawData only when
        /// IsOnTrack is true. The return value tells the loop whether an event was raised.
        /// </summary>
        private bool PublishRawData(int index, int tickIncrement)
        {
            _rawData.TickIncrement = tickIncrement;
            _rawData.Pitch = _header.GetFloatData("Pitch", index);
            _rawData.Roll = _header.GetFloatData("Roll", index);

            _header.GetFloatArray("PitchRate_ST", index, ref _pitchVelocity);
            _header.GetFloatArray("RollRate_ST", index, ref _rollVelocity);

            _header.GetFloatArray("LongAccel_ST", index, ref _surgeArray);
            _rawData.SetSurgeData(_surgeArray);

            _header.GetFloatArray("LatAccel_ST", index, ref _swayArray);
            _rawData.SetSwayData(_swayArray);

            // Only the last vertical sample feeds Heave; for example, 10.80665 m/s² gives 1.0.
            _header.GetFloatArray("VertAccel_ST", index, ref _heaveArray);
            // Heave removes Gs.
            _rawData.Heave = _heaveArray[^1] - StandardGravity;

            // Rows 0 and 1 receive the pitch and roll rates with their signs flipped, and row 2
            // the vertical samples less one g.
            _rawData.SetRoadVibrations(0, _pitchVelocity);
            _rawData.SetRoadVibrations(1, _rollVelocity);
            _rawData.SetHeaveRoadVibrations(2, _heaveArray);

            _rawData.EngineRpm = _header.GetFloatData("RPM", index);
            _rawData.Speed = _header.GetFloatData("Speed", index);
            _rawData.Gear = _header.GetIntData("Gear", index);

            // Read last, so an off-track tick has still overwritten _rawData by the time this
            // returns false.
            _isOnTrack = _header.GetBoolData("IsOnTrack", index);
            if (!_isOnTrack)
            {
                return false;
            }

            RawData?.Invoke(this, _rawData);
            return true;
        }

        /// <summary>
        /// Runs until ShutdownRequest is set, handling at most one new tick per pass.
        /// </summary>
        private void TelemetryLoop()
        {
            // Zero the elapsed time after 250 ms of silence from iRacing or when resuming from pause.
            var zeroElapsed = true;

            // Counts polls, not measured time: each pass adds PollIntervalMs.
            var msSinceLastTick = 0;

            // Block until memory map is found or not.
            // Loop controls memory map for connected/disconnected.
            var isReady = false;
            while (!ShutdownRequest)
            {
                // Try to initialize the memory map and block until ready.
                if (!isReady)
                {
                    // Until this returns true no tick is read; the pass sleeps 250 ms and retries.
                    isReady = InitializedMemoryMappedFile();
                    if (!isReady)
                    {
                        Thread.Sleep(HeartbeatTimeoutMs);
                        continue;
                    }
                }

                // Find out if iRacing closed the shared memory map between sessions.
                else if (!_header.CanReadMemMap())
                {
                    // Clearing isReady makes the next pass try to reopen the map without sleeping.
                    isReady = false;
                    BranelorLog.Log.Debug("iRacing closed the memory map");

                    continue;
                }

                msSinceLastTick += PollIntervalMs;

                // Get latest tick index and tick (both 360 fps).
                var index = _header.GetLatestTickIndex(out var tick);
                // The first pass after start or a heartbeat timeout only restarts timing and
                // publishes nothing.
                if (zeroElapsed)
                {
                    zeroElapsed = false;

                    msSinceLastTick = 0;
                    _stopwatch.Restart();

                    IsFirstMotionData = true;
                }
                else if (tick > _previousTick)
                {
                    // iRacing doesn't provide elapsed time so we must track it manually.
                    msSinceLastTick = 0;
                    _stopwatch.Restart();

                    // The increment is the number of ticks advanced, so a previous tick of 100 and
                    // a current tick of 103 give 3.
                    if (PublishRawData(index, tick - _previousTick))
                    {
                        IsFirstMotionData = false;
                    }
                    else
                    {
                        IsFirstMotionData = true;
                    }
                }
                else if (tick < _previousTick)
                {
                    // iRacing doesn't provide elapsed time so we must track it manually.
                    msSinceLastTick = 0;
                    _stopwatch.Restart();

                    // One of the rare cases that give a tick 0.
                    if (PublishRawData(index, 1))
                    {
                        IsFirstMotionData = false;
                    }
                    else
                    {
                        IsFirstMotionData = true;
                    }
                }
                else if (msSinceLastTick > HeartbeatTimeoutMs)
                {
                    // Handle case where the SHM remains but iRacing shuts down (this has happened).
                    _mmf.Dispose();
                    _mmf = null;

                    _mmva.Dispose();
                    _mmva = null;

                    zeroElapsed = true;
                    isReady = false;

                    BranelorLog.Log.Debug("iRacing heartbeat timeout");
                }

                // Updated on every pass, including the first after a reconnect, so the next
                // comparison uses this poll's tick.
                _previousTick = tick;

                // Adding a delay causes the custom diagnostic logger to drop up to 10% of the 
                // 360 fps traffic according to the timestamps. Removing the delay prevents the
                // issue at the expense of consuming 100% CPU.
                // One option would be to check for the status change, for instance, from inactive
                // to active, to override this wait; see how F1 UDP solved this.
                Thread.Sleep(PollIntervalMs);
            }
        }

        /// <summary>
        /// Six-element scratch arrays reused on every tick. GetFloatArray copies each variable's
        /// Count elements into them, so they must be at least that long.
        /// </summary>
        private float[] _pitchVelocity;
        private float[] _rollVelocity;

        private float[] _surgeArray;
        private float[] _swayArray;

        private float[] _heaveArray;

        private float[] _suspensionVelocityFL;
        private float[] _suspensionVelocityFR;
        private float[] _suspensionVelocityRR;
        private float[] _suspensionVelocityRL;

        private float[] _f1SuspensionVelocityFront;
        private float[] _f1SuspensionVelocityRear;

        /// <summary>
        /// Set by InitializedMemoryMappedFile and null until the first successful open.
        /// </summary>
        private iRSDKHeader _header;
    }
}
