/*
 * Central string constants for parameter keys, readback keys and hardware names. ParameterKeys
 * values must equal the Key attributes in the motion parameters XML, because the serializer keys
 * its dictionaries by Parameter.Key, so a value that differs from the file is never found.
 * ReadbackKeys name the entries in the dictionaries that ReadbacksProcessor returns, and
 * HardwareIds are the names that processor reports for decoded hardware codes. Most constants hold
 * their own identifier as their value, but a few do not, so files and displays see the value, not
 * the identifier.
 */
namespace API.RenmeZa
{
    /// <summary>
    /// Grouped by name prefix. The prefix does not set a parameter's group, though; the group comes
    /// from which list in the XML holds the entry.
    /// </summary>
    public class ParameterKeys
    {
        /// <summary>
        /// A single shared value, unlike the sets of four that follow.
        /// </summary>
        public const string ActuatorsLeadScrew                          = "ActuatorsLeadScrew";

        /// <summary>
        /// Each of the next four sets repeats the suffixes FL, FR, RR and RL in that order, so the
        /// Nth key of one set lines up with the Nth key of another.
        /// </summary>
        public const string ActuatorsMinimumPositionFL                  = "ActuatorsMinimumPositionFL";
        public const string ActuatorsMinimumPositionFR                  = "ActuatorsMinimumPositionFR";
        public const string ActuatorsMinimumPositionRR                  = "ActuatorsMinimumPositionRR";
        public const string ActuatorsMinimumPositionRL                  = "ActuatorsMinimumPositionRL";

        /// <summary>
        /// Each key is a separate Parameter entry, so every one carries its own Minimum and Maximum
        /// as well as its value.
        /// </summary>
        public const string ActuatorsMaximumPositionFL                  = "ActuatorsMaximumPositionFL";
        public const string ActuatorsMaximumPositionFR                  = "ActuatorsMaximumPositionFR";
        public const string ActuatorsMaximumPositionRR                  = "ActuatorsMaximumPositionRR";
        public const string ActuatorsMaximumPositionRL                  = "ActuatorsMaximumPositionRL";

        public const string ActuatorsStancePositionFL                   = "ActuatorsStancePositionFL";
        public const string ActuatorsStancePositionFR                   = "ActuatorsStancePositionFR";
        public const string ActuatorsStancePositionRR                   = "ActuatorsStancePositionRR";
        public const string ActuatorsStancePositionRL                   = "ActuatorsStancePositionRL";

        /// <summary>
        /// When an entry is stored with Type Boolean, GetValue turns any nonzero Value into true.
        /// </summary>
        public const string ActuatorsReversedOrientationFL              = "ActuatorsReversedOrientationFL";
        public const string ActuatorsReversedOrientationFR              = "ActuatorsReversedOrientationFR";
        public const string ActuatorsReversedOrientationRR              = "ActuatorsReversedOrientationRR";
        public const string ActuatorsReversedOrientationRL              = "ActuatorsReversedOrientationRL";

        /// <summary>
        /// ActuatorsHardwareId is a parameter key and is distinct from ReadbackKeys.HardwareId,
        /// which names the hardware decoded from a device readback.
        /// </summary>
        public const string ActuatorsPublishDiagnostics                 = "ActuatorsPublishDiagnostics";
        public const string ActuatorsHardwareId                         = "ActuatorsHardwareId";

        /// <summary>
        /// When an entry is stored with Type String, its text lives in StringValue and GetValue
        /// returns it unchanged, while Value is ignored.
        /// </summary>
        public const string SrtaClientIp                                = "SrtaClientIp";
        public const string SrtaServerIpBranelor                             = "SrtaServerIpBranelor";
        public const string SrtaUdpPortBranelor                              = "SrtaUdpPortBranelor";

        public const string PlatformPostConfiguration                   = "PlatformPostConfiguration";

        /// <summary>
        /// Another set of four in the same FL, FR, RR, RL order as the actuator sets.
        /// </summary>
        public const string PlatformWheelToActuatorTravelRatioFL        = "PlatformWheelToActuatorTravelRatioFL";
        public const string PlatformWheelToActuatorTravelRatioFR        = "PlatformWheelToActuatorTravelRatioFR";
        public const string PlatformWheelToActuatorTravelRatioRR        = "PlatformWheelToActuatorTravelRatioRR";
        public const string PlatformWheelToActuatorTravelRatioRL        = "PlatformWheelToActuatorTravelRatioRL";

