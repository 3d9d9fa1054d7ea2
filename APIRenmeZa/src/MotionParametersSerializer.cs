/*
 * Keeps motion parameters for one motion profile in two XML files: a writable active copy under
 * the user's local application data folder and a default copy shipped beside the program. The
 * constructor builds both paths and creates any missing folders. It also seeds the active file
 * from the default when the default exists and the active file does not. Serialize writes the
 * grouped dictionaries to the active file, and the private Deserialize reads either file back into
 * dictionaries keyed by group and then by parameter key. Only a read of the default file also
 * fills the DK2 and DK6 groups and rebuilds the link table, which DeserializeDefault hands back
 * after that read.
 */
using BranelorLogger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace API.RenmeZa
{
    public class MotionParametersSerializer
    {
        private readonly string _filePathActive;
        private readonly string _filePathDefault;
        private const string FileName = "MotionParameters.xml";
        private const string RenmeZaFolder = "RenmeZa";
        private const string MotionProfilesFolder  = "MotionProfiles";

        /// <summary>
        /// Links grouped by FromKey. This stays null until the first successful default read and is
        /// replaced on each later one; active reads leave it as it is.
        /// </summary>
        private Dictionary<string, List<Direct>> _linksDirect;

        /// <summary>
        /// Built once for the root type and reused by every read and write.
        /// </summary>
        private readonly XmlSerializer _serializer;

        public MotionParametersSerializer(string motionProfileFolderName)
        {
            // DoNotVerify returns the path even when the folder does not exist yet; the checks
            // below then create each level in turn: the RenmeZa folder, MotionProfiles, and the
            // profile folder.
            string localFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), RenmeZaFolder);
            if (!Directory.Exists(localFolder))
            {
                Directory.CreateDirectory(localFolder);
            }

            string activeFilePath = Path.Combine(localFolder, MotionProfilesFolder);
            if (!Directory.Exists(activeFilePath))
            {
                Directory.CreateDirectory(activeFilePath);
            }

            activeFilePath = Path.Combine(activeFilePath, motionProfileFolderName);
            if (!Directory.Exists(activeFilePath))
            {
                Directory.CreateDirectory(activeFilePath);
            }

            _filePathActive = Path.Combine(activeFilePath, FileName);

            // The shipped defaults live beside the program, not in the working directory, so
            // launching from another folder still finds them.
            _filePathDefault = Path.Combine(AppContext.BaseDirectory, MotionProfilesFolder, motionProfileFolderName, FileName);

            // A missing default is only logged. In that case no active file is created, and a
            // later read of a missing file returns null.
            if(!File.Exists(_filePathDefault))
            {
                BranelorLog.Log.Debug($"Unable to find the default motion parameters file: {_filePathDefault}");
            }
            else if (!File.Exists(_filePathActive))
            {
                // An existing active file is never replaced by the default, so values saved
                // earlier are kept across restarts.
                File.Copy(_filePathDefault, _filePathActive);
                BranelorLog.Log.Debug($"Creating new active motion parameters file from default.");
            }

            BranelorLog.Log.Debug($"Active path: {_filePathActive}, Default path: {_filePathDefault}");

            _serializer = new XmlSerializer(typeof(ListOfParameters));
        }

        /// <summary>
        /// Each of the five group keys read here must be in the dictionary, or the indexer throws.
        /// DK2, DK6 and the links are left null, so the active file holds none of them.
        /// </summary>
        public void Serialize(Dictionary<ParameterGroup, Dictionary<string, Parameter>> motionParameters)
        {
            // Passing false for append truncates the file, so each call replaces the whole active
            // file rather than adding to it.
            StreamWriter stream = new StreamWriter(_filePathActive, false);

            ListOfParameters listOfParameters = new ListOfParameters()
            {
                Actuators       = new List<Parameter>(motionParameters[ParameterGroup.Actuators].Values),
                Platform        = new List<Parameter>(motionParameters[ParameterGroup.Platform].Values),
                Algorithms      = new List<Parameter>(motionParameters[ParameterGroup.Algorithms].Values),
                EngineVibration = new List<Parameter>(motionParameters[ParameterGroup.EngineVibration].Values),
                DIS = new List<Parameter>(motionParameters[ParameterGroup.DIS].Values)
            };

            _serializer.Serialize(stream, listOfParameters);

            stream.Close();
        }

        /// <summary>
        /// Chooses the file by type, parses it, then turns each group list into a dictionary keyed
        /// by Parameter.Key.
        /// </summary>
        private Dictionary<ParameterGroup, Dictionary<string, Parameter>> Deserialize(MotionParametersType type)
        {
            string path = type == MotionParametersType.Active ? _filePathActive : _filePathDefault;
            Dictionary<ParameterGroup, Dictionary<string, Parameter>> motionParameters = new Dictionary<ParameterGroup, Dictionary<string, Parameter>>();

            // A missing file yields null rather than empty groups, so every caller of the public
            // reads must handle null.
            if (!File.Exists(path))
            {
                return null;
            }
            
            StreamReader streamReader = new StreamReader(path);
            ListOfParameters listOfParameters;

            // A parse error is logged and replaced by empty lists, so a damaged file reads as
            // every group being empty. LinksDirect stays null in that case, which the check
            // further down allows for.
            try
            {
                listOfParameters = (ListOfParameters)_serializer.Deserialize(streamReader);
            }
            catch
            {
                BranelorLog.Log.Error("Error during deserializing.");

                listOfParameters = new ListOfParameters()
                {
                    Actuators       = new List<Parameter>(),
                    Platform        = new List<Parameter>(),
                    Algorithms      = new List<Parameter>(),
                    EngineVibration = new List<Parameter>(),
                    DK2             = new List<Parameter>(),
                    DK6             = new List<Parameter>(),
                    DIS             = new List<Parameter>()
                };
            }
            
            streamReader.Close();

            Dictionary<string, Parameter> actuators  = new Dictionary<string, Parameter>();
            // Dictionary.Add throws on a repeated key, so two entries with the same Key in one
            // group make the whole read throw.
            foreach (Parameter parameter in listOfParameters.Actuators)
            {
                actuators.Add(parameter.Key, parameter);
            }
            motionParameters.Add(ParameterGroup.Actuators, actuators);

            Dictionary<string, Parameter> platform = new Dictionary<string, Parameter>();
            foreach (Parameter parameter in listOfParameters.Platform)
            {
                platform.Add(parameter.Key, parameter);
            }
            motionParameters.Add(ParameterGroup.Platform, platform);

            Dictionary<string, Parameter> algorithms = new Dictionary<string, Parameter>();
            foreach (Parameter parameter in listOfParameters.Algorithms)
            {
                algorithms.Add(parameter.Key, parameter);
            }
            motionParameters.Add(ParameterGroup.Algorithms, algorithms);

            Dictionary<string, Parameter> vibration = new Dictionary<string, Parameter>();
            foreach (Parameter parameter in listOfParameters.EngineVibration)
            {
                vibration.Add(parameter.Key, parameter);
            }
            motionParameters.Add(ParameterGroup.EngineVibration, vibration);

            Dictionary<string, Parameter> dis = new Dictionary<string, Parameter>();
            foreach (Parameter parameter in listOfParameters.DIS)
            {
                dis.Add(parameter.Key, parameter);
            }
            motionParameters.Add(ParameterGroup.DIS, dis);

            // Only the default file is read for DK2, DK6 and the links, so the dictionary from an
            // active read has five groups and one from a default read has seven.
            if(type == MotionParametersType.Default)
            {
                Dictionary<string, Parameter> dk2 = new Dictionary<string, Parameter>();
                foreach (Parameter parameter in listOfParameters.DK2)
                {
                    dk2.Add(parameter.Key, parameter);
                }
                motionParameters.Add(ParameterGroup.DK2, dk2);

                Dictionary<string, Parameter> dk6 = new Dictionary<string, Parameter>();
                foreach (Parameter parameter in listOfParameters.DK6)
                {
                    dk6.Add(parameter.Key, parameter);
                }
                motionParameters.Add(ParameterGroup.DK6, dk6);

                _linksDirect = new Dictionary<string, List<Direct>>();
                if (listOfParameters.LinksDirect != null)
                {
                    foreach (Direct direct in listOfParameters.LinksDirect)
                    {
                        // Several links may share a FromKey; each one is appended to that key's
                        // list in file order. For example, links A to B and A to C give the key A
                        // a list of two, in that order.
                        if (!_linksDirect.ContainsKey(direct.FromKey))
                        {
                            _linksDirect.Add(direct.FromKey, new List<Direct>() { direct });
                        }
                        else
                        {
                            _linksDirect[direct.FromKey].Add(direct);
                        }
                    }
                }
            }
            

            return motionParameters;
        }

        /// <summary>
        /// Reads the active file, returning null when it does not exist.
        /// </summary>
        public Dictionary<ParameterGroup, Dictionary<string, Parameter>> Deserialize()
        {
            return Deserialize(MotionParametersType.Active);
        }

        /// <summary>
        /// If the default file is missing, the return value is null and linksDirect is whatever an
        /// earlier default read left behind, or null if there was none.
        /// </summary>
        public Dictionary<ParameterGroup, Dictionary<string, Parameter>> DeserializeDefault(out Dictionary<string, List<Direct>> linksDirect)
        {
            var retVal = Deserialize(MotionParametersType.Default);

            linksDirect = _linksDirect;

            return retVal;
        }
    }
}
