/*
 * Installs plug-ins and edits a game's telemetry configuration in temporary folders. An RF2Loader
 * subclass with a preset game folder is loaded twice through Load, which captures the one status
 * event of LoadNoWaitingForGame: the first load installs the DLL and the second only detects it.
 * An EAWRCConfig edits a seeded config.json through three port updates, which add an entry, move
 * its port, and then change nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Motion.Signal.Common.Plugins;

namespace Tests.Signal
{
    /// <summary>
    /// The plug-in loaders install from the Plugins folder beside the program into the game's
    /// folder; the EA WRC loader edits the game's telemetry configuration instead.
    /// </summary>
    [Collection(SignalCollection.Name)]
    public class PluginTests
    {
        /// <summary>
        /// An RF2 loader whose game folder is already known, as after the game was seen running.
        /// </summary>
        private class KnownRF2 : RF2Loader
        {
            /// <summary>
            /// Setting Location up front lets LoadNoWaitingForGame go straight to the copy step.
            /// </summary>
            public KnownRF2(string game)
            {
                Location = game;
            }
        }

        /// <summary>
        /// Single fails unless the loader raised exactly one status during the load.
        /// </summary>
        private static PluginStatusEventArgs Load(PluginLoader loader)
        {
            var statuses = new List<PluginStatusEventArgs>();
            loader.Status += (_, e) => statuses.Add(e);
            loader.LoadNoWaitingForGame();
            return statuses.Single();
        }

        [Fact]
        public void RF2PluginIsCopiedIntoTheGameFolderOnceThenDetected()
        {
            SignalSetup.Logging();
            // CreateTempSubdirectory adds a random suffix, so each run starts from an empty folder
            // and the first load must install.
            var game = Directory.CreateTempSubdirectory("rFactor 2").FullName;

            var first = Load(new KnownRF2(game));
            var second = Load(new KnownRF2(game));

            Assert.True(File.Exists(Path.Combine(game, "Plugins", "DortanexMotionRF2.dll")));
            Assert.True(first.Installed);
            Assert.StartsWith("New rFactor 2 plug-in was installed", first.Version);
            Assert.False(second.Installed);
            Assert.StartsWith("rFactor 2 plug-in detected", second.Version);
        }

        [Fact]
        public void EAWRCConfigGetsTheNorneliaPortAndDBoxOff()
        {
            SignalSetup.Logging();
            var config = Path.Combine(Directory.CreateTempSubdirectory("wrc").FullName, "config.json");
            // The seed already has port 20777 taken by a packet of another structure and dBox
            // enabled. That is why the first update reports the port as assigned to another system
            // and turns dBox off.
            File.WriteAllText(config, """{"udp":{"packets":[{"structure":"wrc","packet":"session_update","ip":"127.0.0.1","port":20777,"frequencyHz":-1,"bEnabled":true}]},"dBox":{"bEnabled":true}}""");
            var wrc = new EAWRCConfig(config);

            var added = wrc.UpdateUdpPort(20777, out var addedUpdate);
            var moved = wrc.UpdateUdpPort(20778, out var movedUpdate);
            // A repeat of the same port reports no update, so the out flag tells whether the call
            // changed the file.
            wrc.UpdateUdpPort(20778, out var keptUpdate);

            Assert.True(addedUpdate);
            Assert.Contains("Adding Nornelia to the configuration with UDP port 20777.", added);
            Assert.Contains("DBox motion disabled.", added);
            Assert.Contains("assigned to another system", added);
            Assert.True(movedUpdate);
            Assert.Contains("The UDP port was changed to 20778.", moved);
            Assert.False(keptUpdate);

            var json = JsonNode.Parse(File.ReadAllText(config));
            // Single proves that the second update moved the existing entry rather than adding
            // another.
            var nornelia = json["udp"]["packets"].AsArray().Single(p => (string)p["structure"] == "nornelia");
            Assert.Equal(20778, (int)nornelia["port"]);
            Assert.False((bool)json["dBox"]["bEnabled"]);
            // The structure file shipped beside the program carries the schema version the loader compares.
            Assert.Equal(1, EAWRCConfig.GetDortanexStructureVersion(Path.Combine(System.AppContext.BaseDirectory, "Plugins", "nornelia.json")));
        }
    }
}
