using System;

namespace Motion.Signal.Common.Algorithms
{
    /// <summary>
    /// Turns pitch and roll into actuator vertical accelerations; each converter keeps its
    /// position in its own running-average stream, and Clear resets both.
    /// </summary>
    public class RoadVibrations
    {
        private enum RvDofs
        {
            Pitch = 0,
            Roll,
            Heave
        }

        /// <summary>
        /// Dividing the summed velocities by this gives the integration step used in
        /// AngularConversion.Calculate.
        /// </summary>
        private const double RunningAverageMs = 2000;

        private readonly RunningAverageSmoothing _angularPositions;
        private readonly double[] _result;
        private readonly AngularConversion _pitch;
        private readonly AngularConversion _roll;

        public RoadVibrations(double gameFrequency, int numberOfDofs)
        {
            // Two seconds of samples at the game rate, e.g. 60 Hz gives a buffer of 120.
            var bufferLength = (int) (2 * gameFrequency);
            // Streams 0 and 1 of this smoothing hold the pitch and roll positions.
            _angularPositions = new RunningAverageSmoothing(numberOfDofs, bufferLength);
            _pitch = new AngularConversion(_angularPositions, (int) RvDofs.Pitch);
            _roll = new AngularConversion(_angularPositions, (int) RvDofs.Roll);
            // Sized by numberOfDofs, so it must be at least 2 for the Pitch and Roll slots; the
            // returned array is reused on every call.
            _result = new double[numberOfDofs];
        }

        public double[] Calculate(double deltaTimeMs, double pitchVelocity, double rollVelocity)
        {
            _result[(int) RvDofs.Pitch] = _pitch.Calculate(deltaTimeMs, pitchVelocity);
            _result[(int) RvDofs.Roll] = _roll.Calculate(deltaTimeMs, rollVelocity);
            return _result;
        }

        public double[] CalculateFromPositions(double deltaTimeMs, double pitchPosition, double rollPosition)
        {
            _result[(int)RvDofs.Pitch] = _pitch.CalculateFromPosition(deltaTimeMs, pitchPosition);
            _result[(int)RvDofs.Roll] = _roll.CalculateFromPosition(deltaTimeMs, rollPosition);
            return _result;
        }

        public void Clear()
        {
            _angularPositions.Clear();
            _pitch.Clear();
            _roll.Clear();
        }

        /// <summary>
        /// Integrates angular velocity into a position, then differentiates the sine of it twice to
        /// get actuator acceleration.
        /// </summary>
        private class AngularConversion
        {
            private double _area;
            private double _result;
            private readonly RunningAverageSmoothing _angularPositions;
            private readonly int _stream;
            /// <summary>
            /// Sine of the angle times this half wheel base gives the actuator displacement; at 1
            /// it drops out of the formula.
            /// </summary>
            private const double HalfHypotenuse = 1; //We assume that the rig half wheel base is 1 meter like in rFactor.

            public AngularConversion(RunningAverageSmoothing angularPositions, int stream)
            {
                // Clear touches only this object's own fields, so it can run before
                // _angularPositions is set.
                Clear();
                _angularPositions = angularPositions;
                _stream = stream;
            }

            public double Position { get; set; }
            public double PrevVelocity { get; set; }
            public double ActuatorPosition { get; set; }
            public double ActuatorPrevPosition { get; set; }
            public double ActuatorVelocity { get; set; }
            public double ActuatorPrevVelocity { get; set; }

            public double Calculate(double deltaTimeMs, double angularVelocity)
            {
                // Trapezoid-like step: previous 1 and current 1 over 20 ms give (1 + 1) * 20 /
                // 2000 = 0.02.
                _area = (PrevVelocity + angularVelocity) * deltaTimeMs / RunningAverageMs;
                // The integrated position is kept in this converter's stream of the buffer.
                Position = _angularPositions.Peek(_stream) + _area;
                // Fills the whole buffer with the new position so Peek returns it exactly.
                _angularPositions.DragTo(_stream, Position);
                // Pushing 0 moves the average off Position by Position divided by the buffer
                // length.
                _angularPositions.Calculate(_stream, 0); // Not related, just update the buffer so Peek(0) give the same value
                PrevVelocity = angularVelocity;
                //Using the triangle formula, the actuator vertical displacement is determine as follow:
                ActuatorPosition = Math.Sin(Position);
                //Actuator veolicty
                ActuatorVelocity = (ActuatorPosition - ActuatorPrevPosition) * 1000 / deltaTimeMs;
                // The first call after Clear compares against 0, so it can produce a large spike;
                // deltaTimeMs of 0 gives infinity or NaN.
                ActuatorPrevPosition = ActuatorPosition;
                // Actuator Acceleration
                _result = (ActuatorVelocity - ActuatorPrevVelocity) * 1000 / deltaTimeMs;
                ActuatorPrevVelocity = ActuatorVelocity;
                return _result;
            }

            /// <summary>
            /// Skips integration; the caller supplies the angle directly, and the same
            /// divide-by-zero holds for deltaTimeMs.
            /// </summary>
            public double CalculateFromPosition(double deltaTimeMs, double angularPosition)
            {
                //Using the triangle formula, the actuator vertical displacement is determine as follow:
                ActuatorPosition = Math.Sin(angularPosition);
                //Actuator veolicty
                ActuatorVelocity = (ActuatorPosition - ActuatorPrevPosition) * 1000 / deltaTimeMs;
                ActuatorPrevPosition = ActuatorPosition;
                // Actuator Acceleration
                _result = (ActuatorVelocity - ActuatorPrevVelocity) * 1000 / deltaTimeMs;
                ActuatorPrevVelocity = ActuatorVelocity;
                return _result;
            }

            public void Clear()
            {
                _area = 0;
                _result = 0;
                Position = 0;
                PrevVelocity = 0;
                ActuatorPosition = 0;
                ActuatorPrevPosition = 0;
                ActuatorVelocity = 0;
                ActuatorPrevVelocity = 0;
            }
        }
    }
}
