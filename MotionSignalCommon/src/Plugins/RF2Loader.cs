/*
 * Installs a plug-in DLL into the Plugins folder under the game location that PluginLoader keeps
 * in its settings. The reference copy in the Plugins folder next to this application gives the
 * expected file version. An install copies it over the target when the target is absent or its
 * major or minor part does not match.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Motion.Signal.Common.Plugins
{
    public class RF2Loader : PluginLoader
    {
        private const string ApplicationName = "rFactor 2";
        private const string ApplicationExeName = "rFactor2";

        private const string PluginsFolder = "Plugins";
        private const string PluginDll = "DortanexMotionRF2.dll";
        private const string DortanexPluginsFolder = "Plugins";

        private string _pluginDllSource;

        private int _majorVersionExpected;
        private int _minorVersionExpected;

        public RF2Loader()
            : base(ApplicationName)
        {
            _applicationName = ApplicationName;
            _applicationExeName = ApplicationExeName;
            // Creates the target folder below Location if it is absent, since LoadPlugin makes
            // each listed folder.
            _folders = new List<string>() { PluginsFolder };
        }

        #region Overrides
        protected override void GetPluginSourcesAndExpectedVersion()
        {
            var startupPath = AppContext.BaseDirectory;
            _pluginDllSource = Path.Combine(startupPath, DortanexPluginsFolder, PluginDll);

            // Throws if the reference DLL is not next to the application, stopping LoadPlugin
            // before any process is ended.
            var versionInfo = FileVersionInfo.GetVersionInfo(_pluginDllSource);
            _majorVersionExpected = versionInfo.FileMajorPart;
            _minorVersionExpected = versionInfo.FileMinorPart;

            _pluginDllVersion = $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}";
        }

        protected override bool CheckIfInstallRequired()
        {
            var pluginDllPath = Path.Combine(_pluginFolderFinalPath, PluginDll);

            if (File.Exists(pluginDllPath))
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(pluginDllPath);
                // Build and revision parts are not compared, so a copy that differs only in those
                // counts as current.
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
            // The true argument allows overwriting an older copy; LoadPlugin has already ended a
            // running game process.
            System.IO.File.Copy(_pluginDllSource, pluginDllPath, true);

            return NewInstallLog();
        }
        #endregion
    }
}
