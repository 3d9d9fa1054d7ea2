/*
 * Reads values from the MotionParameters instance held by MotionControlSystem and turns them into
 * settings objects for the platform, the SRTA links and the input devices. BuildPlatformSettings
 * clears the error flag first, fills per-corner arrays, derives the wheelbase and percent
 * allocations, reads motion calibrations, smoothing, high-frequency and signal settings, and
 * returns null if any read or write along the way set IsError. The percent allocations are written
 * back into MotionParameters as a side effect, in memory only, and they are not undone when null
 * is returned. The SRTA and device builders neither reset nor check IsError, so a failed read
 * there just leaves an empty string, zero or false in the result. All reads and writes use the
 * default Advanced access level.
 */
using SRTA;
using Controls.Common;
using Motion.Signal.Common;
using BranelorLogger;
using System;

namespace API.RenmeZa
{
    /// <summary>
    /// Tool to assist in translating motion parameters to enitity settings.
    /// </summary>
    public static class MotionParametersHelper
    {
        /// <summary>
        /// Motion parameters of the motion control system.
        /// </summary>
        public static MotionParameters MotionParameters
        {
            // Not cached: each use goes through MotionControlSystem.Instance again, so callers
            // always see whatever object the singleton holds at that moment.
            get
            {
                return MotionControlSystem.Instance.MotionParameters;
            }
        }

        /// <summary>
        /// Reads the minimum, maximum and stance positions of each actuator.
        /// </summary>
        /// <param name="minimum">Minimum positions.</param>
        /// <param name="maximum">Maximum positions.</param>
        /// <param name="stance">Stance positions.</param>
        public static void GetActuatorsMinMaxStance( double[] minimum, double[] maximum, double[] stance )
        {
            // The arrays must have at least four elements, filled in corner order FL, FR, RR, RL.
            // A missing or non-double parameter does not throw; it yields 0 and sets IsError.
            minimum[ 0 ] = MotionParameters.GetParameterDouble( "ActuatorsMinimumPositionFL" );
            minimum[ 1 ] = MotionParameters.GetParameterDouble( "ActuatorsMinimumPositionFR" );
            minimum[ 2 ] = MotionParameters.GetParameterDouble( "ActuatorsMinimumPositionRR" );
            minimum[ 3 ] = MotionParameters.GetParameterDouble( "ActuatorsMinimumPositionRL" );

            maximum[ 0 ] = MotionParameters.GetParameterDouble( "ActuatorsMaximumPositionFL" );
            maximum[ 1 ] = MotionParameters.GetParameterDouble( "ActuatorsMaximumPositionFR" );
            maximum[ 2 ] = MotionParameters.GetParameterDouble( "ActuatorsMaximumPositionRR" );
            maximum[ 3 ] = MotionParameters.GetParameterDouble( "ActuatorsMaximumPositionRL" );

            stance[ 0 ] = MotionParameters.GetParameterDouble( "ActuatorsStancePositionFL" );
            stance[ 1 ] = MotionParameters.GetParameterDouble( "ActuatorsStancePositionFR" );
            stance[ 2 ] = MotionParameters.GetParameterDouble( "ActuatorsStancePositionRR" );
            stance[ 3 ] = MotionParameters.GetParameterDouble( "ActuatorsStancePositionRL" );
        }

        /// <summary>
        /// Reads the wheel to actuator travel ratio of each corner.
        /// </summary>
        /// <param name="ratios">Travel ratios.</param>
        public static void GetWheelToActuatorRatios( double[] ratios )
        {
            // Uses the same corner order as GetActuatorsMinMaxStance, so index i refers to the
            // same corner in every array.
            ratios[ 0 ] = MotionParameters.GetParameterDouble( "PlatformWheelToActuatorTravelRatioFL" );
            ratios[ 1 ] = MotionParameters.GetParameterDouble( "PlatformWheelToActuatorTravelRatioFR" );
            ratios[ 2 ] = MotionParameters.GetParameterDouble( "PlatformWheelToActuatorTravelRatioRR" );
            ratios[ 3 ] = MotionParameters.GetParameterDouble( "PlatformWheelToActuatorTravelRatioRL" );
        }