        public const string PlatformWheelbase                           = "PlatformWheelbase";
        public const string PlatformTrack                               = "PlatformTrack";
        public const string PlatformDimensions                          = "PlatformDimensions";

        /// <summary>
        /// The code here sets no range, so any limit on these percent values comes from each
        /// entry's Minimum and Maximum in the XML.
        /// </summary>
        public const string PlatformPitchRollPercent                    = "PlatformPitchRollPercent";
        public const string PlatformPitchPercent                        = "PlatformPitchPercent";
        public const string PlatformRollPercent                         = "PlatformRollPercent";
        public const string PlatformHeavePercent                        = "PlatformHeavePercent";
        
        /// <summary>
        /// Each source has its own port key, so changing one port leaves the others as they are.
        /// </summary>
        public const string MotionSignalSource                          = "MotionSignalSource";
        public const string MotionSignalPublishDiagnostics              = "MotionSignalPublishDiagnostics";
        public const string MotionSignalBeamNgUdpPort1                  = "MotionSignalBeamNgUdpPort1";
        public const string MotionSignalBeamNgUdpPort2                  = "MotionSignalBeamNgUdpPort2";
        public const string MotionSignalDr2UdpPort                      = "MotionSignalDr2UdpPort";
        public const string MotionSignalF12021UdpPort                   = "MotionSignalF12021UdpPort";
        public const string MotionSignalF123UdpPort                     = "MotionSignalF123UdpPort";
        public const string MotionSignalFH5UdpPort                      = "MotionSignalFH5UdpPort";
        public const string MotionSignalFM8UdpPort                      = "MotionSignalFM8UdpPort";
        public const string MotionSignalKkUdpPort                       = "MotionSignalKkUdpPort";
        public const string MotionSignalWrcUdpPort                      = "MotionSignalWrcUdpPort";
        public const string MotionSignalWrcgUdpPort                     = "MotionSignalWrcgUdpPort";

        /// <summary>
        /// These are stored as doubles like every Parameter; only the entry's Type decides whether
        /// GetValue returns a bool, an int, a double or text.
        /// </summary>
        public const string AutomationIsAutoReset                       = "AutomationIsAutoReset";
        public const string AutomationIsAutoPower                       = "AutomationIsAutoPower";
        public const string AutomationIsAutoPowerOff                    = "AutomationIsAutoPowerOff";
        public const string AutomationAutoPowerOffTime                  = "AutomationAutoPowerOffTime";
        public const string AutomationIsAutoMinimize                    = "AutomationIsAutoMinimize";
        public const string AutomationIsService                         = "AutomationIsService";

        /// <summary>
        /// WebUiCustomPort and WebUiPort are separate keys, and nothing here ties them together.
        /// </summary>
        public const string WebUiCustomPort                             = "WebUiCustomPort";
        public const string WebUiPort                                   = "WebUiPort";
        public const string WebUiEnabled                                = "WebUiEnabled";

        public const string RemoteUiIsEnabled                           = "RemoteUiIsEnabled";
        public const string RemoteUiUdpPort                             = "RemoteUiUdpPort";

        /// <summary>
        /// Size keys come first, then numbered target and percent pairs: five for pitch and three
        /// for roll. AlgorithmsPitchNTarget pairs with AlgorithmsPitchNPercent by the shared
        /// number.
        /// </summary>
        public const string AlgorithmsPitchSize                         = "AlgorithmsPitchSize";
        public const string AlgorithmsRollSize                          = "AlgorithmsRollSize";
        public const string AlgorithmsHeaveSize                         = "AlgorithmsHeaveSize";

        public const string AlgorithmsPitch1Target                      = "AlgorithmsPitch1Target";
        public const string AlgorithmsPitch2Target                      = "AlgorithmsPitch2Target";
        public const string AlgorithmsPitch3Target                      = "AlgorithmsPitch3Target";
        public const string AlgorithmsPitch4Target                      = "AlgorithmsPitch4Target";
        public const string AlgorithmsPitch5Target                      = "AlgorithmsPitch5Target";

