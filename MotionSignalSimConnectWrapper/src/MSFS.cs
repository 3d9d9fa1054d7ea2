using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;

namespace Motion.Signal.SimConnectWrapper;

/// <summary>
/// Motion source for MSFS: a thread polls the SimConnect bridge and turns each new sample into
/// platform cues, as the other flight simulators do. The bridge gives SI values: speed in m/s,
/// surge, sway and heave accelerations in m/s², pitch and roll in radians.
/// </summary>
public class MSFS : IMotionSignal
{
    private readonly MotionDataEventArgs _motionData;
    private MotionSignalPublisher _publisher;
    private SimConnectMSFS _simConnect;
    private Thread _motionDataThread;
    private volatile bool _shutdownRequest;

    private const double GameFrequency = 60.0;
    private const int HighFreqDataCount = 3;
    /// <summary>
    /// A bridge without a new sample for longer than this makes the next sample a new baseline.
    /// </summary>
    private const double HeartbeatTimeoutMs = 250;

    public event EventHandler<MotionDataEventArgs> Data;

    public bool Publish { get; set; }
    public IDictionary<string, IAlgorithm> Algorithms { get; set; }
    private MotionSmoothing MotionSmoothing { get; set; }
    private MotionAlgorithms MotionAlgorithms { get; set; }

    public MSFS(PlatformSettings settings)
    {
        settings.MotionSettings.SampleRateHz = GameFrequency;
        settings.MotionSettings.IsCarHeave = false;

        settings.SmoothingSettings.Values[0].UserValue = 0.0;
        settings.SmoothingSettings.Values[0].MinValueMs = 500.0;
        settings.SmoothingSettings.Values[0].MaxValueMs = 2000.0;

        settings.SmoothingSettings.Values[1].UserValue = 0.0;
        settings.SmoothingSettings.Values[1].MinValueMs = 1000.0;
        settings.SmoothingSettings.Values[1].MaxValueMs = 2000.0;

        settings.SmoothingSettings.Values[2].MinValueMs = 50.0;
        settings.SmoothingSettings.Values[2].MaxValueMs = 350.0;

        settings.SmoothingSettings.Values[4].MinValueMs = 50.0;
        settings.SmoothingSettings.Values[4].MaxValueMs = 350.0;

        settings.SmoothingSettings.Values[5].MinValueMs = 0.0;
        settings.SmoothingSettings.Values[5].MaxValueMs = 1000.0;

        settings.SmoothingSettings.Values[6].MinValueMs = 0.0;
        settings.SmoothingSettings.Values[6].MaxValueMs = 1000.0;

        settings.SmoothingSettings.Values[7].MinValueMs = 0.0;
        settings.SmoothingSettings.Values[7].MaxValueMs = 300.0;

        MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
        MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);

        Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
        {
            ["MotionAlgorithms"] = MotionAlgorithms,
            ["RunningAverages"] = MotionSmoothing.RunningAverages,
        };

        _motionData = new MotionDataEventArgs(HighFreqDataCount);
        Publish = settings.PublishDiagnostics;
    }

    public void Start()
    {
        if (Publish)
        {
            _publisher ??= new MotionSignalPublisher();
            _publisher.Start();
        }

        _simConnect = new SimConnectMSFS();
        _shutdownRequest = false;
        _motionDataThread = new Thread(ReadMotionData);
        _motionDataThread.Start();
    }

    public void Stop()
    {
        BranelorLogger.BranelorLog.Log.Debug("Stopping");
        _shutdownRequest = true;
        _motionDataThread?.Join(3000);
        SimConnectMSFS.Shutdown();

        if (Publish)
        {
            _publisher?.Stop();
        }

        // The algorithms are shut down only after the polling thread has stopped.
        MotionAlgorithms.Shutdown();
        BranelorLogger.BranelorLog.Log.Debug("Done");
    }

    /// <summary>
    /// The first sample after a start or a silence only sets the baseline; each later one is sent
    /// with the time measured since the previous sample.
    /// </summary>
    private void ReadMotionData()
    {
        var stopwatch = Stopwatch.StartNew();
        var isBaseline = true;
        var isFirstMotionData = true;

        while (!_shutdownRequest)
        {
            var data = _simConnect.GetData();
            if (data == null)
            {
                if (stopwatch.Elapsed.TotalMilliseconds > HeartbeatTimeoutMs)
                {
                    isBaseline = true;
                }

                Thread.Sleep(1);
                continue;
            }

            var deltaTimeMs = stopwatch.Elapsed.TotalMilliseconds;
            stopwatch.Restart();
            if (isBaseline)
            {
                isBaseline = false;
                isFirstMotionData = true;
                continue;
            }

            AddMotionData(data, deltaTimeMs, isFirstMotionData);
            isFirstMotionData = false;
        }
    }

    private void AddMotionData(double[] data, double deltaTimeMs, bool isFirstMotionData)
    {
        var stopwatch = Stopwatch.StartNew();

        MotionAlgorithms.AddPitchRollRadians(data[(int)SimDataIndex.Pitch], data[(int)SimDataIndex.Roll]);
        MotionAlgorithms.AddSurgeSwayAccSI(data[(int)SimDataIndex.Surge], data[(int)SimDataIndex.Sway]);
        MotionAlgorithms.AddHeaveAccSI(data[(int)SimDataIndex.Heave]);
        MotionAlgorithms.AddSpeedMps(data[(int)SimDataIndex.Speed]);
        MotionAlgorithms.Calculate(deltaTimeMs, isFirstMotionData);

        // The engine rpm goes in the slot the other flight simulators use for vibrations.
        _motionData.SetData((ushort)deltaTimeMs,
            MotionAlgorithms.FlightHeave, MotionAlgorithms.Pitch, MotionAlgorithms.Roll,
            MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, data[(int)SimDataIndex.Engine1], 0.0, 0);
        _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);

        if (Publish)
        {
            _publisher.AddMotionData(_motionData, 1);
        }

        _motionData.ProcessingTimeMs = stopwatch.Elapsed.TotalMilliseconds;
        Data?.Invoke(this, _motionData);
    }
}
