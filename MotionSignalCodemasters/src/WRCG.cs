/*
 * Turns each UDP packet into motion outputs by reading floats at fixed byte offsets. From those it
 * derives surge, sway and heave accelerations and pitch and roll angles, and passes them to
 * MotionAlgorithms. AddMotionData must call the Add methods before Calculate, and read Heave,
 * Pitch, Roll and the biases only afterwards. Previous velocities and the previous jerk are kept
 * between packets for finite differences and integration, and IsFirstMotionData seeds them on the
 * first packet. The results are written into one reused MotionDataEventArgs, which is published
 * and then passed to Data subscribers.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;
using BranelorLogger;
namespace Motion.Signal.Codemasters
{
    public class WRCG : UdpMotion, IMotionSignal
    {
        public event EventHandler<MotionDataEventArgs>? Data;

        /// <summary>
        /// The same instance is refilled for every packet, so a subscriber that keeps it sees it
        /// overwritten by the next one.
        /// </summary>
        private readonly MotionDataEventArgs _motionData;
        public IDictionary<string, IAlgorithm> Algorithms { get; set; }

        private MotionSmoothing MotionSmoothing { get; set; }
        private MotionAlgorithms MotionAlgorithms { get; set; }
        /// <summary>
        /// Three channels, sized by HighFreqDataCount: 0 and 1 smooth the X and Y accelerations,
        /// and 2 smooths the lateral projection.
        /// </summary>
        private readonly RunningAverageSmoothing _swaySmoothing;
        
        /// <summary>
        /// These hold the previous packet's values for the finite differences and the jerk
        /// integration; the first packet overwrites the velocity fields so its first difference is
        /// zero.
        /// </summary>
        private double _prevHeaveVelocity;
        private double _prevVelocityX;
        private double _prevVelocityY;
        private double _previousJerk;
        
        private const int HighFreqDataCount = 3;
        private const double GameFrequency = 60.0;
        /// <summary>
        /// Applied both before and after smoothing channel 2, so the lateral output carries 1.667 ×
        /// 1.667 ≈ 2.78 times the projected acceleration.
        /// </summary>
        private const double SwayBoostFactor = 1.667;
        private const double SwaySmoothingMs = 150.0;
        private const double RadiansToDegreesFactor = 180.0 / Math.PI;
        /// <summary>
        /// Feet per second to metres per second, applied to the three velocity fields and the heave
        /// velocity.
        /// </summary>
        private const double FpsToMps = 0.3048000097536;
        
        /// <summary>
        /// Needs a non-empty UdpPort list and at least eight smoothing entries, otherwise the
        /// indexing throws.
        /// </summary>
        public WRCG(PlatformSettings settings) : base(settings.UdpPort[0])
        {
            // The settings object is changed here before MotionSmoothing and MotionAlgorithms are
            // built from it, so its rate and ranges are the ones they receive.
            settings.MotionSettings.SampleRateHz = GameFrequency;
            
            settings.SmoothingSettings.Values[0].UserValue = 0.0;
            settings.SmoothingSettings.Values[0].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[0].MaxValueMs = 2000.0;
            
            settings.SmoothingSettings.Values[1].UserValue = 0.0;
            settings.SmoothingSettings.Values[1].MinValueMs = 1000.0;
            settings.SmoothingSettings.Values[1].MaxValueMs = 2000.0;
            
            settings.SmoothingSettings.Values[2].MinValueMs = 125.0;
            settings.SmoothingSettings.Values[2].MaxValueMs = 425.0;
            
            settings.SmoothingSettings.Values[3].MinValueMs = 125.0;
            settings.SmoothingSettings.Values[3].MaxValueMs = 275.0;
            
            settings.SmoothingSettings.Values[4].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[4].MaxValueMs = 300.0;
            
            settings.SmoothingSettings.Values[5].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[5].MaxValueMs = 300.0;
            
            settings.SmoothingSettings.Values[6].MinValueMs = 0.0;
            settings.SmoothingSettings.Values[6].MaxValueMs = 300.0;
            
            settings.SmoothingSettings.Values[7].MinValueMs = 50.0;
            settings.SmoothingSettings.Values[7].MaxValueMs = 300.0;
            
            MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
            MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);
            
            Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
            {
                { "MotionAlgorithms", MotionAlgorithms },
                { "RunningAverages", MotionSmoothing.RunningAverages }
            };
            
            _motionData = new MotionDataEventArgs(HighFreqDataCount);
            Publish = settings.PublishDiagnostics;
            
            const int SmoothingLevels = 9;
            _swaySmoothing = new RunningAverageSmoothing(HighFreqDataCount, SmoothingLevels);
        }
        
        public override void Start()
        {
            BranelorLog.Log.Debug("Starting");
            base.Start();
            BranelorLog.Log.Debug("Done");
        }
        
        public override void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            // The base receiver is stopped before the algorithms are shut down.
            base.Stop();
            MotionAlgorithms.Shutdown();
            BranelorLog.Log.Debug("Done");
        }
        
        /// <summary>
        /// Returns the direction of (x, y) in degrees within (-180, 180], using asin plus a
        /// quadrant correction. For example, (-1, 1) gives asin(0.707) = 45, which becomes 135, and
        /// (-1, -1) gives -45, which becomes -135.
        /// </summary>
        private static double CalculateAngle(double componentX, double componentY, double magnitude)
        {
            if (Math.Abs(magnitude) < double.Epsilon)
            {
                return 0.0;
            }
            
            var angle = Math.Asin(componentY / magnitude) * RadiansToDegreesFactor;
            
            if (componentX >= 0)
                return angle;
                
            return componentY >= 0 
                ? 180.0 - angle 
                : -180.0 - angle;
        }
        
        protected override void AddMotionData(byte[] buffer, float deltaTimeMs)
        {
            // Surge is the negated float at offset 140, and speed at offset 28 is passed on
            // unconverted as metres per second.
            double speed = BitConverter.ToSingle(buffer, 28);
            double surgeAcceleration = -BitConverter.ToSingle(buffer, 140);
            double swayJerk = BitConverter.ToSingle(buffer, 136);
            
            double velocityX = BitConverter.ToSingle(buffer, 32) * FpsToMps;
            double velocityY = BitConverter.ToSingle(buffer, 36) * FpsToMps;
            double velocityMagnitude = Math.Sqrt(velocityX * velocityX + velocityY * velocityY);
            double velocityAngle = CalculateAngle(velocityX, velocityY, velocityMagnitude);
            if (IsFirstMotionData)
            {
                _prevVelocityX = velocityX;
                _prevVelocityY = velocityY;
            }
            
            // This is a finite difference scaled to per second. A change of 0.5 m/s over 16.67 ms
            // gives 0.5 / 16.67 × 1000 ≈ 30 m/s².
            double accelerationX = (velocityX - _prevVelocityX) / deltaTimeMs * 1000.0;
            accelerationX = _swaySmoothing.Calculate(0, accelerationX, IsFirstMotionData);
            
            double accelerationY = (velocityY - _prevVelocityY) / deltaTimeMs * 1000.0;
            accelerationY = _swaySmoothing.Calculate(1, accelerationY, IsFirstMotionData);
            
            double accelerationMagnitude = Math.Sqrt(accelerationX * accelerationX + accelerationY * accelerationY);
            double accelerationAngle = CalculateAngle(accelerationX, accelerationY, accelerationMagnitude);
            
            // The direction 90 degrees off travel; the cosine of the angle between it and the
            // acceleration projects the acceleration onto that sideways axis.
            double projectedAngle = velocityAngle - 90.0;
            double angleDifference = (accelerationAngle - projectedAngle) / RadiansToDegreesFactor;
            double projectedMagnitude = accelerationMagnitude * Math.Cos(angleDifference) * SwayBoostFactor;
            
            _prevVelocityX = velocityX;
            _prevVelocityY = velocityY;
            
            // Trapezoidal integration of jerk over the frame, (j + previous) / 2 × dt / 1000. The
            // sum of Peek(2) and this is passed to DragTo before the new sample is averaged into
            // channel 2.
            double jerkIntegral = (swayJerk + _previousJerk) * deltaTimeMs / 2000.0;
            double smoothedSway = _swaySmoothing.Peek(2);
            _swaySmoothing.DragTo(2, smoothedSway + jerkIntegral);
            projectedMagnitude = _swaySmoothing.Calculate(2, projectedMagnitude, IsFirstMotionData) * SwayBoostFactor;
            _previousJerk = swayJerk;
            
            double rawHeaveVelocity = BitConverter.ToSingle(buffer, 40) * FpsToMps;
            if (IsFirstMotionData)
            {
                _prevHeaveVelocity = rawHeaveVelocity;
            }
            // Heave is an unsmoothed finite difference of vertical velocity, computed like the X
            // and Y accelerations.
            double heaveAcceleration = (rawHeaveVelocity - _prevHeaveVelocity) / deltaTimeMs * 1000.0;
            _prevHeaveVelocity = rawHeaveVelocity;
            
            float wheelX = BitConverter.ToSingle(buffer, 56);
            float wheelY = BitConverter.ToSingle(buffer, 60);
            float wheelZ = BitConverter.ToSingle(buffer, 64);
            double wheelMagnitude = Math.Sqrt(wheelX * wheelX + wheelY * wheelY + wheelZ * wheelZ);
            // Pitch and roll come from the Z share of a direction vector each. An all-zero
            // vector gives an angle of 0 rather than dividing by a zero magnitude.
            double pitch = wheelMagnitude < double.Epsilon ? 0.0 : -Math.Asin(wheelZ / wheelMagnitude);
            
            float bodyX = BitConverter.ToSingle(buffer, 44);
            float bodyY = BitConverter.ToSingle(buffer, 48);
            float bodyZ = BitConverter.ToSingle(buffer, 52);
            double bodyMagnitude = Math.Sqrt(bodyX * bodyX + bodyY * bodyY + bodyZ * bodyZ);
            double roll = bodyMagnitude < double.Epsilon ? 0.0 : -Math.Asin(bodyZ / bodyMagnitude);
            
            // The gear arrives as a float and is truncated toward zero.
            int gear = (int)BitConverter.ToSingle(buffer, 132);
            // The float at offset 148 is multiplied by 10 and passed to SetData.
            float speedKph = BitConverter.ToSingle(buffer, 148) * 10.0f;
            
            MotionAlgorithms.AddPitchRollRadians(pitch, roll);
            MotionAlgorithms.AddSurgeSwayAccSI(surgeAcceleration, projectedMagnitude);
            MotionAlgorithms.AddHeaveAccSI(heaveAcceleration);
            MotionAlgorithms.AddGear(gear);
            MotionAlgorithms.AddSpeedMps(speed);
            MotionAlgorithms.Calculate(deltaTimeMs, IsFirstMotionData);
            
            // Fractional milliseconds are dropped by the ushort cast, and the last two slots are
            // passed as zero.
            _motionData.SetData(
                (ushort)deltaTimeMs,
                MotionAlgorithms.Heave,
                MotionAlgorithms.Pitch,
                MotionAlgorithms.Roll,
                MotionAlgorithms.PitchBias,
                MotionAlgorithms.RollBias,
                speedKph,
                0,
                0
            );
            
            _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);
            
            PublishDataAndMeasureTime(_motionData, 1);
            // Subscribers are called only after the data has been published.
            Data?.Invoke(this, _motionData);
        }
        
        protected override float GetElapsedTime(byte[] buffer)
        {
            // The leading float is multiplied by 1000, turning a value in seconds into
            // milliseconds.
            return BitConverter.ToSingle(buffer, 0) * 1000.0f;
        }
    }
}
