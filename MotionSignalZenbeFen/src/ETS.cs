using BranelorLogger;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using Motion.Signal.Common.Plugins;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;

namespace Motion.Signal.ZenbeFen;

/// <summary>
/// Motion source for one truck game; it reads a fixed-size shared memory view and turns each new
/// sample into platform cues at a fixed 100 Hz rate.
/// </summary>
public class ETS : MemoryMappedMotion, IMotionSignal, IPlugin
{
    private readonly MotionDataEventArgs _motionData;
    private readonly PluginLoader _pluginLoader;

    // CSC Driver Doesn't provide an id field, and we don't have an easy way to know
    // if we have missed a full buffer. We must use the typical ~10ms occurrence to
    // assume a new data point
    private readonly Stopwatch _timer;
    /// <summary>
    /// Counter that GetId creates; it only ever moves forward by one per call, so a reader sees a
    /// gap as a larger idIncrement.
    /// </summary>
    private int _currentId;

    const string MmfName = @"Local\DortanexMotionCSC";
    const int MmfViewSize = 226;

    private const double GameFrequency = 100d; // Hz
    /// <summary>
    /// 1000 / 100 Hz gives 10 ms per sample; both the elapsed time and the GetId gate depend on it.
    /// </summary>
    private const double PeriodMs = 1000d / GameFrequency;

    private const int HighFreqDataCount = 3;

    private MotionSmoothing MotionSmoothing { get; set; }
    private MotionAlgorithms MotionAlgorithms { get; set; }

    public event EventHandler<MotionDataEventArgs>? Data;
    public event EventHandler<PluginStatusEventArgs>? PluginStatus;
    public IDictionary<string, IAlgorithm> Algorithms { get; set; }

    public ETS(PlatformSettings settings) : base(MmfName, MmfViewSize)
    {
        // reset motion sample rate to be the game sample rate
        settings.MotionSettings.SampleRateHz = GameFrequency;

        // reset rpm sample rate
        settings.SmoothingSettings.Values[0].UserValue = 0.0d; // turn off GroundHog for this plugin
        settings.SmoothingSettings.Values[0].MinValueMs = 1000.0d; // set this to 1000ms instead of 16ms to limit hitching
        settings.SmoothingSettings.Values[0].MaxValueMs = 2000.0d;

        settings.SmoothingSettings.Values[1].UserValue = 0.0d; // turn off GroundHog for this plugin
        settings.SmoothingSettings.Values[1].MinValueMs = 1000.0d; // set this to 1000ms instead of 16ms to limit hitching
        settings.SmoothingSettings.Values[1].MaxValueMs = 2000.0d;

        // new maxes for slew rate limiting for CSC
        settings.SmoothingSettings.Values[2].MinValueMs = 000.0d;
        settings.SmoothingSettings.Values[2].MaxValueMs = 300.0d;

        settings.SmoothingSettings.Values[3].MinValueMs = 000.0d;
        // This channel gets half the slew ceiling of its neighbours, 150 ms against 300 ms.
        settings.SmoothingSettings.Values[3].MaxValueMs = 150.0d;

        settings.SmoothingSettings.Values[4].MinValueMs = 000.0d;
        settings.SmoothingSettings.Values[4].MaxValueMs = 300.0d;

        settings.SmoothingSettings.Values[5].MinValueMs = 000.0d;
        settings.SmoothingSettings.Values[5].MaxValueMs = 300.0d;

        settings.SmoothingSettings.Values[6].MinValueMs = 000.0d;
        settings.SmoothingSettings.Values[6].MaxValueMs = 300.0d;

        settings.SmoothingSettings.Values[7].MinValueMs = 000.0d;
        settings.SmoothingSettings.Values[7].MaxValueMs = 300.0d;
        
        // setup smoothing and sample rates
        MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);