        /// <summary>
        /// Reads all the necessary parameters and creates a platform settings object.
        /// </summary>
        /// <param name="sourceKey">Key of the motion signal source.</param>
        /// <returns>A platform settings object, null if errors.</returns>
        public static PlatformSettings BuildPlatformSettings( string sourceKey )
        {
            // Clearing the flag first means the IsError check at the end reflects only the reads
            // and writes made by this build, not earlier failures.
            MotionParameters.ResetError();
            var minimum = new double[ 4 ];
            var maximum = new double[ 4 ];
            var stance = new double[ 4 ];
            var ratio = new double[ 4 ];

            GetActuatorsMinMaxStance( minimum, maximum, stance );
            GetWheelToActuatorRatios( ratio );

            var platformSettings = new PlatformSettings( minimum, maximum, stance,
                                                       ratio )
            {
                Wheelbase = MotionParameters.GetParameterDouble( "PlatformWheelbase" ),
                Track = MotionParameters.GetParameterDouble( "PlatformTrack" ),
                PitchPercent = MotionParameters.GetParameterDouble( "PlatformPitchPercent" ),
                RollPercent = MotionParameters.GetParameterDouble( "PlatformRollPercent" ),
                PitchRollPercent = MotionParameters.GetParameterDouble( "PlatformPitchRollPercent" ),
                HeavePercent = MotionParameters.GetParameterDouble( "PlatformHeavePercent" ),
                PostConfiguration = MotionParameters.GetParameterDouble( "PlatformPostConfiguration" )
            };

            // Runs first, so the settings object already holds the corrected wheelbase when
            // CalculateMaxMotion is called.
            CalculateWheelbase( platformSettings );

            platformSettings.CalculateMaxMotion();
            // Must follow CalculateMaxMotion because it reads MaxPitch and MaxRoll from the
            // settings. Any failed write there also sets IsError and makes this method return
            // null.
            CalculatePercentAllocations( platformSettings );

            // Motion Calibrations
            int pitchCalibrations = ( int ) MotionParameters.GetParameterDouble( "AlgorithmsPitchSize" );
            // The sizes are stored as doubles and the cast truncates toward zero, so 3.9 becomes
            // 3; a missing parameter gives 0 calibrations for that axis.
            int rollCalibrations = ( int ) MotionParameters.GetParameterDouble( "AlgorithmsRollSize" );
            int heaveCalibrations = ( int ) MotionParameters.GetParameterDouble( "AlgorithmsHeaveSize" );

            // The index order pitch, roll, heave must match maximumMotions below, because both
            // arrays are indexed by the same degree of freedom.
            int[] nCalibrations = { pitchCalibrations, rollCalibrations, heaveCalibrations };
            double[] maximumMotions = { platformSettings.MaxPitch, platformSettings.MaxRoll,
                                  platformSettings.MaxDeltaHeave };
            platformSettings.MotionSettings = new MotionSettings( nCalibrations, maximumMotions );

            for( int dof = 0; dof < platformSettings.MotionSettings.DegreesOfFreedom; dof++ )
            {
                for( int motion = 0; motion < platformSettings.MotionSettings.MotionCalibrations[ dof ].NumberOfMotions; motion++ )
                {
                    for( int parameter = 0; parameter < platformSettings.MotionSettings.MotionCalibrations[ dof ].NumberOfParameters;
                       parameter++ )
                    {
                        // Each key is built from the degree of freedom, motion and parameter
                        // indices, so the parameter file needs one entry per cell of every
                        // calibration table. A missing entry leaves 0 in that cell and causes a
                        // null result.
                        string parameterKey = MotionSettings.GenerateParameterKey( dof, motion, parameter );
                        double val = MotionParameters.GetParameterDouble( parameterKey );
                        platformSettings.MotionSettings.MotionCalibrations[ dof ].Calibrations[ motion, parameter ] = val;
                    }
                }
            }

            // Global Intensity
            platformSettings.MotionSettings.GlobalIntensity = MotionParameters.GetParameterDouble( "AlgorithmsMotionGlobal" );

            // Smoothing Settings
            platformSettings.SmoothingSettings = new SmoothingSettings();
            // Only slots 2 to 7 are set here; slots 0 and 1 keep whatever SmoothingSettings gives
            // them by default.
            platformSettings.SmoothingSettings.Values[ 2 ].UserValue =
              MotionParameters.GetParameterDouble( "AlgorithmsSmoothingPitch" );
            platformSettings.SmoothingSettings.Values[ 3 ].UserValue =
              MotionParameters.GetParameterDouble( "AlgorithmsSmoothingShift" );
            platformSettings.SmoothingSettings.Values[ 4 ].UserValue =
              MotionParameters.GetParameterDouble( "AlgorithmsSmoothingRoll" );
            platformSettings.SmoothingSettings.Values[ 5 ].UserValue =
              MotionParameters.GetParameterDouble( "AlgorithmsSmoothingEnvironment" );
            // Slots 5 and 6 both take the AlgorithmsSmoothingEnvironment value.
            platformSettings.SmoothingSettings.Values[ 6 ].UserValue =
              MotionParameters.GetParameterDouble( "AlgorithmsSmoothingEnvironment" );
            platformSettings.SmoothingSettings.Values[ 7 ].UserValue =
              MotionParameters.GetParameterDouble( "AlgorithmsSmoothingHeave" );

            // GetParameterBoolean succeeds only when the parameter's GetValue returns a bool;
            // otherwise it gives false and sets IsError.
            platformSettings.HighFrequencySettings = new HighFrequencySettings
            {
                RoadEnabled = MotionParameters.GetParameterBoolean("AlgorithmsHighFreqRoadEnabled"),
                RoadAmplitudeMin = MotionParameters.GetParameterDouble("AlgorithmsHighFreqRoadAmplitudeMin"),
                RoadCalOffset = MotionParameters.GetParameterDouble("AlgorithmsHighFreqRoadCalOffset"),
                RoadCalSlope = MotionParameters.GetParameterDouble("AlgorithmsHighFreqRoadCalSlope"),
                ImpactsEnabled = MotionParameters.GetParameterBoolean("AlgorithmsHighFreqImpactsEnabled"),
                ImpactsAmplitudeMin = MotionParameters.GetParameterDouble("AlgorithmsHighFreqImpactsAmplitudeMin"),
                ImpactsCalOffset = MotionParameters.GetParameterDouble("AlgorithmsHighFreqImpactsCalOffset"),
                ImpactsCalSlope = MotionParameters.GetParameterDouble("AlgorithmsHighFreqImpactsCalSlope"),
                EvIntensity = MotionParameters.GetParameterDouble("EvIntensity"),
                EvDistribution = MotionParameters.GetParameterDouble("EvDistribution")
            };

            // Motion Signal
            platformSettings.PublishDiagnostics =
              MotionParameters.GetParameterBoolean( "MotionSignalPublishDiagnostics" );
            // Returns an array because one source, BeamNG, needs two ports.
            platformSettings.UdpPort = GetUdpPort( sourceKey );

            // A single failed read or write anywhere above discards the whole object.
            if( MotionParameters.IsError )
            {
                return null;
            }

            return platformSettings;
        }

