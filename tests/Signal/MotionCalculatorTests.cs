using System;
using Motion.Signal.AlgorithmsWrapper;

namespace Tests.Signal
{
    /// <summary>
    /// The motion rules of the native library (MotionSignalAlgorithms), through the wrapper's
    /// MotionCalculator as MotionAlgorithms calls it.
    /// </summary>
    [Collection(SignalCollection.Name)]
    public class MotionCalculatorTests
    {
        /// <summary>
        /// Pitch max 10 at 50 percent (range 5): component 0 uses all of it, reaching its knee of 2.5
        /// at an input of 2.5 (soft) and the range at 3.75 (hard), so slope 1 and then 2; component
        /// 1 has 40 percent (range 2). Roll max 20 and heave max 4 at 100 percent with unit slopes.
        /// </summary>
        private static MotionCalculator Open(double intensity = 10)
        {
            var calculator = new MotionCalculator(3, 50, 100, 100, 100, 100, intensity);
            calculator.AddMotion(0, 2, 10, new double[] { 100, 40 }, new double[] { 3.75, 2 }, new double[] { 2.5, 2 }, new double[] { 50, 100 });
            calculator.AddMotion(1, 2, 20, new double[] { 100, 100 }, new double[] { 20, 20 }, new double[] { 20, 20 }, new double[] { 100, 100 });
            calculator.AddMotion(2, 2, 4, new double[] { 100, 100 }, new double[] { 4, 4 }, new double[] { 4, 4 }, new double[] { 100, 100 });
            return calculator;
        }

        private static double[] Run(MotionCalculator calculator, int biasMode, double[] pitch, double[] roll = null, double heave = 0)
        {
            calculator.Calculate(biasMode, pitch, roll ?? new double[3], new[] { heave, 0 }, 3);
            return new[] { calculator.Pitch, calculator.Roll, calculator.Heave };
        }

        [Fact]
        public void ComponentsFollowSoftThenHardSlopeWithinTheirRangeAndTheAxisRange()
        {
            var calculator = Open();

            Assert.Equal(1, Run(calculator, 2, new double[] { 1, 0, 0 })[0], 6);
            Assert.Equal(2.5 + 0.5 * 2, Run(calculator, 2, new double[] { 3, 0, 0 })[0], 6);
            Assert.Equal(5, Run(calculator, 2, new double[] { 10, 0, 0 })[0], 6);
            Assert.Equal(-2, Run(calculator, 2, new double[] { 0, -5, 0 })[0], 6);
            // 3.5 + 2 is over the axis range of 5.
            Assert.Equal(5, Run(calculator, 2, new double[] { 3, 5, 0 })[0], 6);
            calculator.Shutdown();
        }

        [Fact]
        public void BiasModeZeroRestsOneMovesOnlyTheBiasComponentsTwoMovesAll()
        {
            var calculator = Open();
            double[] pitch = { 1, 0.5, 0 };
            double[] roll = { 1, 0.5, 0 };

            Assert.Equal(new double[] { 0, 0, 0 }, Run(calculator, 0, pitch, roll, 1));
            Assert.Equal(new[] { 0.5, 0.5, 0 }, Run(calculator, 1, pitch, roll, 1));
            Assert.Equal(new[] { 1.5, 1.5, 1 }, Run(calculator, 2, pitch, roll, 1));
            calculator.Shutdown();
        }

        [Fact]
        public void ChangedPercentagesAndGlobalIntensityScaleTheResult()
        {
            var calculator = Open();

            // Half of max pitch (5 of 10) and half of max roll (10 of 20) need all the travel; a
            // pitch-roll share of 50 percent halves both.
            calculator.ChangeValue(2, 0, 0, 0, 50);
            var result = Run(calculator, 2, new double[] { 10, 0, 0 }, new double[] { 10, 0, 0 });
            Assert.Equal(2.5, result[0], 6);
            Assert.Equal(5, result[1], 6);

            // Calibration cell: component 0 of pitch down to 20 percent of the range 5.
            calculator.ChangeValue(4, 0, 0, 0, 20);
            Assert.Equal(1, Run(calculator, 2, new double[] { 10, 0, 0 })[0], 6);

            // Platform pitch percent up to 100 doubles the axis and so the component range.
            calculator.ChangeValue(0, 0, 0, 0, 100);
            Assert.Equal(2, Run(calculator, 2, new double[] { 10, 0, 0 })[0], 6);

            calculator.GlobalIntensity = 5;
            Assert.Equal(1, Run(calculator, 2, new double[] { 10, 0, 0 })[0], 6);
            calculator.Shutdown();
        }

        [Fact]
        public void VibrationsTakeTheStrongerBandCalibratedAboveItsMinimum()
        {
            var calculator = Open();
            double[] same = { 0.05, 0.05, 0.05 };
            double[] slope = { 1000, 1000, 1000 };
            calculator.InitializeVibrations(same, same, new double[3], new double[3], slope, slope, 200);

            // Channel 0 carries a 40 Hz road texture, channel 1 a 5 Hz impact swell, at 200 Hz.
            for (int i = 0; i < 200; ++i)
            {
                double t = i * 0.005;
                calculator.AddDataVibrations(0, 5, Math.Sin(2 * Math.PI * 40 * t));
                calculator.AddDataVibrations(1, 5, Math.Sin(2 * Math.PI * 5 * t));
                calculator.AddDataVibrations(2, 5, 9.81);
            }
            calculator.CalculateRoad();
            short[] road = (short[])calculator.RoadVibrations.Clone();

            Assert.InRange(road[0], 35, 45);
            Assert.InRange(road[1], 500, 1200);
            Assert.InRange(road[2], 3, 7);
            Assert.InRange(road[3], 500, 1200);
            // A steady 1 g on heave is no vibration.
            Assert.Equal(0, road[5]);

            // The offset adds to the road amplitude; a minimum above the peak silences it.
            calculator.SetHighCalibrationVibrations(0, 50, 1000);
            calculator.CalculateRoad();
            Assert.Equal(road[1] + 50, calculator.RoadVibrations[1]);
            calculator.SetAmplitudeMinHighVibrations(0, 10);
            calculator.SetAmplitudeMinMedVibrations(0, 10);
            calculator.CalculateRoad();
            Assert.Equal(new short[] { 0, 0 }, new[] { calculator.RoadVibrations[0], calculator.RoadVibrations[1] });
            calculator.Shutdown();
        }
    }
}
