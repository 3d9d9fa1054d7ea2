/*
 * Shared steps for putting a game plug-in in place. The game's folder is stored per game id in the
 * settings file, the subclass's folder list is appended to it, and the subclass decides whether an
 * install is needed and carries it out. LoadNoWaitingForGame reports "not installed" when the
 * stored folder does not exist. LoadWithWaitingForGame instead starts a thread that polls once a
 * second for the game process and records its folder from the main module path. Before installing,
 * a running instance of the game is killed and waited for, and each outcome is reported through
 * the Status event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Motion.Signal.Common.Plugins
{
    public abstract class PluginLoader
    {
        private bool ShutdownRequest 
        { 
            get
            {
                lock (_shutdownLocker)
                {
                    return _shutdownRequest;
                }
            } 
            set
            {
                lock (_shutdownLocker)
                {
                    _shutdownRequest = value;
                }
            }
        }

        protected List<string> _folders;

        protected string _applicationName;
        protected string _applicationExeName;

        protected string _pluginDllVersion;
        protected string _pluginFolderFinalPath;

        /// <summary>
        /// Reads and writes the settings entry for this game id; a write saves the whole settings
        /// file only when the value changes.
        /// </summary>
        protected string Location
        {
            get
            {
                return _entries[_gameId].Value;
            }
            set
            {
                if (_entries[_gameId].Value != value)
                {
                    _entries[_gameId].Value = value;
                    _pluginSettings.Serialize(_entries);
                }
            }
        }

        private readonly PluginSettings _pluginSettings;
        private readonly string _gameId;
        /// <summary>
        /// Keyed by game id; the constructor makes sure an entry for _gameId exists, so Location
        /// never looks up a missing key.
        /// </summary>
        private readonly Dictionary<string, Entry> _entries;

        private bool _isGameClosed;

        private Thread _waitThread;
        private bool _shutdownRequest;
        private readonly object _shutdownLocker = new object();

        /// <summary>
        /// Raised from LoadPlugin, which may run on the waiting thread, so handlers can be called
        /// off the caller's thread.
        /// </summary>
        public event EventHandler<PluginStatusEventArgs> Status;

        #region Public Methods

        /// <summary>
        /// A new game id gets an empty location and is saved at once, so later runs find the key.
        /// </summary>
        public PluginLoader(string gameId)
        {
            _gameId = gameId;

            _pluginSettings = new PluginSettings();
            _entries = _pluginSettings.Deserialize();

            // Check if key exists, add new if not
            if (!_entries.ContainsKey(gameId))
            {
                var entry = new Entry()
                {
                    Key = gameId,
                    Value = string.Empty,
                };

                _entries.Add(gameId, entry);
                _pluginSettings.Serialize(_entries);
            }
        }

        public void LoadNoWaitingForGame()
        {
            // An empty Location also fails Directory.Exists, so an unknown path ends up here as
            // well.
            if (!Directory.Exists(Location))
            {
                Status?.Invoke(this, new PluginStatusEventArgs(false, _applicationName, false, string.Empty));
                return;
            }

            LoadPlugin();
        }

        public void LoadWithWaitingForGame()
        {
            // If the game path is unknown
            if (Location == string.Empty || !Directory.Exists(Location))
            {
                // Reports that the loader is waiting, then polls for the game on a separate
                // thread, where the install happens once the game is found.
                Status?.Invoke(this, new PluginStatusEventArgs(true, false, _applicationName, false, string.Empty));
                // Cleared before each new wait so that a flag left by an earlier StopWaiting does
                // not end this one at once.
                ShutdownRequest = false;
                _waitThread = new Thread(WaitForApplication);
                _waitThread.Start();
                return;
            }

            LoadPlugin();
        }

        public void StopWaiting()
        {
            // Only signals and joins a live waiting thread, and the join gives up after three
            // seconds.
            if (_waitThread != null && _waitThread.IsAlive)
            {
                ShutdownRequest = true;
                _waitThread.Join(3000);
            }
        }

        #endregion


        #region Abstract
        protected abstract void GetPluginSourcesAndExpectedVersion();
        protected abstract bool CheckIfInstallRequired();
        protected abstract string Install();
        #endregion

        #region Private Methods

        private void LoadPlugin()
        {
            var pluginFolderTemp = Location;

            // Iterate and build the plugin path
            foreach (var folder in _folders)
            {
                // Folders append in list order, each created if absent, e.g. Location, Resources,
                // plugins, ...
                pluginFolderTemp = Path.Combine(pluginFolderTemp, folder);
                if (!Directory.Exists(pluginFolderTemp))
                {
                    Directory.CreateDirectory(pluginFolderTemp);
                }
            }

            // The subclass overrides called below read this path, so it must be set before them.
            _pluginFolderFinalPath = pluginFolderTemp;

            // Order matters: the expected version has to be read before CheckIfInstallRequired
            // compares against it.
            GetPluginSourcesAndExpectedVersion();

            // Already up to date: the status reports "detected" with installed false, and any
            // running game is left alone.
            if (!CheckIfInstallRequired())
            {
                Status?.Invoke(this, new PluginStatusEventArgs(false, _applicationName, false, DetectedLog()));
                return;
            }

            Process[] gameProcesses = null;
            try
            {
                gameProcesses = Process.GetProcessesByName(_applicationExeName);
            }
            catch (Exception ex)
            {
                BranelorLogger.BranelorLog.Log.Error(ex, $"Trying to get process by name: {_applicationExeName}");
            }

            _isGameClosed = false;
            if (gameProcesses != null && gameProcesses.Length != 0)
            {
                // Only the first matching process is ended; WaitForExit has no time limit, so this
                // call blocks until that process exits.
                gameProcesses[0].Kill();
                gameProcesses[0].WaitForExit();
                _isGameClosed = true;
            }

            var log = Install();
            // GameClosed tells the handler whether the game was ended for this install.
            Status?.Invoke(this, new PluginStatusEventArgs(_isGameClosed, _applicationName, true, log));
        }

        protected string NewInstallLog()
        {
            return $"New {_applicationName} plug-in was installed, version {_pluginDllVersion}.";
        }

        protected virtual string DetectedLog()
        {
            return $"{_applicationName} plug-in detected, version {_pluginDllVersion}.";
        }

        /// <summary>
        /// Polls for the game process until it is found or StopWaiting sets the flag. Reading
        /// MainModule can throw for a process this one cannot inspect; the catch logs it and
        /// retries after a second.
        /// </summary>
        private void WaitForApplication()
        {
            Process[] gameProcesses = null;
            bool pluginLoaded = false;
            while (!ShutdownRequest)
            {
                gameProcesses = null;
                try
                {
                    gameProcesses = Process.GetProcessesByName(_applicationExeName);

                    if (gameProcesses != null && gameProcesses.Length != 0)
                    {
                        // Get the game path
                        var gamePath = gameProcesses[0].MainModule.FileName;

                        // Saving Location persists the game folder, so later calls find an
                        // existing directory and go straight to LoadPlugin.
                        Location = Path.GetDirectoryName(gamePath);
                        pluginLoaded = true;
                        // Ends the loop after this pass, the same flag that StopWaiting sets from
                        // outside.
                        ShutdownRequest = true;
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    BranelorLogger.BranelorLog.Log.Error(ex, $"Trying to get process by name: {_applicationExeName}");
                    Thread.Sleep(1000);
                }
            }

            // LoadPlugin runs on this thread, so its Status event and any process kill happen
            // here.
            if (pluginLoaded)
            {
                LoadPlugin();
            }
        }
        #endregion
    }
}
