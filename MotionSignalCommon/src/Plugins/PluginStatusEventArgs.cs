/*
 * Carries the outcome of a plug-in load to Status handlers: whether the loader is waiting for the
 * game, whether a running game was ended, the game's name, whether an install happened, and a
 * message.
 */
using System;

namespace Motion.Signal.Common.Plugins
{
    public class PluginStatusEventArgs : EventArgs
    {
        public bool WaitForGame { get; set; }
        public bool GameClosed { get; set; } // If the game closed, it had to close, because this application cannot load the plugin trough proxy
        public string Game { get; set; }
        public bool Installed { get; set; }
        public string Version { get; set; }
        public string Log { get; set; }
        /// <summary>
        /// This overload always reports that the loader is not waiting.
        /// </summary>
        public PluginStatusEventArgs(bool gameClosed, string game, bool installed, string version)
        {
            GameClosed = gameClosed;
            Game = game;
            Installed = installed;
            // The string passed last is stored in Version; PluginLoader passes its log text
            // through it, and neither constructor sets Log.
            Version = version;
            WaitForGame = false;
        }

        public PluginStatusEventArgs(bool waitForGame, bool gameClosed, string game, bool installed, string version)
        {
            WaitForGame = waitForGame;
            GameClosed = gameClosed;
            Game = game;
            Installed = installed;
            Version = version;
        }
    }
}
