/*
 * Maps each profile parameter's display name to three other identifiers: an XML parameter name, a
 * SliderType value and a control name. It also builds a table of default values from the XML
 * names. The 23 string constants are the shared keys of all three dictionaries, and the
 * constructor fills each dictionary with that same key set. GenerateDefaultParameters walks
 * ParametersConverterXml, asks the motion system singleton for each XML name's default, and
 * returns the values keyed by display name.
 */
using System.Collections.Generic;
using API.RenmeZa;

namespace API.ViewModels.SimpleUI
{
    internal class ProfileParameters
    {
        /// <summary>
        /// These display names are the keys. A new parameter needs an entry in each of the three
        /// maps built below, and a key repeated inside one initializer throws ArgumentException
        /// when the constructor runs.
        /// </summary>
        internal const string GlobalIntensity = "Global"; 
        /// <summary>
        /// Its control name begins with Toggle rather than Slider, yet its default is read and
        /// returned as a double like every other entry.
        /// </summary>
        internal const string GasPitchEnabled = "Gas Pitch Enabled"; 
        internal const string GasPitchIntensity = "Gas Pitch Intensity";
        internal const string PitchIntensity = "Pitch Intensity"; 
        internal const string PitchSmoothing = "Pitch Smoothing";  
        internal const string ShiftIntensity = "Shift Intensity";    
        internal const string ShiftSmoothing = "Shift Smoothing";  
        internal const string RollIntensity = "Roll Intensity"; 
        internal const string RollSmoothing = "Roll Smoothing";   
        internal const string HeaveIntensity = "Heave Intensity"; 
        internal const string HeaveSmoothing = "Heave Smoothing";  
        internal const string EnvironmentIntensity = "Environment Intensity";
        internal const string EnvironmentSmoothing = "Environment Smoothing";   
        internal const string InclinesDK2 = "Inclines DK2";  
        internal const string InclinesDK6 = "Inclines DK6"; 
        internal const string SuspensionImpacts = "Suspension Impacts";
        internal const string SensitivityImpacts = "Sensitivity Impacts"; 
        internal const string BoostImpacts = "Boost Impacts"; 
        internal const string RoadVibration = "Road Vibration"; 
        internal const string SensitivityRoad = "Sensitivity Road"; 
        internal const string BoostRoad = "Boost Road"; 
        /// <summary>
        /// This entry and EvDistribution map to XML names without the Algorithms prefix that the
        /// other entries use.
        /// </summary>
        internal const string EngineVibration = "Engine Vibration"; 
        internal const string EvDistribution = "EV Distribution"; 

        /// <summary>
        /// Maps display name to XML parameter name. This is the only map GenerateDefaultParameters
        /// walks, so a key missing here gets no default.
        /// </summary>
        internal Dictionary<string, string> ParametersConverterXml { get; private set; }

        /// <summary>
        /// Maps display name to SliderType. Some enum names differ from their keys, e.g. Inclines
        /// DK2 maps to InclinationsDK2 and Gas Pitch Intensity maps to GasPitch.
        /// </summary>
        internal Dictionary<string, SliderType> ConverterSliderType { get; private set; }

        /// <summary>
        /// Maps display name to control name, e.g. Global to Slider12Global and Gas Pitch Enabled
        /// to Toggle14GasPitch.
        /// </summary>
        internal Dictionary<string, string> ConverterControls { get; private set; }

        /// <summary>
        /// Read through the singleton on every access, so each lookup in GenerateDefaultParameters
        /// uses whatever MotionParameters instance the system holds at that moment.
        /// </summary>
        private static MotionParameters MotionParameters => MotionControlSystem.Instance.MotionParameters;

