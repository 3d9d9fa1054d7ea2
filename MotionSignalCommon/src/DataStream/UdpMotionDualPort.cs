using BranelorLogger;
using System.Diagnostics;
using System.Net.Sockets;
using System.Timers;

namespace Motion.Signal.Common.DataStream;

/// <summary>
/// Receives motion packets on one UDP port and gauge packets on another, derives the frame delta
/// time from the sender's clock and resets timing when packets stop for longer than the heartbeat
/// timeout.
/// </summary>
public abstract class UdpMotionDualPort
{
    public bool Publish { get; set; }
    public bool IsFirstMotionData { get; private set; }

    protected MotionSignalPublisher _publisher;
    protected AsyncUdpServer _serverMotion;
    protected AsyncUdpServer _serverGauges;

    protected volatile bool _isFirstData = true;
    protected float _previousTimeMs;
    protected float _previousDeltaTimeMs;
    protected readonly Stopwatch _stopwatch;

    protected const double HeartbeatTimeoutMs = 250;
    protected readonly Stopwatch _heartbeatStopwatch;
    protected readonly System.Timers.Timer _heartbeatTimeout;


    /// <summary>
    /// ports must hold at least two entries: index 0 is the motion port, index 1 the gauges port.
    /// </summary>
    public UdpMotionDualPort(int[] ports)
    {
        _serverMotion = new AsyncUdpServer(ports[0]);
        _serverGauges = new AsyncUdpServer(ports[1]);

        _heartbeatStopwatch = new Stopwatch();
        _stopwatch = new Stopwatch();
        _heartbeatTimeout = new System.Timers.Timer(HeartbeatTimeoutMs);
    }

    public virtual void Start()
    {
        _isFirstData = true;

        _serverMotion.Data += OnData;
        _serverMotion.Start();

        _serverGauges.Data += OnGaugesData;
        _serverGauges.Start();

        if (Publish)
        {
            // The publisher is created once and reused across Start/Stop cycles.
            _publisher ??= new MotionSignalPublisher();
            _publisher.Start();
        }

        _heartbeatStopwatch.Start();
        _heartbeatTimeout.Interval = HeartbeatTimeoutMs;
        // Stop removes this handler, so each Start adds it exactly once.
        _heartbeatTimeout.Elapsed += CheckHeartbeat;
        _heartbeatTimeout.Start();

        _stopwatch.Start();
    }

    public virtual void Stop()
    {
        BranelorLog.Log.Debug("Stopping");
        _serverMotion.Data -= OnData;
        _serverMotion.Stop();
        _serverGauges.Data -= OnGaugesData;
        _serverGauges.Stop();

        if (Publish)
        {
            _publisher.Stop();
        }

        _heartbeatStopwatch.Stop();
        _heartbeatTimeout.Elapsed -= CheckHeartbeat;
        _heartbeatTimeout.Stop();

        _stopwatch.Stop();

        BranelorLog.Log.Debug("Done");
    }
    
    protected void PublishDataAndMeasureTime(MotionDataEventArgs data, int idIncrement)
    {
        if (Publish)
        {
            _publisher.AddMotionData(data, idIncrement);
        }

        // Records how long the frame took since the last accepted packet, so the stopwatch must be
        // restarted before AddMotionData runs.
        data.ProcessingTimeMs = _stopwatch.Elapsed.TotalMilliseconds;
    }

    protected abstract void AddMotionData(byte[] buffer, float deltaTimeMs);
    protected abstract void AddGaugesData(byte[] buffer);
    protected abstract float GetElapsedTime(byte[] buffer);
    

    protected void CheckHeartbeat(object sender, ElapsedEventArgs e)
    {
        // The timer fires every 250 ms, so a lost stream is noticed between 250 and about 500 ms
        // after the last accepted packet.
        if (!_isFirstData && _heartbeatStopwatch.ElapsedMilliseconds > HeartbeatTimeoutMs) // 250 miliseconds is the time allowed between heartbeats.
        {
            BranelorLog.Log.Debug("UDPMotion heartbeat timeout");

            // Makes the next packet a new first sample, so the gap after the outage is never used
            // as a delta time.
            _isFirstData = true;
            _heartbeatTimeout.Stop();
            _previousDeltaTimeMs = 0;
        }
    }

    public virtual void OnData(object sender, UdpEventArgs e)
    {
        // Gets the time of this iteration.
        // Based on the MfcGatewayServer::RefreshData() function, ElapsedTime is in seconds.
        // This may soon change, but, for now, I will just convert all time to milliseconds.
        float currentTimeMs = GetElapsedTime(e.Data);

        // The first packet only seeds the previous time, because its delta would include the
        // sender's start-up time.
        if (_isFirstData)
        {
            _isFirstData = false;
            _heartbeatStopwatch.Restart();
            _stopwatch.Restart();
            _heartbeatTimeout.Start();

            // Calculates the delta time of BRANELORLive, the first calculation is wrong since it includs initialization times
            _previousTimeMs = currentTimeMs;
            IsFirstMotionData = true;
            return;
        }

        // Calculates the delta time of BRANELORLive, the first calculation is wrong since it includs initialization times, this variable is used only to avoid more then one IF condition
        float deltaTimeMs = currentTimeMs - _previousTimeMs;

        // A zero delta means a repeated timestamp: the packet is dropped and does not restart the
        // heartbeat.
        if (deltaTimeMs > 0)
        {
            _heartbeatStopwatch.Restart();
            _stopwatch.Restart();
            AddMotionData(e.Data, deltaTimeMs);
            IsFirstMotionData = false;
            // Stores only a positive delta, so a backwards step in a row reuses the last forward delta.
            _previousDeltaTimeMs = deltaTimeMs;
        }
        else if (deltaTimeMs < 0)
        {
            _heartbeatStopwatch.Restart();
            _stopwatch.Restart();
            AddMotionData(e.Data, _previousDeltaTimeMs);
            IsFirstMotionData = false;
        }

        _previousTimeMs = currentTimeMs;
    }

    public virtual void OnGaugesData(object sender, UdpEventArgs e)
    {
        AddGaugesData(e.Data);
    }
}
