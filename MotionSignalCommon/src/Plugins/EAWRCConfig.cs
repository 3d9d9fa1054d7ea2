/*
 * Reads and edits the EA WRC telemetry config, and reads the schema version of a structure file.
 * RemoveNorneLia deletes the nornelia packet entry. UpdateUdpPort makes sure that entry exists
 * with the given port, turns off dBox, warns about port clashes, writes the file only when
 * something changed and returns a readable message. GetDortanexStructureVersion returns
 * versions.schema, or 0 on any failure. Every method rereads the file from disk, so nothing is
 * cached between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using BranelorLogger;

namespace Motion.Signal.Common.Plugins;

/// <summary>
/// Edits the game telemetry config JSON so that one UDP packet entry uses the "nornelia" structure.
/// </summary>
public class EAWRCConfig
{
    /// <summary>
    /// Holds the message built by UpdateUdpPort and is reset at the start of each call.
    /// </summary>
    public string _filePath;
    public string _log;

    public EAWRCConfig(string filePath)
    {
        _filePath = filePath;
    }

    public bool IsConfigAvailable()
    {
        return File.Exists(_filePath);
    }

    public void RemoveNorneLia()
    {
        if (!File.Exists(_filePath))
        {
            return;
        }
        
        string content;
        try
        {
            content = File.ReadAllText(_filePath);
        }
        catch 
        {
            return;
        }

        JsonNode configJson;
        try
        {
            configJson = JsonNode.Parse(content);
        }
        catch
        {
            return;
        }
        
        var isPortDefined = false;
        var i = 0;
        var portIndex = -1;
        // A missing udp or packets node throws NullReferenceException, and a packets value that
        // isn't an array throws InvalidOperationException, because no try surrounds this line.
        var udpPortsJsonArray = configJson["udp"]["packets"].AsArray();
        foreach (var jsonNode in udpPortsJsonArray.OfType<JsonObject>())
        {
            if ((string) jsonNode["structure"] == "nornelia")
            {
                // When several entries use the nornelia structure, portIndex ends at the last one,
                // and only that entry is removed.
                isPortDefined = true;
                portIndex = i;
            }

            i++;
        }
        if (isPortDefined == false)
        {
            return;
        }

        udpPortsJsonArray.RemoveAt(portIndex);

        // The whole document is serialized again with indentation and written back over the file.
        var options = new JsonSerializerOptions { WriteIndented = true };
        content = configJson.ToJsonString(options);

        File.WriteAllText(_filePath, content);
    }

    public string UpdateUdpPort(int port, out bool isUpdate)
    {
        isUpdate = false;
        _log = string.Empty;
        if (!File.Exists(_filePath))
        {
            // A missing file, a read failure or a parse failure each return only a message, with
            // isUpdate false and nothing written.
            _log = "The configuration file doesn't exist, please launch the game and exit to generate the file.";
            return _log;
        }

        string content;
        try
        {
            content = File.ReadAllText(_filePath);
        }
        catch (Exception e)
        {
            _log = "Unable to read configuration file.";
            BranelorLog.Log?.Error(_log + " Exception: " + e.Message);
            return _log;
        }

        JsonNode configJson;
        try
        {
            configJson = JsonNode.Parse(content);
        }
        catch (Exception e)
        {
            _log = "The configuration file is corrupted, please close the game, delete the configuration file then launch the game to generate a new one. " +
                   "The file is located here: " + _filePath + ".";
            BranelorLog.Log?.Error(_log + " Exception: " + e.Message);
            return _log;
        }
        
        var isPortDefined = false;
        isUpdate = false;
        var udpPortsJsonArray = configJson["udp"]["packets"].AsArray();
        var occupiedPorts = new List<int>();
        foreach (var jsonNode in udpPortsJsonArray.OfType<JsonObject>())
        {
            if ((string) jsonNode["structure"] == "nornelia")
            {
                isPortDefined = true;
                _log = "Nornelia detected in the configuration.";
                // A nornelia entry without a numeric port throws here. A different port is
                // overwritten in place and marks the file for saving.
                if (jsonNode["port"].GetValue<int>() != port)
                {
                    isUpdate = true;
                    jsonNode["port"] = port;
                    _log += $" The UDP port was changed to {port}.";
                }
                else
                {
                    _log += $" The UDP port is set to {port}.";
                }
            }
            else
            {
                // The other entries' ports are gathered only for the clash warning below and are
                // never changed.
                occupiedPorts.Add(jsonNode["port"].GetValue<int>());
            }
        }

        if (isPortDefined == false)
        {
            isUpdate = true;
            // The entry is appended only when no existing entry uses the nornelia structure, and
            // adding it always requires a save.
            var jsonNode = new JsonObject
            {
                { "structure", "nornelia" },
                { "packet", "session_update" },
                { "ip", "127.0.0.1" },
                { "port", port },
                { "frequencyHz", -1 },
                { "bEnabled", true }
            };
            udpPortsJsonArray.Add(jsonNode);
            _log = $"Adding Nornelia to the configuration with UDP port {port}.";
        }
        
        // The config must have a dBox object with a boolean bEnabled, or this throws. An enabled
        // dBox is turned off and counts as a change.
        if (configJson["dBox"]["bEnabled"].GetValue<bool>() == true)
        {
            isUpdate = true;
            configJson["dBox"]["bEnabled"] = false;
            _log += $" DBox motion disabled.";
        }

        if (occupiedPorts.Contains(port))
        {
            // A clash only adds a warning, and the chosen port is still written.
            _log += $" This port is currently assigned to another system. Please change to avoid a conflict.";
        }

        // Example: the entry already has port 5000, dBox is off and port 5000 is passed. isUpdate
        // stays false, so "Nornelia detected in the configuration. The UDP port is set to 5000."
        // is returned without writing.
        if (isUpdate == false) // Nothing to do.
        {
            return _log;
        }
        
        try
        { 
            var options = new JsonSerializerOptions { WriteIndented = true };
            content = configJson.ToJsonString(options);

            File.WriteAllText(_filePath, content);
            _log += $" Configuration saved.";
        }
        catch (Exception e)
        {
            // A write failure still returns the message, and isUpdate stays true even though
            // nothing was saved.
            _log += $" Unable to save the configuration file. Close other applications that are using it.";
            BranelorLog.Log.Error(_log + " Exception: " + e.Message);
            return _log;
        }

        return _log;
    }

    /// <summary>
    /// Returns 0 for a missing, unreadable or unparsable file and for a missing or non-integer
    /// versions.schema. A caller can't tell these cases from a real schema of 0.
    /// </summary>
    public static int GetDortanexStructureVersion(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return 0;
        }
        
        string content;
        try
        {
            content = File.ReadAllText(filePath);
        }
        catch 
        {
            return 0;
        }

        JsonNode dortanexStructureJson;
        try
        {
            dortanexStructureJson = JsonNode.Parse(content);
        }
        catch
        {
            return 0;
        }

        int structureVersion;
        try
        {
            structureVersion = dortanexStructureJson["versions"]["schema"].GetValue<int>();
        }
        catch
        {
            return 0;
        }

        return structureVersion;
    }
}