        public const string AlgorithmsPitch1Percent                     = "AlgorithmsPitch1Percent";
        public const string AlgorithmsPitch2Percent                     = "AlgorithmsPitch2Percent";
        public const string AlgorithmsPitch3Percent                     = "AlgorithmsPitch3Percent";
        public const string AlgorithmsPitch4Percent                     = "AlgorithmsPitch4Percent";
        public const string AlgorithmsPitch5Percent                     = "AlgorithmsPitch5Percent";

        public const string AlgorithmsRoll1Target                       = "AlgorithmsRoll1Target";
        public const string AlgorithmsRoll2Target                       = "AlgorithmsRoll2Target";
        public const string AlgorithmsRoll3Target                       = "AlgorithmsRoll3Target";

        public const string AlgorithmsRoll1Percent                      = "AlgorithmsRoll1Percent";
        public const string AlgorithmsRoll2Percent                      = "AlgorithmsRoll2Percent";
        public const string AlgorithmsRoll3Percent                      = "AlgorithmsRoll3Percent";
        
        /// <summary>
        /// Two matching sets of four, one for road and one for impacts, each with Enabled,
        /// AmplitudeMin, CalOffset and CalSlope entries.
        /// </summary>
        public const string AlgorithmsHighFreqRoadEnabled               = "AlgorithmsHighFreqRoadEnabled";
        public const string AlgorithmsHighFreqRoadAmplitudeMin          = "AlgorithmsHighFreqRoadAmplitudeMin";
        public const string AlgorithmsHighFreqRoadCalOffset             = "AlgorithmsHighFreqRoadCalOffset";
        public const string AlgorithmsHighFreqRoadCalSlope              = "AlgorithmsHighFreqRoadCalSlope";

        public const string AlgorithmsHighFreqImpactsEnabled            = "AlgorithmsHighFreqImpactsEnabled";
        public const string AlgorithmsHighFreqImpactsAmplitudeMin       = "AlgorithmsHighFreqImpactsAmplitudeMin";
        public const string AlgorithmsHighFreqImpactsCalOffset          = "AlgorithmsHighFreqImpactsCalOffset";
        public const string AlgorithmsHighFreqImpactsCalSlope           = "AlgorithmsHighFreqImpactsCalSlope";

        public const string AlgorithmsMotionGlobal                      = "AlgorithmsMotionGlobal";
        /// <summary>
        /// The value differs from the identifier: code writes AlgorithmsMotionEnvironment, but the
        /// XML Key must read AlgorithmsMotionRoadTexture.
        /// </summary>
        public const string AlgorithmsMotionEnvironment                 = "AlgorithmsMotionRoadTexture";
        public const string AlgorithmsMotionRoadInclinations            = "AlgorithmsMotionRoadInclinations";
        public const string AlgorithmsMotionGasPitchEnabled             = "AlgorithmsMotionGasPitchEnabled";
        public const string AlgorithmsMotionGasPitch                    = "AlgorithmsMotionGasPitch";
        public const string AlgorithmsMotionPitch                       = "AlgorithmsMotionPitch";
        public const string AlgorithmsMotionShift                       = "AlgorithmsMotionShift";
        public const string AlgorithmsMotionRoll                        = "AlgorithmsMotionRoll";
        public const string AlgorithmsMotionHeave                       = "AlgorithmsMotionHeave";
        public const string AlgorithmsMotionFlightHeave                 = "AlgorithmsMotionFlightHeave";
        public const string AlgorithmsMotionSuspensionImpacts           = "AlgorithmsMotionSuspensionImpacts";
        public const string AlgorithmsMotionRoadVibrations              = "AlgorithmsMotionRoadVibrations";

        /// <summary>
        /// Sensitivity and boost keys exist only for suspension impacts and road vibrations, the
        /// last two motion keys above.
        /// </summary>
        public const string AlgorithmsSensitivitySuspensionImpacts      = "AlgorithmsSensitivitySuspensionImpacts";
        public const string AlgorithmsSensitivityRoadVibrations         = "AlgorithmsSensitivityRoadVibrations";

        public const string AlgorithmsBoostSuspensionImpacts            = "AlgorithmsBoostSuspensionImpacts";
        public const string AlgorithmsBoostRoadVibrations               = "AlgorithmsBoostRoadVibrations";

