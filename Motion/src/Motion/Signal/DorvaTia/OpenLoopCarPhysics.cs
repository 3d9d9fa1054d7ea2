/*
 * Simulates a simple car on a background thread. Each AddControls call stores the steering and
 * throttle/brake axes and wakes the thread, which measures elapsed time, advances the model and
 * raises Data with one shared PhysicsDataEventArgs. In Standby only engine RPM changes, clamped
 * between 600 and 6000. In Driving the thread computes surge and sway accelerations, integrates
 * speed, picks one of three gears by speed and derives RPM from that gear. Stop needs Start to
 * have run first, because Stop joins the thread that Start creates.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Motion.Signal.DorvaTia
{
    internal class OpenLoopCarPhysics
    {
        //Internals
        private volatile CarState _state;

        //Car
        private const double Mass = 1400.0;

        // Model
        private const double MaxAcceleration = 9.80665;
        /// <summary>
        /// Converts m/s to mph; for example, 10 m/s becomes 22.3694 mph.
        /// </summary>
        private const double MsToMphFactor = 2.23694;

        /// <summary>
        /// Copy of surge set in CalculateAccelerations and read by CalculateSpeed's averaging step;
        /// Restart zeroes it.
        /// </summary>
        private double _previousSurge = 0.0;

        //Cache
        private double _surge;
        private double _sway;
        private double _speedMps;
        private double _rpm;
        private int _gear;
        private double _turningRadius;

        //Data passed to client
        public EventHandler<PhysicsDataEventArgs> Data;

        // Stopwatch
        private readonly Stopwatch _stopWatch;
        /// <summary>
        /// Milliseconds since the previous loop iteration; every rate in the model is scaled by it.
        /// </summary>
        private long _deltaTimeMs;
        private long _previousTimeMs;
        /// <summary>
        /// Held by Restart while it zeroes _previousTimeMs and starts the stopwatch.
        /// </summary>
        private object _timeLocker;

        //Gear speed
        private const double FirstGearMaxAcceleration = 9.80665;
        /// <summary>
        /// 0.6 g and 0.4 g of the 9.80665 m/s² first-gear value, so higher gears pull more weakly.
        /// </summary>
        private const double SecondGearMaxAcceleration = 5.88399;
        private const double ThirdGearMaxAcceleration = 3.92266;
        private const double MaxGear = 3.0;
        /// <summary>
        /// Gear top speeds in m/s; multiplied by MsToMphFactor they come to about 35, 56 and 80
        /// mph, and the third one also caps speed.
        /// </summary>
        private const double FirstGearMaxSpeed = 15.6464;
        private const double SecondGearMaxSpeed = 25.0342;
        private const double ThirdGearMaxSpeed = 35.7632;

        //Engine RPM
        private const double EngineMaxAcceleration = 16000.0;
        private const double EngineDeceleration = 6000.0;
        private const double EngineMaxRpm = 6000.0;
        private const double IdleRpm = 600.0; // This is Rpm
        /// <summary>
        /// Engine-braking deceleration in m/s², scaled by rpm/6000 and divided by the current gear.
        /// </summary>
        private const double EngineBrakingForce = 4.0;

        //Controls
        private volatile int _steeringAxis;
        private volatile int _throttleBrakesAxis;

        //Synchronization
        private readonly object _physicsLocker;
        /// <summary>
        /// Both flags are read and written only while _physicsLocker is held.
        /// </summary>
        private bool _isDataReady;
        private bool _physicsShutdownRequest;

        //Threading
        private Thread _physicsThread;

        //Event
        private PhysicsDataEventArgs _physicsEvent;

        internal OpenLoopCarPhysics()
        {
            _stopWatch = new Stopwatch();

            _timeLocker = new object();

            _physicsEvent = new PhysicsDataEventArgs();

            _physicsLocker = new object();
        }

        #region Public functions

        /// <summary>
        /// Restart runs before the thread exists, so the first tick starts from zeroed state and a
        /// running stopwatch.
        /// </summary>
        internal void Start()
        {
            Restart();

            _physicsShutdownRequest = false;

            _physicsThread = new Thread(PhysicsLoop);
            _physicsThread.Start();
        }

        /// <summary>
        /// The flag is set and pulsed under the lock so that a loop blocked in Monitor.Wait wakes
        /// and exits; Join gives up after 3 seconds.
        /// </summary>
        internal void Stop()
        {
            lock (_physicsLocker)
            {
                _physicsShutdownRequest = true;
                Monitor.Pulse(_physicsLocker);
            }

            _physicsThread.Join(3000);
        }

        /// <summary>
        /// Resets speed, rpm, gear and accelerations. rpm 0 is raised to the 600 idle value on the
        /// next Standby tick.
        /// </summary>
        private void Restart()
        {
            _speedMps = 0;
            _rpm = 0;
            _state = CarState.Standby;

            _gear = 1;

            _surge = 0.0;
            _previousSurge = 0.0;
            _sway = 0.0;

            lock (_timeLocker)
            {
                _previousTimeMs = 0;

                _stopWatch.Start();
            }
        }

        /// <summary>
        /// Switching to Standby resets the whole model; switching to Driving keeps the current
        /// values.
        /// </summary>
        internal void SetState(CarState state)
        {
            _state = state;
            if (state == CarState.Standby)
            {
                Restart();
            }
        }

        /// <summary>
        /// The boolean flag collapses several calls made before the loop runs into one step, which
        /// uses the latest axis values.
        /// </summary>
        internal void AddControls(int steeringAxis, int throttleBrakesAxis)
        {
            _steeringAxis = steeringAxis;
            _throttleBrakesAxis = throttleBrakesAxis;

            lock (_physicsLocker)
            {
                _isDataReady = true;
                Monitor.Pulse(_physicsLocker);
            }
        }

        /// <summary>
        /// Used only in Standby: zero or negative input gives 0, and 32767 gives about 0.5.
        /// </summary>
        private double GetThrottleFactor(int throttleBrakesAxis)
        {
            if (throttleBrakesAxis <= 0)
            {
                return 0;
            }

            return throttleBrakesAxis / 65535.0;
        }

        /// <summary>
        /// Signed factor: positive accelerates and negative brakes, so −65535 gives −1.
        /// </summary>
        private double GetThrottleBrakesFactor(int throttleBrakesAxis)
        {
            return throttleBrakesAxis / 65535.0;
        }

        /// <summary>
        /// Centres the axis on 32767, so axis 0 gives about −1 and 65535 about +1. An exact 0
        /// becomes double.Epsilon so that the 10/steeringFactor step never divides by zero.
        /// </summary>
        private double GetSteeringFactor(int steeringAxis)
        {
            double steeringFactor = (steeringAxis - 32767.0) / 32757.0;
            if (steeringFactor == 0.0)
            {
                steeringFactor = double.Epsilon;
            }

            return steeringFactor;
        }

        #endregion

        #region Physics model

        /// <summary>
        /// Surge is the throttle factor times the gear's peak acceleration, minus engine braking;
        /// for example, gear 1 at full throttle and 3000 rpm gives 9.80665 − 4×0.5/1 = 7.80665
        /// m/s².
        /// </summary>
        private void CalculateAccelerations()
        {
            double throttleBrakesFactor = GetThrottleBrakesFactor(_throttleBrakesAxis);
            if (_gear == 1)
            {
                _surge = throttleBrakesFactor * FirstGearMaxAcceleration;
            }
            else if (_gear == 2)
            {
                _surge = throttleBrakesFactor * SecondGearMaxAcceleration;
            }
            else
            {
                _surge = throttleBrakesFactor * ThirdGearMaxAcceleration;
            }

            if (_rpm == 0)
            {
                _rpm = double.Epsilon;
            }

            _surge -= EngineBrakingForce * (_rpm / EngineMaxRpm) / _gear;

            _previousSurge = _surge;

            double steeringFactor = GetSteeringFactor(_steeringAxis);

            // Full lock gives a radius of about 10 m. At centre, 10/double.Epsilon overflows to
            // infinity, so sway comes out 0.
            _turningRadius = 10 / steeringFactor;

            // Centripetal acceleration v² over r; it is negative when steering left.
            _sway = Math.Pow(_speedMps, 2) / _turningRadius;
        }

        /// <summary>
        /// Adds average surge times elapsed time; /2000 combines the halving of the sum with the
        /// ms-to-s conversion, so surge 5 over 10 ms adds 0.05 m/s.
        /// </summary>
        private void CalculateSpeed()
        {
            double speedIncrement = (_previousSurge + _surge) * _deltaTimeMs / 2000;

            _speedMps += speedIncrement;

            //Temporal
            _gear = 1;

            // There is no reverse: braking at rest clamps speed to 0.
            if (_speedMps < 0)
            {
                _speedMps = 0;

                return;
            }

            //Cap
            if (_speedMps > ThirdGearMaxSpeed)
            {
                _speedMps = ThirdGearMaxSpeed;
            }
        }

        /// <summary>
        /// Below 15.6464 m/s is gear 1, below 25.0342 m/s is gear 2, and anything faster is gear 3.
        /// </summary>
        private void CalculateGear()
        {
            if (_speedMps < FirstGearMaxSpeed)
            {
                _gear = 1;

                return;
            }

            if (_speedMps < SecondGearMaxSpeed)
            {
                _gear = 2;

                return;
            }

            _gear = 3;
        }

        /// <summary>
        /// RPM is speed as a fraction of the gear's top speed times 6000; 20 m/s in gear 2 gives
        /// about 4793, floored at 600.
        /// </summary>
        private void CalculateRpm()
        {
            if (_gear == 1)
            {
                _rpm = _speedMps / FirstGearMaxSpeed * EngineMaxRpm;
            }
            else if (_gear == 2)
            {
                _rpm = _speedMps / SecondGearMaxSpeed * EngineMaxRpm;
            }
            else
            {
                _rpm = _speedMps / ThirdGearMaxSpeed * EngineMaxRpm;
            }

            if (_rpm < IdleRpm)
            {
                _rpm = IdleRpm;
            }
        }

        #endregion

        #region Core Loop

        /// <summary>
        /// Waits under the lock until data or shutdown is signalled. The flag is cleared inside the
        /// lock so the next AddControls signals again, and the model then runs outside the lock so
        /// callers are not blocked.
        /// </summary>
        private void PhysicsLoop()
        {
            while (true)
            {
                lock (_physicsLocker)
                {
                    while (!_isDataReady && !_physicsShutdownRequest)
                    {
                        Monitor.Wait(_physicsLocker);

                        if (_physicsShutdownRequest)
                        {
                            break;
                        }
                    }

                    if (_physicsShutdownRequest)
                    {
                        break;
                    }

                    _isDataReady = false;
                }

                // On the first tick after Start this spans all the time since _previousTimeMs was
                // zeroed.
                _deltaTimeMs = _stopWatch.ElapsedMilliseconds - _previousTimeMs;
                _previousTimeMs = _stopWatch.ElapsedMilliseconds;

                // Example: at full throttle over 10 ms, RPM rises by 10000 × 10 / 1000 = 100; with
                // no throttle it falls by 60 per 10 ms until it reaches 600.
                if (_state == CarState.Standby)
                {
                    int localThrottle = _throttleBrakesAxis;

                    double rpmRatePerSecond = GetThrottleFactor(localThrottle) * EngineMaxAcceleration;
                    rpmRatePerSecond -= EngineDeceleration;

                    _rpm += rpmRatePerSecond * _deltaTimeMs / 1000;
                    if (_rpm < IdleRpm)
                    {
                        _rpm = IdleRpm;
                    }
                    else if (_rpm > EngineMaxRpm)
                    {
                        _rpm = EngineMaxRpm;
                    }
                }
                else
                {
                    // Order matters: accelerations use the previous tick's gear and rpm, speed
                    // uses the new surge, gear uses the new speed, and rpm uses the new gear.
                    CalculateAccelerations();
                    CalculateSpeed();
                    CalculateGear();
                    CalculateRpm();
                }

                _physicsEvent.DeltaTimeMs = _deltaTimeMs;
                // In Standby, surge and sway are still the zeros set by Restart.
                _physicsEvent.SurgeAcceleration = _surge;
                _physicsEvent.SwayAcceleration = _sway;
                _physicsEvent.EngineRpm = _rpm;
                _physicsEvent.SpeedMph = _speedMps * MsToMphFactor;

                //Emit the telemetry
                Data?.Invoke(this, _physicsEvent);
            }
        }

        #endregion
    }
}