        // need to wrap in algorithm parameters dictionary to expose algorithms
        MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);
        Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm> {
            { "MotionAlgorithms", MotionAlgorithms },
            { "RunningAverages", MotionSmoothing.RunningAverages } };

        // setup motion data
        _motionData = new MotionDataEventArgs(HighFreqDataCount);

        // if we don't want to publish to MDF, then memory mapped file never gets created
        Publish = settings.PublishDiagnostics;

        // The loader raises Status events, which are forwarded only between Start and Stop.
        _pluginLoader = new ETSLoader();

        _currentId = 0;
        _timer = new Stopwatch();

        // start with a single sample of speed == 100Hz so that we don't have to wait for a second sample
        MotionAlgorithms.AddSpeedMps(GameFrequency);
    }

    void OnPluginStatus(object? sender, PluginStatusEventArgs e)
    {
        PluginStatus?.Invoke(this, e);
    }

    public override void Start()
    {
        _pluginLoader.Status += OnPluginStatus;
        _pluginLoader.LoadWithWaitingForGame();

        // have to load first, because driver can't clean up its MMF properly
        // if this start is called before it is loaded.
        base.Start();

        _timer.Start();
    }

    public override void Stop()
    {
        BranelorLog.Log.Debug("Stopping");
        _pluginLoader.StopWaiting();
        // Unsubscribe before the base stops so no loader status is forwarded during shutdown.
        _pluginLoader.Status -= OnPluginStatus;

        base.Stop();
        MotionAlgorithms.Shutdown();

        _timer.Stop();
        BranelorLog.Log.Debug("Done");
    }

    protected override void AddMotionData(byte[] buffer, int idIncrement)
    {
        // Time is counted in game periods, not measured: an increment of 3 gives 30 ms.
        var elapsedTimeMS = idIncrement * PeriodMs;

        // The sign of this value is inverted before it reaches the algorithms.
        var surge = -BitConverter.ToSingle(buffer, 101);
        var sway = BitConverter.ToSingle(buffer, 69);
        var heave = BitConverter.ToSingle(buffer, 97);

        // The stored value is scaled by 360, so 0.01 becomes 3.6 degrees.
        var pitch = BitConverter.ToSingle(buffer, 29) * 360d;
        var roll = BitConverter.ToSingle(buffer, 33) * 360d;

        var rpm = BitConverter.ToSingle(buffer, 45);
        var gear = BitConverter.ToInt32(buffer, 49);

        // Accumulate pitch and roll degrees for filtering and G-force calculations
        MotionAlgorithms.AddPitchRollDegrees(pitch, roll);

        // Accumulate surge and sway G forces for ramp algorithms
        MotionAlgorithms.AddSurgeSwayGForces(surge, sway);

        // Accumulate heave G force for washout
        MotionAlgorithms.AddHeaveGForce(heave);

        // Accumulate gear for ramp algorithm
        MotionAlgorithms.AddGear(gear);

        // All Add calls above must come first, because Calculate works on the samples they
        // accumulated.
        MotionAlgorithms.Calculate(elapsedTimeMS, IsFirstMotionData);

        // The cast drops the fraction and wraps above 65535 ms.
        _motionData.SetData((UInt16)elapsedTimeMS, MotionAlgorithms.Heave, MotionAlgorithms.Pitch, MotionAlgorithms.Roll, 
            MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, 
            rpm, 0d, 0);

        _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);

        // Publish before raising Data so diagnostics see the same sample that subscribers get.
        PublishDataAndMeasureTime(_motionData, idIncrement);
        Data?.Invoke(this, _motionData);
    }

    protected override int GetId(byte[] buffer)
    {
        // ElapsedMilliseconds is a whole number, so the id advances once at least 10 ms have passed
        // since the last advance; reads inside that window keep the same id.
        if (buffer[0] == 1 && _timer.ElapsedMilliseconds >= PeriodMs)
        {
            _timer.Restart();
            // At most one step per call, even if several periods passed, so gaps longer than one
            // period are not counted.
            _currentId++;
        }

        return _currentId;
    }
}
