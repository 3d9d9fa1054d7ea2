/*
 * Turns telemetry from the R3E shared-memory view into motion output and publishes it through the
 * Data event. The constructor writes fixed sample-rate and smoothing limits into the settings it
 * is given, then builds the smoothing and the motion algorithms from them. For each buffer,
 * AddMotionData decodes values at fixed byte offsets and feeds them to MotionAlgorithms. It then
 * runs Calculate and copies the results into one reused event-args object. GetId supplies the
 * per-sample id.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using BranelorLogger;

namespace Motion.Signal.R3E;

/// <summary>
/// Pulls motion data from R3E using MMF
/// </summary>
public class R3E : MemoryMappedMotion, IMotionSignal
{
    /// <summary>
    /// Created once in the constructor with argument 1; every sample overwrites it, so handlers
    /// receive the same object each time.
    /// </summary>
    private readonly MotionDataEventArgs _motionData;

    private const string MmfName = @"Local\$R3E";
    private const int MmfViewSize = 39320;
    /// <summary>
    /// Used as the sample rate for both the smoothing and the algorithms.
    /// </summary>
    private const double GameFrequency = 360;
    /// <summary>
    /// Milliseconds per physics step; multiplied by the step count to get each sample's elapsed
    /// time.
    /// </summary>
    private const double GamePhysicsPeriodMs = 2.5;
    private const double HeaveBoost = 1;

    /// <summary>
    /// MotionDataEventArgs Handler
    /// </summary>
    public event EventHandler<MotionDataEventArgs>? Data;

    /// <summary>
    /// Algorithms (to enable diagnostics)
    /// </summary>
    public IDictionary<string, IAlgorithm> Algorithms { get; set; }

    /// <summary>
    /// Smoothing routine used in motion algorithms
    /// </summary>
    private MotionSmoothing MotionSmoothing { get; set; }

    /// <summary>
    /// Shared motion algorithms
    /// </summary>
    private MotionAlgorithms MotionAlgorithms { get; set; }

    /// <summary>
    /// ctor
    /// </summary>
    public R3E(PlatformSettings settings) : base(MmfName, MmfViewSize)
    {
            // Changes the caller's settings object in place; these values are written before
            // MotionSmoothing and MotionAlgorithms are created from the same settings.
            settings.MotionSettings.SampleRateHz = GameFrequency;
            // Slots 0 and 1 get a zero user value and a 1000 to 2000 ms range; slots 2 to 7 only
            // get their ranges changed.
            settings.SmoothingSettings.Values[0].UserValue = 0.0f;
            settings.SmoothingSettings.Values[0].MinValueMs = 1000;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000;
            settings.SmoothingSettings.Values[1].UserValue = 0.0f;
            settings.SmoothingSettings.Values[1].MinValueMs = 1000;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000;
            settings.SmoothingSettings.Values[2].MinValueMs = 0;
            settings.SmoothingSettings.Values[2].MaxValueMs = 300;
            settings.SmoothingSettings.Values[3].MinValueMs = 0;
            settings.SmoothingSettings.Values[3].MaxValueMs = 150;
            settings.SmoothingSettings.Values[4].MinValueMs = 0;
            settings.SmoothingSettings.Values[4].MaxValueMs = 300;
            settings.SmoothingSettings.Values[5].MinValueMs = 0;
            settings.SmoothingSettings.Values[5].MaxValueMs = 300;
            settings.SmoothingSettings.Values[6].MinValueMs = 0;
            settings.SmoothingSettings.Values[6].MaxValueMs = 300;
            settings.SmoothingSettings.Values[7].MinValueMs = 0;
            settings.SmoothingSettings.Values[7].MaxValueMs = 300;

            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);

            // Exposes both algorithm objects by name so diagnostics can reach them.
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                { "MotionAlgorithms", MotionAlgorithms },
                { "RunningAverages", MotionSmoothing.RunningAverages }
            };

            _motionData = new MotionDataEventArgs(1);
            Publish = settings.PublishDiagnostics;
        }

        /// <inheritdoc />
        public override void Start()
        {
            base.Start();
        }

        /// <inheritdoc />
        public override void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            base.Stop();
            // The algorithms are shut down only after the base reader has been stopped.
            MotionAlgorithms.Shutdown();
            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Calculates motion based on the buffer and invokes the Data event <see cref="Data"/>
        /// </summary>
        /// <param name="buffer">Raw data from R3E shared memory</param>
        /// <param name="idIncrement">Number of physics steps since the previous sample</param>
        protected override void AddMotionData(byte[] buffer, int idIncrement)
        {
            // For example, 3 physics steps give 3 × 2.5 = 7.5 ms.
            double deltaMs = idIncrement * GamePhysicsPeriodMs;
            float fltSpeedMps = BitConverter.ToSingle(buffer, 1336);
            // Surge and sway accelerations are negated before use, while vertical acceleration
            // keeps its sign.
            double surgeAcceleration = -BitConverter.ToDouble(buffer, 160);
            double swayAcceleration = -BitConverter.ToDouble(buffer, 144);
            double vert_A = BitConverter.ToDouble(buffer, 152) * HeaveBoost;
            double ori_pitch = BitConverter.ToDouble(buffer, 168);
            double ori_roll = BitConverter.ToDouble(buffer, 184);
            // Converts radians per second to revolutions per minute; for example, 100 becomes 100
            // × 60 / 2π, about 955.
            double rpm_speed = BitConverter.ToSingle(buffer, 1340) * 60f / (2 * Math.PI);
            int gear = BitConverter.ToInt32(buffer, 1352);

            // All inputs must be added before Calculate, which works on them and fills the output
            // properties read below.
            MotionAlgorithms.AddPitchRollRadians(ori_pitch,ori_roll);
            MotionAlgorithms.AddSurgeSwayAccSI(surgeAcceleration, swayAcceleration);
            MotionAlgorithms.AddHeaveAccSI(vert_A);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(fltSpeedMps);
            MotionAlgorithms.Calculate(deltaMs, IsFirstMotionData);

            // The cast to ushort drops the fraction, so 7.5 ms is passed as 7.
            _motionData.SetData((ushort)deltaMs, MotionAlgorithms.Heave, MotionAlgorithms.Pitch, MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, rpm_speed, 0, 0);
            _motionData.AddRoadVibrations(0, MotionAlgorithms.RoadVibrations);
            PublishDataAndMeasureTime(_motionData, idIncrement);

            // Raised after PublishDataAndMeasureTime and only when at least one handler is
            // attached.
            Data?.Invoke(this, _motionData);
        }

        protected override int GetId(byte[] buffer)
        {
            // The sample id is the 32-bit integer stored at byte offset 36 of the buffer.
            return BitConverter.ToInt32(buffer, 36);
        }
}