        /// <summary>
        /// Smoothing keys cover environment, pitch, shift, roll and heave only; the other motion
        /// keys have no smoothing counterpart.
        /// </summary>
        public const string AlgorithmsSmoothingEnvironment              = "AlgorithmsSmoothingEnvironment";
        public const string AlgorithmsSmoothingPitch                    = "AlgorithmsSmoothingPitch";
        public const string AlgorithmsSmoothingShift                    = "AlgorithmsSmoothingShift";
        public const string AlgorithmsSmoothingRoll                     = "AlgorithmsSmoothingRoll";
        public const string AlgorithmsSmoothingHeave                    = "AlgorithmsSmoothingHeave";

        /// <summary>
        /// The suffixes match HardwareIds.DK2 and HardwareIds.DK6 and the DK2 and DK6 groups, which
        /// are read only from the default file.
        /// </summary>
        public const string AlgorithmsMotionRoadIncAllocDK2             = "AlgorithmsMotionRoadIncAllocDK2";
        public const string AlgorithmsMotionRoadIncAllocDK6             = "AlgorithmsMotionRoadIncAllocDK6";

        public const string EvDiagnostics                               = "EvDiagnostics";
        public const string EvIntensity                                 = "EvIntensity";
        public const string EvDistribution                              = "EvDistribution";

        /// <summary>
        /// If these entries sit in the DIS list of the XML, they are saved with the active file,
        /// unlike the DK2 and DK6 lists, which Serialize never writes.
        /// </summary>
        public const string DisSrtaServerIp                             = "DisSrtaServerIp";
        public const string DisSrtaUdpPort                              = "DisSrtaUdpPort";
        public const string DisThrottleMax                              = "DisThrottleMax";
        public const string DisBrakesMax                                = "DisBrakesMax";
    }

    /// <summary>
    /// Keys of the dictionaries that ReadbacksProcessor returns; a readback with no key here is
    /// reported under its SrtaReadbacks enum name instead.
    /// </summary>
    public class ReadbackKeys
    {
        // package
        public const string HardwareId                                  = "HardwareId";
        /// <summary>
        /// Filled together with HardwareId from a single packed reading.
        /// </summary>
        public const string FirmwareVer                                 = "FirmwareVer";
        public const string MotionState                                 = "MotionState";
        public const string ServoDriveState                             = "ServoDriveState";
        /// <summary>
        /// Filled together with MotionProcessingTime, which comes from the averaged signal time
        /// rather than from the reading itself.
        /// </summary>
        public const string MotionFPS                                   = "MotionFPS";
        public const string MotionProcessingTime                        = "MotionProcessingTime";
        /// <summary>
        /// The values are shorter than the identifiers: HLFBAxisN maps to the string HLFBN.
        /// </summary>
        public const string HLFBAxis1                                   = "HLFB1";
        public const string HLFBAxis2                                   = "HLFB2";
        public const string HLFBAxis3                                   = "HLFB3";
        public const string HLFBAxis4                                   = "HLFB4";
        /// <summary>
        /// AlarmAxisN values are plain AxisN strings, and ReadbacksProcessor never adds these keys
        /// itself.
        /// </summary>
        public const string AlarmAxis1                                  = "Axis1";
        public const string AlarmAxis2                                  = "Axis2";
        public const string AlarmAxis3                                  = "Axis3";
        public const string AlarmAxis4                                  = "Axis4";

        // plugin
        public const string PluginWaitForGame                           = "PluginWaitForGame";
        public const string PluginGameClosed                            = "PluginGameClosed";
        public const string PluginGame                                  = "PluginGame";
        public const string PluginInstalled                             = "PluginInstalled";
        public const string PluginVersion                               = "PluginVersion";
    }

    /// <summary>
    /// Names reported for a decoded hardware code; DK2 is also used when the code is unknown.
    /// </summary>
    public class HardwareIds
    {
        public const string DK2                                         = "DK2";
        /// <summary>
        /// The value carries a plus sign that the identifier cannot.
        /// </summary>
        public const string DK2P                                        = "DK2+";
        public const string DK6                                         = "DK6";
    }
}
