/*
 * Turns UDP telemetry packets into calls to the subclass's AddMotionData with the time step
 * between packets, optionally republishing converted frames through a MotionSignalPublisher. Start
 * subscribes OnData to an AsyncUdpServer on the given port, starts the publisher when Publish is
 * set, and starts a 250 ms timer that checks whether packets have stopped. OnData reads a
 * timestamp from each packet through GetElapsedTime: the first changed timestamp sets a baseline
 * and later ones produce a delta. A repeated timestamp or a heartbeat timeout makes the next
 * packet a new baseline. Stop removes the subscriptions and stops the server, publisher and timer.
 */
using System.Diagnostics;
using System.Timers;
using Timer = System.Timers.Timer;
using Diagnostics = System.Diagnostics;

namespace Motion.Signal.Common.DataStream
{
    public abstract class UdpMotion
    {
        protected MotionSignalPublisher _publisher;
        protected AsyncUdpServer _server;

        /// <summary>
        /// Volatile because the timer sets it on a thread-pool thread while OnData reads it on the
        /// receive side.
        /// </summary>
        protected volatile bool _isFirstData;
        /// <summary>
        /// Timestamp of the last packet, used as the start of the next delta.
        /// </summary>
        protected float _previousTimeMs;
        /// <summary>
        /// Last positive step, reused when the timestamp goes backwards and zeroed on a heartbeat
        /// timeout.
        /// </summary>
        protected float _previousDeltaTimeMs;

        // Used for processing time
        protected readonly Diagnostics.Stopwatch _stopwatch;

        protected const double HeartbeatTimeoutMs = 250;

        protected readonly Diagnostics.Stopwatch _heartbeatStopwatch;
        protected readonly Timer _heartbeatTimeout;

        // Properties

        /// <summary>
        /// If true the motion data will be transmitted using MMF
        /// </summary>
        public bool Publish { get; set; }

        // Used by other objects to verify if this object is active
        public bool IsFirstMotionData { get; private set; }

        public UdpMotion(int port)
        {
            _server = new AsyncUdpServer(port);


            _heartbeatStopwatch = new Diagnostics.Stopwatch();
            _stopwatch = new Diagnostics.Stopwatch();
            // Created with the heartbeat interval but not running until Start.
            _heartbeatTimeout = new Timer(HeartbeatTimeoutMs);
        }

        #region Public Methods
        public virtual void Start()
        {
            _isFirstData = true;

            _server.Data += OnData;
            _server.Start();

            if (Publish)
            {
                if (_publisher == null)
                {
                    _publisher = new MotionSignalPublisher();
                }
                _publisher.Start();
            }

            _heartbeatStopwatch.Start();
            _heartbeatTimeout.Interval = HeartbeatTimeoutMs;
            // Start adds this handler and Stop removes it, so calls must alternate; otherwise
            // CheckHeartbeat runs more than once per tick.
            _heartbeatTimeout.Elapsed += CheckHeartbeat;
            _heartbeatTimeout.Start();

            _stopwatch.Start();
        }

        public virtual void Stop()
        {
            BranelorLogger.BranelorLog.Log.Debug("Stopping");
            _server.Data -= OnData;
            _server.Stop();

            if (Publish)
            {
                // _publisher is created only in Start, so Publish should keep the same value
                // between Start and Stop.
                _publisher.Stop();
            }

            _heartbeatStopwatch.Stop();
            _heartbeatTimeout.Elapsed -= CheckHeartbeat;
            _heartbeatTimeout.Stop();

            _stopwatch.Stop();

            BranelorLogger.BranelorLog.Log.Debug("Done");
        }
        #endregion

        #region Private Methods
        protected abstract void AddMotionData(byte[] buffer, float deltaTimeMs);

        protected abstract float GetElapsedTime(byte[] buffer);

        /// <summary>
        /// ProcessingTimeMs becomes the time since OnData restarted _stopwatch just before calling
        /// AddMotionData.
        /// </summary>
        protected void PublishDataAndMeasureTime(MotionDataEventArgs data, int idIncrement)
        {
            if (Publish)
            {
                // Async check
                _publisher.AddMotionData(data, idIncrement);
            }

            data.ProcessingTimeMs = _stopwatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Resets only after a baseline has been taken. The timer is then stopped and stays quiet
        /// until OnData starts it on the next baseline. With the delta zeroed, a backward step
        /// right after that baseline is sent with a step of 0.
        /// </summary>
        protected void CheckHeartbeat(object sender, ElapsedEventArgs e)
        {
            if (!_isFirstData && _heartbeatStopwatch.ElapsedMilliseconds > HeartbeatTimeoutMs)
            {
                BranelorLogger.BranelorLog.Log.Debug("UDPMotion heartbeat timeout");
                _isFirstData = true;
                _heartbeatTimeout.Stop();
                _previousDeltaTimeMs = 0; // RESET
            }
        }

        public virtual void OnData(object sender, UdpEventArgs e)
        {
            var time = GetElapsedTime(e.Data);

            // An exact float match with the last packet's timestamp means no new state, so the
            // packet is dropped and the next differing one becomes a baseline.
            if (time == _previousTimeMs) // If state did not update
            {
                _isFirstData = true;
                _heartbeatStopwatch.Restart();
                _stopwatch.Restart();
                return;
            }
            else
            {
                // For example, a first packet at 1000 ms only stores 1000, and nothing is sent.
                if (_isFirstData)
                {
                    _isFirstData = false;
                    _heartbeatStopwatch.Restart();
                    _stopwatch.Restart();
                    _heartbeatTimeout.Start();
                    _previousTimeMs = time;
                    IsFirstMotionData = true;
                    return;
                }
            }

            // For example, a previous timestamp of 1000 and a current one of 1016.7 give a step of
            // 16.7 ms.
            var deltaTime = time - _previousTimeMs;

            if (deltaTime > 0)
            {
                _heartbeatStopwatch.Restart();
                _stopwatch.Restart();
                AddMotionData(e.Data, deltaTime);

                IsFirstMotionData = false;
                // Only a forward step updates the stored delta, so a backward step never stores a
                // negative one.
                _previousDeltaTimeMs = deltaTime;
            }
            else if (deltaTime < 0)
            {
                // The timestamp went backwards: the packet is still sent, using the last forward
                // step as its time step.
                _heartbeatStopwatch.Restart();
                _stopwatch.Restart();
                AddMotionData(e.Data, _previousDeltaTimeMs);

                IsFirstMotionData = false;
            }

            // Stored after forward and backward steps alike, so the next delta is measured from
            // this packet.
            _previousTimeMs = time;
        }
        #endregion
    }
}
