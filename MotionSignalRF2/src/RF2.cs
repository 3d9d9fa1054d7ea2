/*
 * Reads a 56-byte shared-memory view of game telemetry and turns each buffer into platform motion
 * data. The constructor fixes the sample rate at 100 Hz, narrows the smoothing ranges, and wires
 * the smoothing into the motion algorithms. Start forwards plugin status and loads the plugin
 * before base.Start; Stop undoes this and then shuts the algorithms down. AddMotionData decodes
 * fields by byte offset, feeds them to MotionAlgorithms, runs Calculate, fills one reused event
 * args object, publishes it and raises Data.
 */
global using BranelorLogger;
using System;
using System.Collections.Generic;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.Plugins;



namespace Motion.Signal.RF2
{
    public class RF2 : Common.DataStream.MemoryMappedMotion, Common.IMotionSignal, IPlugin
    {
        readonly Common.MotionDataEventArgs _motionData;
        readonly PluginLoader _pluginLoader;
        private const string MmfName = @"Local\sigmarfactor2";
        /// <summary>
        /// The last field read is the gear int at offset 52, so 52 + 4 = 56 bytes covers every
        /// decoded field.
        /// </summary>
        private const int MmfViewSize = 56;
        private const double GameFrequency = 100;
        /// <summary>
        /// Equals 1000 / GameFrequency. An idIncrement of 3 gives 3 * 10 = 30 ms.
        /// </summary>
        private const double PeriodMs = 10;
        private const int HighFreqDataCount = 3;
        public event EventHandler<Common.MotionDataEventArgs> Data;
        public event EventHandler<PluginStatusEventArgs> PluginStatus;
        public IDictionary<string,IAlgorithm> Algorithms { get; set; }
        Common.Algorithms.MotionSmoothing MotionSmoothing { get; set; }
        Common.Algorithms.MotionAlgorithms MotionAlgorithms { get; set; }

        public RF2(Common.PlatformSettings settings)
          : base(MmfName, MmfViewSize)
        {
            // Overrides whatever rate the settings carried, so the smoothing and algorithms built
            // below work at 100 Hz.
            settings.MotionSettings.SampleRateHz = GameFrequency;

            // fast gear change
            settings.SmoothingSettings.Values[0].UserValue = 0;
            settings.SmoothingSettings.Values[0].MinValueMs = 1000;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000;
            settings.SmoothingSettings.Values[1].UserValue = 0;
            settings.SmoothingSettings.Values[1].MinValueMs = 1000;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000;
            // minimize tyre vibrations delay
            settings.SmoothingSettings.Values[2].MinValueMs = 0;
            settings.SmoothingSettings.Values[2].MaxValueMs = 300;
            settings.SmoothingSettings.Values[3].MinValueMs = 0;
            settings.SmoothingSettings.Values[3].MaxValueMs = 150;

            // maximize pitch/roll filter
            settings.SmoothingSettings.Values[4].MinValueMs = 0;
            settings.SmoothingSettings.Values[4].MaxValueMs = 300;
            settings.SmoothingSettings.Values[5].MinValueMs = 0;
            settings.SmoothingSettings.Values[5].MaxValueMs = 300;
            settings.SmoothingSettings.Values[6].MinValueMs = 0;
            settings.SmoothingSettings.Values[6].MaxValueMs = 300;
            settings.SmoothingSettings.Values[7].MinValueMs = 0;
            settings.SmoothingSettings.Values[7].MaxValueMs = 300;
            // Built after the overrides above, so it is passed the adjusted smoothing values.
            MotionSmoothing = new(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new(settings, MotionSmoothing, GameFrequency, 0);
            // Exposes the algorithms and the running averages under their names, so their
            // parameters can be reached through Algorithms.
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm> 
                    { 
                        {nameof(MotionAlgorithms), MotionAlgorithms}, 
                        {nameof(MotionSmoothing.RunningAverages), MotionSmoothing.RunningAverages} 
                    };
            // A single instance sized for three high-frequency samples. It is refilled and raised
            // on every call, so a subscriber that keeps it sees it change on the next sample.
            _motionData = new(HighFreqDataCount);
            Publish = settings.PublishDiagnostics;
            _pluginLoader = new Common.Plugins.RF2Loader();            
        }

        void OnPluginStatus(object? sender, PluginStatusEventArgs e) => PluginStatus?.Invoke(this, e);
        public override void Start()
        {
            BranelorLog.Log.Debug("Starting");
            // Subscribing before the load lets status raised while waiting for the game reach
            // PluginStatus.
            _pluginLoader.Status += OnPluginStatus;
            _pluginLoader.LoadWithWaitingForGame();
            base.Start();
            BranelorLog.Log.Debug("Done");

        }
        public override void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            _pluginLoader.StopWaiting();
            _pluginLoader.Status -= OnPluginStatus;
            base.Stop();
            // Runs after base.Stop, once the base class has been told to stop.
            MotionAlgorithms.Shutdown();
            BranelorLog.Log.Debug("Done");
        }


        protected override void AddMotionData(byte[] buffer, int idIncrement)
        {
            // The increment counts 10 ms periods, so the calculation receives the elapsed time in
            // milliseconds.
            var timeMs = idIncrement * PeriodMs;
            var speedMeterPerSecond = BitConverter.ToSingle(buffer, 48);
            // Surge, sway and roll have their signs inverted, while heave and pitch are passed
            // through unchanged.
            var localAccelerationZMeterPerSecondSquared = -BitConverter.ToSingle(buffer, 16);
            var localAccelerationXMeterPerSecondSquared = -BitConverter.ToSingle(buffer, 20);
            double verticalAccelerationMeterPerSecondSquared = BitConverter.ToSingle(buffer, 24);
            var pitchRadian = (double)BitConverter.ToSingle(buffer, 8);
            var rollRadian = -(double)BitConverter.ToSingle(buffer, 12);
            var steeringAngleMaxRadians = BitConverter.ToSingle(buffer, 44);
            var gear = BitConverter.ToInt32(buffer, 52);
            MotionAlgorithms.AddPitchRollRadians(pitchRadian, rollRadian);
            MotionAlgorithms.AddSurgeSwayAccSI(localAccelerationZMeterPerSecondSquared, localAccelerationXMeterPerSecondSquared);
            MotionAlgorithms.AddHeaveAccSI(verticalAccelerationMeterPerSecondSquared);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speedMeterPerSecond);            
            // Called only after all of this sample's inputs have been added, so the results below
            // come from this buffer.
            MotionAlgorithms.Calculate(timeMs, IsFirstMotionData);
            // timeMs is cast to ushort. The two trailing arguments are always 0.
            _motionData.SetData((ushort)timeMs, MotionAlgorithms.Heave, MotionAlgorithms.Pitch, MotionAlgorithms.Roll, MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, steeringAngleMaxRadians, 0, 0);
            // Fills the three high-frequency slots from the road vibrations that Calculate
            // produced.
            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);            
            PublishDataAndMeasureTime(_motionData, idIncrement);
            Data?.Invoke(this, _motionData);
        }

        /// <summary>
        /// The sample id is the int in the first four bytes of the buffer.
        /// </summary>
        protected override int GetId(byte[] buffer)
        {
            return BitConverter.ToInt32(buffer, 0);
        }
    }
}