        /// <summary>
        /// Gets the Udp Port using the motion signal source.
        /// </summary>
        /// <param name="sourceKey">Key of the motion signal source.</param>
        /// <returns>Udp port mapped to the source key.</returns>
        private static int[] GetUdpPort( string sourceKey )
        {
            // Default port.
            var ports = new int[ 1 ];

            // The default is a one-element array holding port 0, returned for an empty key, an
            // unknown key and any source without its own case.
            if( sourceKey == string.Empty )
            {
                return ports;
            }

            // Try to read source key as an enum.
            object source;
            // Enum.TryParse is case-sensitive here and also accepts numeric strings. A number that
            // is not a defined member falls through to the default case and keeps port 0.
            bool sourceRead =
              Enum.TryParse( typeof( MotionSignalSource ), sourceKey, out source );
            if( !sourceRead )
            {
                return ports;
            }

            // Try to read the specific Udp port.
            switch( ( MotionSignalSource ) source )
            {
                // Only BeamNG returns two ports; every other source returns one.
                case MotionSignalSource.BeamNG:
                    // Port parameters are stored as doubles and truncated by the cast; a missing
                    // one becomes port 0 and sets IsError.
                    return new int[]
                    {
            ( int ) MotionParameters.GetParameterDouble("MotionSignalBeamNgUdpPort1"),
            ( int ) MotionParameters.GetParameterDouble("MotionSignalBeamNgUdpPort2")
                    };
                case MotionSignalSource.DR2:
                    ports[ 0 ] =
                      ( int ) MotionParameters.GetParameterDouble("MotionSignalDr2UdpPort");
                    break;
                // F1_22 and F1_2021 share one port parameter, as do FH5 and FH4.
                case MotionSignalSource.F1_22:
                // Both F1 sources read the same parameter, so they always listen on the same port.
                case MotionSignalSource.F1_2021:
                    ports[ 0 ] =
                      ( int ) MotionParameters.GetParameterDouble("MotionSignalF12021UdpPort");
                    break;
                case MotionSignalSource.F1_23:
                    ports[ 0 ] = ( int ) MotionParameters.GetParameterDouble(
                      "MotionSignalF123UdpPort" );
                    break;
                case MotionSignalSource.FH5:
                // FH4 uses the FH5 port parameter.
                case MotionSignalSource.FH4:
                    ports[ 0 ] =
                      ( int ) MotionParameters.GetParameterDouble("MotionSignalFH5UdpPort");
                    break;
                case MotionSignalSource.FM8:
                    ports[ 0 ] =
                      ( int ) MotionParameters.GetParameterDouble("MotionSignalFM8UdpPort");
                    break;
                case MotionSignalSource.KartKraft:
                    ports[ 0 ] =
                      ( int ) MotionParameters.GetParameterDouble("MotionSignalKkUdpPort");
                    break;
                case MotionSignalSource.WRC:
                    ports[ 0 ] =
                      ( int ) MotionParameters.GetParameterDouble("MotionSignalWrcUdpPort");
                    break;
                case MotionSignalSource.WRCG:
                    ports[ 0 ] =
                      ( int ) MotionParameters.GetParameterDouble("MotionSignalWrcgUdpPort");
                    break;
                // Sources without a listed port keep port 0.
                default:
                    break;
            }

            return ports;
        }

