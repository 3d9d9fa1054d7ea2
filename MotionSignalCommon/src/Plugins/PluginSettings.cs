/*
 * Keeps a key-to-value string map as an XML file in a Plugins subfolder of the user's local
 * application data folder, creating the folders on demand. Entries are written as a list of Entry
 * attributes under a PluginSettings root and read back into a dictionary keyed by Entry.Key. The
 * constructor ensures the folders and at least an empty file exist, so Deserialize normally finds
 * a file. A file that cannot be parsed is logged and read as an empty map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Motion.Signal.Common.Plugins
{
    // Concrete classes used for seralizer and deseralizer
    public class Entry
    {
        /// <summary>
        /// Key and Value are written as XML attributes of each entry element.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; } = string.Empty;

        [XmlAttribute]
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// The root element is named PluginSettings rather than after the class.
    /// </summary>
    [XmlRoot("PluginSettings")]
    public class Settings
    {
        public List<Entry> Entries { get; set; }
    }

    internal class PluginSettings
    {
        private readonly string _filePathActive;

        private const string FileName = "PluginSettings.xml";
        private const string RenmeZaFolder = "RenmeZa";
        private const string PluginsFolder = "Plugins";

        private readonly XmlSerializer _serializer;

        internal PluginSettings()
        {
            // Files are stored in the %LocalApplicationData%\RenmeZa\Plugins directory

            var localAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), RenmeZaFolder);
            if (!Directory.Exists(localAppData))
            {
                _ = Directory.CreateDirectory(localAppData);
            }

            var filesPath = Path.Combine(localAppData, PluginsFolder);
            if (!Directory.Exists(filesPath))
            {
                _ = Directory.CreateDirectory(filesPath);
            }

            _filePathActive = Path.Combine(filesPath, FileName);

            BranelorLogger.BranelorLog.Log.Debug("Plugin settings path: " + _filePathActive);

            // One serializer for Settings is built per instance and reused for every read and
            // write.
            _serializer = new XmlSerializer(typeof(Settings));
            // If no file, create with empty list
            if (!File.Exists(_filePathActive))
            {
                var empty = new Dictionary<string, Entry>();
                Serialize(empty);
                BranelorLogger.BranelorLog.Log.Debug("Creating blank plug-ins settings file.");
            }
        }

        // Dictionaries, which are much faster, are desearialized from an XML list.
        // Each entry is a key-value object.

        internal void Serialize(Dictionary<string, Entry> entries)
        {
            // The false argument means overwrite: each save replaces the whole file with the
            // dictionary's current values.
            var writer = new StreamWriter(_filePathActive, false);
            var container = new Settings
            {
                Entries = new List<Entry>(entries.Values)
            };

            _serializer.Serialize(writer, container);
            writer.Close();
        }

        internal Dictionary<string, Entry> Deserialize()
        {
            if (!File.Exists(_filePathActive))
            {
                // Null only when the file has been removed since construction.
                return null;
            }

            var reader = new StreamReader(_filePathActive);

            Settings settings;

            try
            {
                settings = (Settings)_serializer.Deserialize(reader);
            }
            catch
            {
                BranelorLogger.BranelorLog.Log.Error("Error during deserializing.");
                // An unreadable file yields an empty map, and the next save replaces the file with
                // only what is in memory.
                settings = new Settings { Entries = new List<Entry>() };
            }

            reader.Close();

            // Generate dictionary
            var entries = new Dictionary<string, Entry>();
            foreach (var element in settings.Entries)
            {
                // Dictionary.Add throws on a repeated key, so a file holding two entries with the
                // same key cannot be loaded.
                entries.Add(element.Key, element);
            }

            return entries;
        }
    }
}
