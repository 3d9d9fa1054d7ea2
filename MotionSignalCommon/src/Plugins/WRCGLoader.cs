/*
 * Sets up UDP telemetry for a game by editing its UserSettings.cfg instead of copying a DLL. The
 * location is fixed under the user profile's Documents, My Games folder, and the folder list adds
 * WRCG beneath it. The file counts as configured only when four exact lines are present: rate,
 * address, enable flag, and the port passed to the constructor. Otherwise the first existing line
 * for each of those settings is removed, the four lines are appended, and the file is rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Motion.Signal.Common.Plugins
{
    public class WRCGLoader : PluginLoader
    {
        private const string ApplicationName = "WRCG";

        private static readonly string MyGamesFolder = Path.Combine("Documents", "My Games");
        private const string WRCGFolder = "WRCG";
        private const string ConfigFile = "UserSettings.cfg";

        /// <summary>
        /// Verify matches these as whole lines, so spacing or case that differs from these strings
        /// counts as missing.
        /// </summary>
        private const string Telemetry1 = "WRC.Telemetry.TelemetryRate = 60;";     // Rate [Hz]
        private const string Telemetry2 = "WRC.Telemetry.TelemetryAdress = \"127.0.1.1\";";        // Used when remote PC or loopback
        private const string Telemetry3 = "WRC.Telemetry.EnableTelemetry = true;";

        /// <summary>
        /// Prefixes that Remove uses to find an existing line for each setting, whatever value it
        /// holds.
        /// </summary>
        private const string Telemetry1Variable = "WRC.Telemetry.TelemetryRate";
        private const string Telemetry2Variable = "WRC.Telemetry.TelemetryAdress";
        private const string Telemetry3Variable = "WRC.Telemetry.EnableTelemetry";
        private const string Telemetry4Variable = "WRC.Telemetry.TelemetryPort";

        private readonly string _udpTelemetry;
        /// <summary>
        /// Working copy of the config file's lines, filled by ReadLines and written back by
        /// SaveConfiguration.
        /// </summary>
        private readonly List<string> _configFileLines;

        public WRCGLoader(int udpPort)
            : base(ApplicationName)
        {
            _applicationName = ApplicationName;
            // The process name and the display name are the same string.
            _applicationExeName = ApplicationName;
            _folders = new List<string>() { WRCGFolder };

            // The WRC generation games are using the all users folder. Thus no need to ask for the game path.
            var documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Assigned after the base constructor has created the settings entry, so each
            // construction saves this path to the settings file if it differs.
            Location = Path.Combine(documentsFolder, MyGamesFolder);
            // For example, port 5000 gives the line WRC.Telemetry.TelemetryPort = 5000;
            _udpTelemetry = $"WRC.Telemetry.TelemetryPort = {udpPort};";
            _configFileLines = new List<string>();
        }

        /// <summary>
        /// No version is read; the fixed text is used only in the status messages.
        /// </summary>
        protected override void GetPluginSourcesAndExpectedVersion()
        {
            // No version checking required for the WRCG at startup at this moment
            _pluginDllVersion = "1.0";
        }

        protected override bool CheckIfInstallRequired()
        {
            var filePath = Path.Combine(_pluginFolderFinalPath, ConfigFile);
            if (File.Exists(filePath))
            {
                // Loads the file so Verify checks its current lines.
                ReadLines(filePath);
                if (Verify())
                {
                    return false;
                }
                return true;
            }

            return true;
        }

        protected override string Install()
        {
            var filePath = Path.Combine(_pluginFolderFinalPath, ConfigFile);

            // If the file is absent, ReadLines leaves the list as it is, which is empty on a fresh
            // loader, so a new file holding just the four lines is created.
            ReadLines(filePath);
            // Sort out all the known sub configs.
            AddTelemetryConfiguration();
            SaveConfiguration(filePath);

            return NewInstallLog();
        }

        private void ReadLines(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            var readAllLines = File.ReadAllLines(filePath);

            // Cleared only after a successful read, so repeated calls do not stack lines.
            _configFileLines.Clear();

            foreach (var line in readAllLines)
            {
                _configFileLines.Add(line);
            }
        }

        

        /// <summary>
        /// The else-if chain stops at the first missing line, and the result matches requiring all
        /// four.
        /// </summary>
        private bool Verify()
        {
            bool verified = true;
            if (!_configFileLines.Contains(Telemetry1))
            {
                verified = false;
            }
            else if (!_configFileLines.Contains(Telemetry2))
            {
                verified = false;
            }
            else if (!_configFileLines.Contains(Telemetry3))
            {
                verified = false;
            }
            else if (!_configFileLines.Contains(_udpTelemetry))
            {
                verified = false;
            }

            return verified;
        }

        private void Remove(string searchString)
        {
            // Only the first line whose trimmed start begins with the prefix is removed; any
            // second copy of the setting stays.
            var index = _configFileLines.FindIndex(line => line.TrimStart().StartsWith(searchString));
            if (index >= 0)
            {
                _configFileLines.RemoveAt(index);
            }
        }

        private void AddTelemetryConfiguration()
        {
            // Old lines go first so that each managed setting then appears once from this pass,
            // appended at the end of the file.
            Remove(Telemetry1Variable);
            Remove(Telemetry2Variable);
            Remove(Telemetry3Variable);
            Remove(Telemetry4Variable);

            _configFileLines.Add(Telemetry1);
            _configFileLines.Add(Telemetry2);
            _configFileLines.Add(Telemetry3);
            _configFileLines.Add(_udpTelemetry);
        }

        private void SaveConfiguration(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // Lines that were not removed keep their original order ahead of the appended
            // telemetry lines.
            File.WriteAllLines(filePath, _configFileLines);
        }
    }
}
