/*
 * Installs the X-Plane plug-in file by supplying the three steps the base loader calls in order.
 * The base class first builds the target folder from _folders under the stored game location. This
 * class then reads the version of the bundled copy and compares its major and minor parts with any
 * installed copy. When they differ, or nothing is installed, it copies the bundled file over the
 * installed one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Motion.Signal.Common.Plugins
{
    /// <summary>
    /// Installs the X-Plane plug-in into Resources\plugins\DortanexMotionXPlane\64, creating each
    /// level as needed.
    /// </summary>
    public class XPlaneLoader : PluginLoader
    {
        /// <summary>
        /// Also passed to the base constructor as the settings key, so changing it orphans the
        /// stored game folder.
        /// </summary>
        private const string ApplicationName = "X-Plane 11";
        /// <summary>
        /// Process lookup uses this name without extension to find and close a running game before
        /// copying.
        /// </summary>
        private const string ApplicationExeName = "X-Plane";

        private const string ResourcesFolder = "Resources";
        private const string PluginsFolder = "plugins";
        private const string DortanexMotionFolder = "DortanexMotionXPlane";
        private const string Plugin64Folder = "64";

        private const string PluginDll = "win.xpl";
        private const string DortanexPluginsFolder = "Plugins";

        private string _pluginDllSource;

        private int _majorVersionExpected;
        private int _minorVersionExpected;

        public XPlaneLoader()
            : base(ApplicationName)
        {
            _applicationName = ApplicationName;
            _applicationExeName = ApplicationExeName;
            // Order gives the nested path; reordering changes where win.xpl goes.
            _folders = new List<string>() { ResourcesFolder, PluginsFolder, DortanexMotionFolder, Plugin64Folder };
        }

        #region Overrides
        protected override void GetPluginSourcesAndExpectedVersion()
        {
            var startupPath = AppContext.BaseDirectory;
            // The source mirrors the target layout under this executable's Plugins folder.
            _pluginDllSource = Path.Combine(startupPath, DortanexPluginsFolder, DortanexMotionFolder, Plugin64Folder, PluginDll);

            // Throws if the bundled file is missing, which ends LoadPlugin before any check or
            // copy.
            var versionInfo = FileVersionInfo.GetVersionInfo(_pluginDllSource);
            _majorVersionExpected = versionInfo.FileMajorPart;
            _minorVersionExpected = versionInfo.FileMinorPart;

            // For example, major 1 and minor 4 give "1.4", which the install and detected logs
            // report.
            _pluginDllVersion = $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}";
        }

        protected override bool CheckIfInstallRequired()
        {
            // LoadPlugin sets _pluginFolderFinalPath first, e.g.
            // <game>\Resources\plugins\DortanexMotionXPlane\64.
            var pluginDllPath = Path.Combine(_pluginFolderFinalPath, PluginDll);

            if (File.Exists(pluginDllPath))
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(pluginDllPath);
                // Only major and minor decide whether win.xpl is replaced.
                if (versionInfo.FileMajorPart == _majorVersionExpected && versionInfo.FileMinorPart == _minorVersionExpected)
                {
                    return false;
                }
            }

            // An absent installed file also lands here, so a first run always installs.
            return true;
        }

        protected override string Install()
        {
            var pluginDllPath = Path.Combine(_pluginFolderFinalPath, PluginDll);
            // Replaces any existing win.xpl after any running game was closed.
            System.IO.File.Copy(_pluginDllSource, pluginDllPath, true);

            return NewInstallLog();
        }
        #endregion
    }
}
