/*
 * Installs the DCS export script and its DLL into Scripts and Hooks folders under the user's Saved
 * Games DCS folder. The bundled files come from the Plugins folder next to the executable, and
 * only the DLL's major and minor file version decides whether an install is needed. Install copies
 * both files and overwrites any existing copies. GetPluginSourcesAndExpectedVersion must run
 * first, because it sets both source paths and the expected version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Motion.Signal.Common.Plugins;

public class DCSLoader : PluginLoader
{
    private const string ApplicationName = "DCS";
    private static readonly string SavedGamesDCSFolder = Path.Combine("Saved Games", "DCS");
    private const string ScriptsFolder = "Scripts";
    private const string HooksFolder = "Hooks";
    private const string PluginScript = "NorneLia.lua";
    private const string PluginDll = "NorneLiaDCS.dll";
    private const string PluginsFolder = "Plugins";
    private string _pluginScriptSource;
    private string _pluginDllSource;
    private int _majorVersionExpected;
    private int _minorVersionExpected;

    public DCSLoader() : base(ApplicationName)
    {
        _applicationName = ApplicationName;
        _applicationExeName = ApplicationName; // DCS process is named DCS, and not DCS.exe
        _folders = new List<string> { ScriptsFolder, HooksFolder };

        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Location is set here from the user profile.
        Location = Path.Combine(userProfile, SavedGamesDCSFolder);
    }

    protected override void GetPluginSourcesAndExpectedVersion()
    {
        var executableFolder = AppContext.BaseDirectory;
        _pluginScriptSource = Path.Combine(executableFolder, PluginsFolder, PluginScript);
        _pluginDllSource = Path.Combine(executableFolder, PluginsFolder, PluginDll);

        // Only the DLL carries a version, so a changed Lua script alone does not trigger an
        // install.
        var dllVersion = FileVersionInfo.GetVersionInfo(_pluginDllSource);
        _majorVersionExpected = dllVersion.FileMajorPart;
        _minorVersionExpected = dllVersion.FileMinorPart;
        _pluginDllVersion = $"{dllVersion.FileMajorPart}.{dllVersion.FileMinorPart}";
    }

    protected override bool CheckIfInstallRequired()
    {
        var pluginDLLDestination = Path.Combine(_pluginFolderFinalPath, PluginDll);
        if (File.Exists(pluginDLLDestination))
        {
            var dllVersion = FileVersionInfo.GetVersionInfo(pluginDLLDestination);
            if (dllVersion.FileMajorPart == _majorVersionExpected &&
                dllVersion.FileMinorPart == _minorVersionExpected)
            {
                // Newest version already
                return false;
            }
        }

        return true;
    }

    protected override string Install()
    {
        var pluginScriptDestination = Path.Combine(_pluginFolderFinalPath, PluginScript);
        var pluginDLLDestination = Path.Combine(_pluginFolderFinalPath, PluginDll);

        // The script is copied first. If the DLL copy then fails, the new script is already in
        // place next to the old DLL.
        File.Copy(_pluginScriptSource, pluginScriptDestination, true);
        File.Copy(_pluginDllSource, pluginDLLDestination, true);

        return NewInstallLog();
    }
}