        /// <summary>
        /// Reading all the necessary parameters and creating the SRTA settings object for motion.
        /// </summary>
        /// <returns>A SRTA settings object.</returns>
        public static SrtaSettings BuildSrtaSettingsMotion()
        {
            // No ResetError or IsError check, so a failed read appears only as an empty string or
            // 0 in the result, and IsError stays set for the caller to inspect.
            return new SrtaSettings
            {
                ActuatorDiagnostics = MotionParameters.GetParameterBoolean("ActuatorsPublishDiagnostics"),
                ClientIp = MotionParameters.GetParameterString("SrtaClientIp"),
                ServerIp = MotionParameters.GetParameterString("SrtaServerIpBranelor"),
                UdpPort = (int) MotionParameters.GetParameterDouble("SrtaUdpPortBranelor")
            };
        }

        /// <summary>
        /// Calculates percent allocation from target motion.
        /// </summary>
        /// <param name="settings">Platform settings</param>
        private static void CalculatePercentAllocations( PlatformSettings settings )
        {
            // Turns each target angle into a percent of the share of the maximum given to that
            // axis. Example: MaxPitch 10 and PitchPercent 50 give totalPitch 5, and
            // AlgorithmsPitch1Target 2 gives 2 / 5 * 100 = 40.
            double totalPitch = settings.MaxPitch *
                                ( settings.PitchPercent / 100 );
            double totalRoll = settings.MaxRoll *
                               ( settings.RollPercent / 100 );

            double calc = MotionParameters.GetParameterDouble( "AlgorithmsPitch1Target" )
                        / totalPitch * 100;
            // SetParameterDouble clamps the result to the percent parameter's minimum and maximum
            // and then updates any linked limits. If the parameter is not Advanced, the write is
            // refused and IsError is set.
            MotionParameters.SetParameterDouble( "AlgorithmsPitch1Percent", calc );
            calc = MotionParameters.GetParameterDouble( "AlgorithmsPitch2Target" )
                 / totalPitch * 100;
            MotionParameters.SetParameterDouble( "AlgorithmsPitch2Percent", calc );
            calc = MotionParameters.GetParameterDouble( "AlgorithmsPitch3Target" )
                 / totalPitch * 100;
            MotionParameters.SetParameterDouble( "AlgorithmsPitch3Percent", calc );
            calc = MotionParameters.GetParameterDouble( "AlgorithmsPitch4Target" )
                 / totalPitch * 100;
            MotionParameters.SetParameterDouble( "AlgorithmsPitch4Percent", calc );
            calc = MotionParameters.GetParameterDouble( "AlgorithmsPitch5Target" )
                 / totalPitch * 100;
            MotionParameters.SetParameterDouble( "AlgorithmsPitch5Percent", calc );

            // Roll uses the same formula, based on totalRoll, for three targets.
            calc = MotionParameters.GetParameterDouble( "AlgorithmsRoll1Target" )
                 / totalRoll * 100;
            MotionParameters.SetParameterDouble( "AlgorithmsRoll1Percent", calc );
            calc = MotionParameters.GetParameterDouble( "AlgorithmsRoll2Target" )
                 / totalRoll * 100;
            MotionParameters.SetParameterDouble( "AlgorithmsRoll2Percent", calc );
            calc = MotionParameters.GetParameterDouble( "AlgorithmsRoll3Target" )
                 / totalRoll * 100;
            MotionParameters.SetParameterDouble( "AlgorithmsRoll3Percent", calc );
        }