        /// <summary>
        /// Fills all three maps when the object is built. The setters are private, so callers can
        /// change the entries but cannot replace the dictionaries.
        /// </summary>
        internal ProfileParameters()
        {
            ParametersConverterXml = new Dictionary<string, string>()
            {
                { GlobalIntensity, "AlgorithmsMotionGlobal" },
                { GasPitchEnabled, "AlgorithmsMotionGasPitchEnabled" },
                { GasPitchIntensity, "AlgorithmsMotionGasPitch" },
                { PitchIntensity, "AlgorithmsMotionPitch" },
                { PitchSmoothing, "AlgorithmsSmoothingPitch" },
                { ShiftIntensity, "AlgorithmsMotionShift" },
                { ShiftSmoothing, "AlgorithmsSmoothingShift" },
                { RollIntensity, "AlgorithmsMotionRoll" },
                { RollSmoothing, "AlgorithmsSmoothingRoll" },
                { HeaveIntensity, "AlgorithmsMotionHeave" },
                { HeaveSmoothing, "AlgorithmsSmoothingHeave" },
                { EnvironmentIntensity, "AlgorithmsMotionRoadTexture" },
                { EnvironmentSmoothing, "AlgorithmsSmoothingEnvironment" },
                { InclinesDK2, "AlgorithmsMotionRoadIncAllocDK2" },
                { InclinesDK6, "AlgorithmsMotionRoadIncAllocDK6" },
                { SuspensionImpacts, "AlgorithmsMotionSuspensionImpacts" },
                { SensitivityImpacts, "AlgorithmsSensitivitySuspensionImpacts" },
                { BoostImpacts, "AlgorithmsBoostSuspensionImpacts"},
                { RoadVibration, "AlgorithmsMotionRoadVibrations" },
                { SensitivityRoad, "AlgorithmsSensitivityRoadVibrations"},
                { BoostRoad, "AlgorithmsBoostRoadVibrations"},
                { EngineVibration, "EvIntensity" },
                { EvDistribution, "EvDistribution" }
            };

            ConverterSliderType = new Dictionary<string, SliderType>()
            {
                { GlobalIntensity, SliderType.GlobalIntensity },
                { GasPitchEnabled, SliderType.GasPitchEnabled },
                { GasPitchIntensity, SliderType.GasPitch },
                { PitchIntensity, SliderType.Pitch },
                { PitchSmoothing, SliderType.SmoothingPitch },
                { ShiftIntensity, SliderType.Shift },
                { ShiftSmoothing, SliderType.SmoothingShift },
                { RollIntensity, SliderType.Roll },
                { RollSmoothing, SliderType.SmoothingRoll },
                { HeaveIntensity, SliderType.Heave },
                { HeaveSmoothing, SliderType.SmoothingHeave },
                { EnvironmentIntensity, SliderType.Environment },
                { EnvironmentSmoothing, SliderType.SmoothingEnvironment},
                { InclinesDK2, SliderType.InclinationsDK2 },
                { InclinesDK6, SliderType.InclinationsDK6 },
                { SuspensionImpacts, SliderType.SuspensionImpacts },
                { SensitivityImpacts, SliderType.SensitivityImpacts },
                { BoostImpacts, SliderType.BoostImpacts},
                { RoadVibration, SliderType.RoadVibrations },
                { SensitivityRoad, SliderType.SensitivityRoad},
                { BoostRoad, SliderType.BoostRoad},
                { EngineVibration, SliderType.EvIntensity },
                { EvDistribution, SliderType.EvDistribution }
            };

            ConverterControls = new Dictionary<string, string>()
            {
                { GlobalIntensity, "Slider12Global" },
                { GasPitchEnabled, "Toggle14GasPitch" },
                { GasPitchIntensity, "Slider22GasPitch" },
                { PitchIntensity, "Slider2Pitch" },
                { PitchSmoothing, "Slider7SmoothingPitch" },
                { ShiftIntensity, "Slider20Shift" },
                { ShiftSmoothing, "Slider21SmoothingShift" },
                { RollIntensity, "Slider3Roll" },
                { RollSmoothing, "Slider8SmoothingRoll" },
                { HeaveIntensity, "Slider4Heave" },
                { HeaveSmoothing, "Slider9SmoothingHeave" },
                { EnvironmentIntensity, "Slider1Environment" },
                { EnvironmentSmoothing, "Slider6SmoothingEnvironment" },
                { InclinesDK2, "Slider13RoadIncAllocDK2" },
                { InclinesDK6, "Slider14RoadIncAllocDK6" },
                { SuspensionImpacts, "Slider15SuspensionImpacts" },
                { SensitivityImpacts, "Slider16SensitivitySuspensionImpacts" },
                { BoostImpacts, "Slider18BoostSuspensionImpacts"},
                { RoadVibration, "Slider5RoadVibrations" },
                { SensitivityRoad, "Slider17SensitivityRoadVibrations"},
                { BoostRoad, "Slider19BoostRoadVibrations"},
                { EngineVibration, "Slider10EvIntensity" },
                { EvDistribution, "Slider11EvDistribution" }
            };
        }

        internal Dictionary<string, double> GenerateDefaultParameters()
        {
            // Built fresh on each call, so callers may change the result without affecting later
            // calls.
            var profileParameters = new Dictionary<string, double>();

            foreach (var param in ParametersConverterXml)
            {
                // The XML name selects the default: for example, Pitch Intensity resolves to
                // AlgorithmsMotionPitch here, and its value is stored under Pitch Intensity.
                var value = MotionParameters.GetParameterDoubleDefault(param.Value);

                // Add cannot hit a duplicate key, because the keys come from
                // ParametersConverterXml and its keys are already unique.
                profileParameters.Add(param.Key, value);
            }

            // Holds one entry for each ParametersConverterXml entry, which is 23 with the maps as
            // built.
            return profileParameters;
        }
    }
}
