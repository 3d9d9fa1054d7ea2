/*
 * Reads a 56-byte shared-memory block, turns each new packet into pitch, roll, heave, speed and
 * vibration inputs, and runs them through a smoothing and motion-algorithm pipeline at a fixed 70
 * Hz. The constructor first rewrites the caller's platform settings and only then builds the
 * smoothing and algorithm objects, so those objects receive the adjusted values. Start subscribes
 * to loader status and starts the loader before the base reader starts. Stop undoes these steps in
 * reverse and shuts the algorithms down last. Each packet's id increment becomes its timestamp,
 * and the packed result is published and then raised through the Data event.
 */
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using Motion.Signal.Common.Plugins;

using System;
using System.Collections.Generic;

namespace Motion.Signal.DCS
{
    public class DCS : MemoryMappedMotion, IMotionSignal, IPlugin
    {
        private readonly MotionDataEventArgs _motionData;
        private readonly PluginLoader _pluginLoader;

        private const string MmfName = @"Local\sigmadcs";
        /// <summary>
        /// Matches the fields read below: the last one, speed at offset 52, is a 4-byte float
        /// ending exactly at byte 56.
        /// </summary>
        private const int MmfViewSize = 56;
        /// <summary>
        /// Used both as the sample rate written into the settings and to convert id increments into
        /// milliseconds.
        /// </summary>
        private const double GameFrequency = 70.0;
        /// <summary>
        /// Sizes the high-frequency part of the event args and is passed again when road vibrations
        /// are added, so both uses stay equal.
        /// </summary>
        private const int HighFreqDataCount = 3;

        public event EventHandler<MotionDataEventArgs>? Data;

        public event EventHandler<PluginStatusEventArgs>? PluginStatus;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }
        private MotionSmoothing MotionSmoothing { get; set; }
        private MotionAlgorithms MotionAlgorithms { get; set; }

        public DCS(PlatformSettings settings) : base(MmfName, MmfViewSize)
        {
            // Writes into the caller's settings object, so these overrides remain visible to
            // anyone else holding it.
            settings.MotionSettings.SampleRateHz = GameFrequency;
            settings.MotionSettings.IsCarHeave = false;

            // All smoothing limits must be set before MotionSmoothing is built below, because it
            // is given this same settings object.
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasPitch].UserValue = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasPitch].MinValueMs = 500.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasPitch].MaxValueMs = 2000.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasRoll].UserValue = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasRoll].MinValueMs = 500.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.BiasRoll].MaxValueMs = 2000.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToPitch].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToPitch].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToShift].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SurgeToShift].MaxValueMs = 150.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SwayToRoll].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.SwayToRoll].MaxValueMs = 300.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentPitch].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentPitch].MaxValueMs = 1000.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentRoll].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.EnvironmentRoll].MaxValueMs = 1000.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.Heave].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[(int)SmoothingIndex.Heave].MaxValueMs = 300.0;

            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);
            // Exposes the two parameter sets by name so they can be looked up as IAlgorithm
            // instances.
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>()
            {
                {nameof(MotionAlgorithms), MotionAlgorithms },
                {nameof(MotionSmoothing.RunningAverages), MotionSmoothing.RunningAverages  }
            };

            // A single args instance is reused for every packet, so each new packet overwrites
            // what subscribers received before.
            _motionData = new MotionDataEventArgs(HighFreqDataCount);
            Publish = settings.PublishDiagnostics;
            _pluginLoader = new DCSLoader();
        }

        /// <summary>
        /// Re-raises loader status with this object as the sender.
        /// </summary>
        private void OnPluginStatus(object? sender, PluginStatusEventArgs e)
        {
            PluginStatus?.Invoke(this, e);
        }

        public override void Start()
        {
            _pluginLoader.Status += OnPluginStatus;
            // Loading starts without waiting for the game, before base.Start begins reading.
            _pluginLoader.LoadNoWaitingForGame();
            base.Start();
        }

        public override void Stop()
        {
            BranelorLogger.BranelorLog.Log.Debug("Stopping");
            _pluginLoader.Status -= OnPluginStatus;
            base.Stop();
            // Algorithms are shut down only after the base reader has been stopped.
            MotionAlgorithms.Shutdown();
            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        protected override void AddMotionData(byte[] buffer, int idIncrement)
        {
            // Example: an increment of 7 gives 7 * 1000 / 70 = 100 ms.
            double timeStampMs = idIncrement * 1000.0 / GameFrequency;
            float speedInMetersPerSecond = BitConverter.ToSingle(buffer, 52);
            // Subtracting 1.0 makes a reading of 1.0 produce zero heave input.
            double gForceZ = BitConverter.ToSingle(buffer, 28) - 1.0;
            double pitchRad = BitConverter.ToSingle(buffer, 8);// Radians
            double rollRad = -BitConverter.ToSingle(buffer, 12);// Radians, sign must be changed so positive roll (right) is to the right

            // Roadvibrations
            double vibrations = BitConverter.ToSingle(buffer, 32) * 1.33333;

            // Add parameters and data
            MotionAlgorithms.AddPitchRollRadians(pitchRad, rollRad);
            // Pitch, roll, heave and speed must all be added before Calculate so that one step
            // uses the whole packet.
            MotionAlgorithms.AddHeaveGForce(gForceZ);
            MotionAlgorithms.AddSpeedMps(speedInMetersPerSecond);

            // Calculate
            MotionAlgorithms.Calculate(timeStampMs, IsFirstMotionData);

            // Pack up
            _motionData.SetData((ushort)timeStampMs,
                MotionAlgorithms.FlightHeave, MotionAlgorithms.Pitch, MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, vibrations, 0.0, 0);
            // Adds the smoothed road vibrations from the algorithms, on top of the raw vibration
            // value packed above.
            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);

            // Publish and signal any waiting clients
            PublishDataAndMeasureTime(_motionData, idIncrement);
            // Raised after publishing, with the same reused args instance.
            Data?.Invoke(this, _motionData);
        }

        /// <summary>
        /// The id is the 32-bit integer at offset 0, read in machine byte order.
        /// </summary>
        protected override int GetId(byte[] buffer)
        {
            // The ID to every new packet must increment by one for each new packet.
            return BitConverter.ToInt32(buffer, 0);
        }
    }
}
