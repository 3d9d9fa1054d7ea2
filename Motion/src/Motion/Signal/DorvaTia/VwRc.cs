/*
 * Turns each incoming array of vehicle readings into platform motion. The constructor fixes the
 * sample rate at 100 Hz, overrides several smoothing windows in the supplied settings, and builds
 * the smoothing and algorithm objects exposed through Algorithms. Every AddMotionData call times
 * itself against the previous call, maps array slots to pitch, roll, accelerations and speed, and
 * runs MotionAlgorithms.Calculate. It then raises Data with one reused MotionDataEventArgs. Start
 * must run before data arrives so the stopwatch advances; Stop halts the stopwatch and shuts the
 * algorithms down.
 */
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BranelorLogger;

namespace Motion.Signal.DorvaTia
{
    public class VwRc : IMotionSignalImu
    {
        public event EventHandler<MotionDataEventArgs> Data;

        public IDictionary<string, IAlgorithm> Algorithms { get; set; }

        private MotionSmoothing MotionSmoothing { get; set; }

        private MotionAlgorithms MotionAlgorithms { get; set; }

        private readonly MotionDataEventArgs _motionData;

        private bool _isFirstMotionData;

        /// <summary>
        /// A gap between calls longer than this sends true as the first-data flag to Calculate.
        /// </summary>
        private const double MotionDataTimeoutMs = 200.0;

        private readonly Stopwatch _stopwatch;

        private double _previousTimeMs;

        /// <summary>
        /// 100 Hz, a nominal 10 ms between samples.
        /// </summary>
        private const double GameFrequency = 100;

        /// <summary>
        /// Used both to size the event data and as the count for the road vibration frequency
        /// boost.
        /// </summary>
        private const int HighFreqDataCount = 3;
        
        /// <summary>
        /// Writes into the caller's settings object, and needs SmoothingSettings.Values to hold at
        /// least eight entries, up to index 7; entry 3 is left untouched.
        /// </summary>
        public VwRc(PlatformSettings settings)
        {
            settings.MotionSettings.SampleRateHz = GameFrequency;

            settings.SmoothingSettings.Values[0].UserValue = 0.0;
            settings.SmoothingSettings.Values[0].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000.0;

            settings.SmoothingSettings.Values[1].UserValue = 0.0;
            settings.SmoothingSettings.Values[1].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000.0;

            settings.SmoothingSettings.Values[2].MinValueMs = 50.0;
            settings.SmoothingSettings.Values[2].MaxValueMs = 350.0;

            settings.SmoothingSettings.Values[4].MinValueMs = 50.0;
            settings.SmoothingSettings.Values[4].MaxValueMs = 350.0;

            settings.SmoothingSettings.Values[5].MinValueMs = 500.0;
            settings.SmoothingSettings.Values[5].MaxValueMs = 1000.0;

            settings.SmoothingSettings.Values[6].MinValueMs = 500.0;
            settings.SmoothingSettings.Values[6].MaxValueMs = 1000.0;

            settings.SmoothingSettings.Values[7].MinValueMs = 50.0;
            settings.SmoothingSettings.Values[7].MaxValueMs = 350.0;

            // Created after the overrides so they are already in place when it receives the
            // settings.
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);

            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);

            // Keys come from nameof, so they are "MotionAlgorithms" and "RunningAverages".
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>()
            {
                {nameof(MotionAlgorithms),MotionAlgorithms},
                {nameof(MotionSmoothing.RunningAverages),MotionSmoothing.RunningAverages}
            };

            _motionData = new MotionDataEventArgs(HighFreqDataCount);

            _isFirstMotionData = true;

            _stopwatch = new Stopwatch();

            _previousTimeMs = 0.0;
        }

        public void Start()
        {
            _stopwatch.Start();
        }

        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping");

            _stopwatch.Stop();

            MotionAlgorithms.Shutdown();

            BranelorLog.Log.Debug("Done");
        }

        public void AddMotionData(double[] data)
        {
            // On the first call this is measured from 0, so it equals the time since Start.
            double deltaTimeMs = _stopwatch.Elapsed.TotalMilliseconds - _previousTimeMs;
            _previousTimeMs = _stopwatch.Elapsed.TotalMilliseconds;

            if (deltaTimeMs > MotionDataTimeoutMs)
            {
                _isFirstMotionData = true;
            }

            // The array needs at least six slots: pitch, roll and vertical acceleration come
            // first, then surge, sway and speed in m/s. Sway has its sign flipped.
            double surgeAccelerationSi = data[3];
            double swayAccelerationSi = -data[4];
            double speedMps = data[5];
            // Subtracting gravity makes a car at rest give a heave near 0.
            double heaveAccelerationSi = data[2] - MotionAlgorithms.StandardGravity;
            double pitchDegrees = data[0];
            double rollDegrees = data[1];

            // The input carries no engine speed, so a fixed 4000 RPM is sent.
            double engineRpm = 4_000.0;

            MotionAlgorithms.AddPitchRollDegrees(pitchDegrees, rollDegrees);
            MotionAlgorithms.AddSurgeSwayAccSI(surgeAccelerationSi, swayAccelerationSi);
            MotionAlgorithms.AddHeaveAccSI(heaveAccelerationSi);
            MotionAlgorithms.AddSpeedMps(speedMps);

            MotionAlgorithms.Calculate(deltaTimeMs, _isFirstMotionData);

            // The cast drops the fractional milliseconds, so 10.7 ms becomes 10.
            _motionData.SetData((ushort)deltaTimeMs, MotionAlgorithms.Heave, MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll, MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, engineRpm, 0.0, 0);

            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);

            // Subscribers receive the same object on every call.
            Data?.Invoke(this, _motionData);

            //Not longer first iteration
            _isFirstMotionData = false;
        }
    }
}
