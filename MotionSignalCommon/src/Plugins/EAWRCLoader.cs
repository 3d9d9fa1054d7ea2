/*
 * Keeps EA WRC sending telemetry to this application. Edits go through EAWRCConfig, and the game's
 * structure file is matched to the bundled one. The expected version is the bundled file's schema
 * number with a minor part of 0. CheckIfInstallRequired writes the game config at once, if its
 * port or dBox setting needs changing, and compares schema numbers. Install copies the structure
 * file only when the numbers differ. Otherwise it just labels the config message with the
 * application name. DetectedLog appends that same message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Motion.Signal.Common.Plugins;

public class EAWRCLoader : PluginLoader
{
    private const string ApplicationName = "EA SPORTS™ WRC";
    private const string ApplicationExeName = "WRC";
    private const string MyGamesFolder = "My Games";
    /// <summary>
    /// The config file is Documents\My Games\WRC\telemetry\config.json, and the structure file goes
    /// to udp\nornelia.json under the plugin folder.
    /// </summary>
    private static readonly string WRCFolder = Path.Combine("WRC", "telemetry");
    private const string ConfigFile = "config.json";
    private static readonly string PacketStructure = Path.Combine("udp", "nornelia.json");
    private const string PluginFile = "nornelia.json";
    private const string DortanexPluginsFolder = "Plugins";
    private readonly EAWRCConfig _config;
    private readonly int _udpPort;
    private bool _isStructureUpdate;
    private string _log;
    private string _pluginDllSource;
    private int _majorVersionExpected;
    private int _minorVersionExpected;

    public EAWRCLoader(int udpPort) : base(ApplicationName)
    {
        _udpPort = udpPort;
        
        _applicationName = ApplicationName;
        _applicationExeName = ApplicationExeName;
        _folders = new List<string> { WRCFolder };
        
        var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        Location = Path.Combine(myDocuments, MyGamesFolder);

        _config = new EAWRCConfig(Path.Combine(Location, WRCFolder, ConfigFile));
    }
    
    protected override void GetPluginSourcesAndExpectedVersion()
    {
        var executableFolder = AppContext.BaseDirectory;
        _pluginDllSource = Path.Combine(executableFolder, DortanexPluginsFolder, PluginFile);

        _majorVersionExpected = EAWRCConfig.GetDortanexStructureVersion(_pluginDllSource);
        _minorVersionExpected = 0;
        _pluginDllVersion = $"{_majorVersionExpected}.{_minorVersionExpected}";
    }

    protected override bool CheckIfInstallRequired()
    {
        // This call already saves the game config when the port or dBox needed changing, before
        // Install runs. Its message is kept for Install and DetectedLog.
        _log = _config.UpdateUdpPort(_udpPort, out var isUpdate);

        var structureVersion = EAWRCConfig.GetDortanexStructureVersion(Path.Combine(_pluginFolderFinalPath, PacketStructure));
        // Both sides read 0 when a file is missing or unreadable. For example, a bundled schema of
        // 3 and no installed file give 0 != 3, so the file is copied. If both files are
        // unreadable, nothing is copied.
        _isStructureUpdate = structureVersion != _majorVersionExpected;

        return isUpdate || _isStructureUpdate;
    }

    protected override string Install()
    {
        if (_isStructureUpdate)
        {
            var pluginFileDestination = Path.Combine(_pluginFolderFinalPath, PacketStructure);
            // File.Copy does not create folders, so the udp subfolder must already exist under the
            // plugin folder.
            File.Copy(_pluginDllSource, pluginFileDestination, true);
            _log = $" {NewInstallLog()} {_log}";
        }
        else
        {
            // With no structure copy, the only change reported is the config message, prefixed
            // with the application name.
            _log = _applicationName + ", " + _log;
        }
        
        return _log;
    }

    protected override string DetectedLog()
    {
        // _log is null until CheckIfInstallRequired runs. Concatenation treats null as empty, so
        // only a trailing space is added.
        return base.DetectedLog() + " " + _log;
    }
}