        /// <summary>
        /// Calculates the wheelbase based on the detected post configuration
        /// </summary>
        /// <param name="settings">Platform settings</param>
        private static void CalculateWheelbase( PlatformSettings settings )
        {
            // For post configuration 3, recalculate the wheelbase.
            if( settings.PostConfiguration == 3 )
            {
                // Treats the stored wheelbase as the hypotenuse and half the track as one leg.
                // Example: wheelbase 1.0 and track 1.2 give sqrt(1.0 - 1.44 / 4) = sqrt(0.64) =
                // 0.8. The comparison with 3 is exact because PostConfiguration is read as a
                // double.
                double firstLength = settings.Wheelbase;
                settings.Wheelbase = Math.Sqrt( firstLength * firstLength
                                              - ( settings.Track * settings.Track / 4 ) );
            }
        }

        /// <summary>
        /// Reading all the necessary parameters and creating the SRTA settings object for device input (watchdog).
        /// </summary>
        /// <returns>A SRTA settings object.</returns>
        public static SrtaSettings BuildSrtaSettingsDeviceInput()
        {
            // Uses the same client IP as the motion link but reads the server IP and port from the
            // Dis parameters, with diagnostics always off.
            return new SrtaSettings
            {
                ActuatorDiagnostics = false,
                ClientIp = MotionParameters.GetParameterString("SrtaClientIp"),
                ServerIp = MotionParameters.GetParameterString("DisSrtaServerIp"),
                UdpPort = (int) MotionParameters.GetParameterDouble("DisSrtaUdpPort")
            };
        }

        /// <summary>
        /// Reading all the necessary parameters and creating the device settings object.
        /// </summary>
        /// <returns>A device settings object.</returns>
        public static DeviceSettings BuildDisDeviceSettings()
        {
            // The nested initializer sets properties on the Pedals object that DeviceSettings
            // already holds; it does not create a new one, so that object must exist or this
            // throws.
            return new DeviceSettings
            {
                Pedals = { ThrottleMax = MotionParameters.GetParameterDouble("DisThrottleMax"),
              BrakesMax = MotionParameters.GetParameterDouble("DisBrakesMax") }
            };
        }
    }
}
