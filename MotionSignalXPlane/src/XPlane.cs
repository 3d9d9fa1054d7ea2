/*
 * Reads X-Plane motion frames from a shared-memory view, turns them into platform motion values
 * and hands them to subscribers. The constructor forces the sample rate and smoothing ranges onto
 * the caller's settings and builds the smoothing and algorithm objects that every later frame
 * feeds. Start forwards plugin status and waits for the game before the base reader starts, and
 * Stop undoes these steps before shutting the algorithms down. AddMotionData gets a frame buffer
 * with its id step, decodes fixed offsets, runs the algorithms, fills one reused event object and
 * publishes it.
 */
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.Plugins;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;

namespace Motion.Signal.XPlane
{
    public class XPlane : Common.DataStream.MemoryMappedMotion, IMotionSignal, IPlugin
    {
        private readonly MotionDataEventArgs _motionData;
        private readonly PluginLoader _pluginLoader;

        /// <summary>
        /// The last decoded field is a float at offset 56, which ends exactly at byte 60, so the
        /// view size covers every field read.
        /// </summary>
        private const string MmfName = "Local\\sigmaxplane";
        private const int MmfViewSize = 60;
        /// <summary>
        /// This one rate drives the sample rate, the smoothing and the per-frame delta time.
        /// </summary>
        private const double GameFrequency = 100.0;
        /// <summary>
        /// The same count sizes the event args and is passed when road vibrations are added, so the
        /// two stay in step.
        /// </summary>
        private const int HighFreqDataCount = 3;

        public event EventHandler<MotionDataEventArgs> Data;
        public event EventHandler<PluginStatusEventArgs> PluginStatus;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }
        private MotionSmoothing MotionSmoothing { get; set; }
        private MotionAlgorithms MotionAlgorithms { get; set; }

        public XPlane(PlatformSettings settings)
            : base(MmfName, MmfViewSize)
        {
            // These writes change the settings object passed in, so anything else holding it sees
            // the forced values.
            settings.MotionSettings.SampleRateHz = GameFrequency;
            settings.MotionSettings.IsCarHeave = false;

            // Entries 0 and 1 also get their user value cleared; entries 2, 4, 5, 6 and 7 only get
            // new ranges, and entry 3 is left as given.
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

            // Smoothing is built first because the algorithms take it as an argument.
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);

            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                ["MotionAlgorithms"] = MotionAlgorithms,
                ["RunningAverages"] = MotionSmoothing.RunningAverages,
            };

            // One event object is reused for every frame, so subscribers see it overwritten by the
            // next frame.
            _motionData = new MotionDataEventArgs(HighFreqDataCount);
            Publish = settings.PublishDiagnostics;

            _pluginLoader = new XPlaneLoader();
        }

        private void OnPluginStatus(object sender, PluginStatusEventArgs e)
        {
            PluginStatus?.Invoke(this, e);
        }

        public override void Start()
        {
            // Subscribing before loading lets status raised during the wait be forwarded.
            _pluginLoader.Status += OnPluginStatus;

            _pluginLoader.LoadWithWaitingForGame();
            base.Start();
        }

        public override void Stop()
        {
            BranelorLogger.BranelorLog.Log.Debug("Stopping");
            // Waiting ends and status forwarding is removed before the base reader stops; the
            // algorithms are shut down only after that.
            _pluginLoader.StopWaiting();
            _pluginLoader.Status -= OnPluginStatus;
            base.Stop();
            MotionAlgorithms.Shutdown();
            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        protected override void AddMotionData(byte[] buffer, int idIncrement)
        {
            // The frame's delta time counts the id steps at the game rate: 2 steps at 100 Hz give
            // 20 ms.
            double time = idIncrement * 1000.0 / GameFrequency;
            
            // Each field is a float at a fixed byte offset; roll's sign is flipped.
            float groundSpeedMps = BitConverter.ToSingle(buffer, 56);
            double pitch = BitConverter.ToSingle(buffer, 8);
            double roll = -BitConverter.ToSingle(buffer, 12);
            double accZLocal = BitConverter.ToSingle(buffer, 28);
            double accZFric = BitConverter.ToSingle(buffer, 32);
            // Gravity is taken off the summed vertical accelerations: if they add up to exactly
            // StandardGravity, the heave input is zero.
            double accZ = accZLocal + accZFric - MotionAlgorithms.StandardGravity;
            // The 1.33333 factor scales 0.3 to about 0.4.
            double vibrations = BitConverter.ToSingle(buffer, 36) * 1.33333;

            // Inputs must be added before Calculate, which also uses the time step and whether
            // this is the first frame.
            MotionAlgorithms.AddPitchRollDegrees(pitch, roll);
            MotionAlgorithms.AddHeaveAccSI(accZ);
            MotionAlgorithms.AddSpeedMps(groundSpeedMps);
            MotionAlgorithms.Calculate(time, IsFirstMotionData);

            // Flight heave is the heave converted from metres to inches.
            _motionData.SetData((ushort)time,
                                MotionAlgorithms.FlightHeave,
                                MotionAlgorithms.Pitch,
                                MotionAlgorithms.Roll,
                                MotionAlgorithms.PitchBias,
                                MotionAlgorithms.RollBias,
                                vibrations,
                                0,
                                0);

            // Road vibrations go in after SetData, on the same object that is then published and
            // raised.
            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);

            PublishDataAndMeasureTime(_motionData, idIncrement);
            Data?.Invoke(this, _motionData);
        }

        protected override int GetId(byte[] buffer)
        {
            // The id occupies bytes 0 to 3, ahead of every decoded field.
            return BitConverter.ToInt32(buffer, 0);
        }
    }
}
