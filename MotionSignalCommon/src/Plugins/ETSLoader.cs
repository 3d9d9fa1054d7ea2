/*
 * Installs a plug-in DLL into the plugins folder under the game location that PluginLoader
 * remembers. The copy shipped in the Plugins folder beside this application supplies the expected
 * major and minor file version. The installed copy is replaced only when it is missing or its
 * major or minor version differs, so build and revision numbers do not matter.
 */
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

namespace Motion.Signal.Common.Plugins
{
    public class ETSLoader : PluginLoader
    {
        private const string ApplicationName = "Euro Truck Simulator 2";
        private const string ApplicationExeName = "eurotrucks2";

        private const string PluginsFolder = "plugins";
        private const string PluginDll = "DortanexMotionCSC.dll";
        private const string DortanexPluginsFolder = "Plugins";

        private string _pluginDllSource;

        private int _majorVersionExpected;
        private int _minorVersionExpected;

        public ETSLoader()
            : base(ApplicationName)
        {
            _applicationName = ApplicationName;
            _applicationExeName = ApplicationExeName;
            // One level below Location; LoadPlugin creates it if it is absent.
            _folders = new List<string>() { PluginsFolder };
        }

        #region Overrides
        protected override void GetPluginSourcesAndExpectedVersion()
        {
            var startupPath = AppContext.BaseDirectory;
            _pluginDllSource = Path.Combine(startupPath, DortanexPluginsFolder, PluginDll);

            // Throws if the shipped DLL is missing beside the application, which ends LoadPlugin
            // before any game process is touched.
            var versionInfo = FileVersionInfo.GetVersionInfo(_pluginDllSource);
            _majorVersionExpected = versionInfo.FileMajorPart;
            _minorVersionExpected = versionInfo.FileMinorPart;

            _pluginDllVersion = $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}";
        }

        protected override bool CheckIfInstallRequired()
        {
            // _pluginFolderFinalPath is set by LoadPlugin before this runs.
            var pluginDllPath = Path.Combine(_pluginFolderFinalPath, PluginDll);

            if (File.Exists(pluginDllPath))
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(pluginDllPath);
                if (versionInfo.FileMajorPart == _majorVersionExpected && versionInfo.FileMinorPart == _minorVersionExpected)
                {
                    return false;
                }
            }

            return true;
        }

        protected override string Install()
        {
            var pluginDllPath = Path.Combine(_pluginFolderFinalPath, PluginDll);
            // Overwrites any existing file; a running game process has already been ended by
            // LoadPlugin.
            System.IO.File.Copy(_pluginDllSource, pluginDllPath, true);

            return NewInstallLog();
        }
        #endregion
    }


}
