/*
 * Keeps the American Truck Simulator telemetry plugin DLL current in the game's plugins folder.
 * The expected version is read from the DLL bundled in the Plugins folder next to the executable.
 * The install check compares that version with the copy already in _pluginFolderFinalPath, and
 * Install overwrites it. GetPluginSourcesAndExpectedVersion must run before the other two
 * overrides, because it sets the source path and the expected version.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Motion.Signal.Common.Plugins;

namespace Motion.Signal.Common.Plugins;

public class ATSLoader : PluginLoader
{
    private const string ApplicationName = "American Truck Simulator";
    private const string ApplicationExeName = "amtrucks";
    private const string PluginsFolder = "plugins";
    private const string PluginDll = "NorneLiaCSC.dll";
    private const string DortanexPluginsFolder = "Plugins";
    private string _pluginDllSource;
    private int _majorVersionExpected;
    private int _minorVersionExpected;

    public ATSLoader() : base(ApplicationName)
    {
        _applicationName = ApplicationName;
        _applicationExeName = ApplicationExeName;
        _folders = new List<string> { PluginsFolder };
    }

    protected override void GetPluginSourcesAndExpectedVersion()
    {
        var executableFolder = AppContext.BaseDirectory;
        _pluginDllSource = Path.Combine(executableFolder, DortanexPluginsFolder, PluginDll);

        // FileVersionInfo.GetVersionInfo throws FileNotFoundException when the bundled DLL is
        // missing.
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
            // Only major and minor are compared, so copies that differ only in build or revision
            // count as current.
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
        var pluginDLLDestination = Path.Combine(_pluginFolderFinalPath, PluginDll);
        // Overwrite is allowed so an older DLL is replaced in place. The copy throws IOException
        // if the game holds the file open.
        File.Copy(_pluginDllSource, pluginDLLDestination, true);

        return NewInstallLog();
    }
}
