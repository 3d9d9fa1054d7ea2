using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Serialization;
using Motion.Signal.Common.Plugins;

namespace Tests.Signal
{
    /// <summary>
    /// The plug-in loaders install from the Plugins folder beside the program into the game's
    /// folder, remembered per user (XDG_DATA_HOME) or found in the user's documents (HOME/Documents).
    /// </summary>
    [Collection(SignalCollection.Name)]
    public class PluginTests
    {
        private static List<PluginStatusEventArgs> Load(PluginLoader loader)
        {
            var statuses = new List<PluginStatusEventArgs>();
            loader.Status += (_, e) => statuses.Add(e);
            loader.LoadNoWaitingForGame();
            return statuses;
        }

        private static void WithUserFolders(Action<string> test)
        {
            SignalSetup.Logging();
            var data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            var home = Environment.GetEnvironmentVariable("HOME");
            var temp = Directory.CreateTempSubdirectory("signal-plugins").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(temp, "data"));
            Environment.SetEnvironmentVariable("HOME", temp);
            try
            {
                test(temp);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        [Fact]
        public void RF2PluginIsCopiedIntoTheRememberedGameFolderOnceThenDetected()
        {
            WithUserFolders(temp =>
            {
                var game = Directory.CreateDirectory(Path.Combine(temp, "rFactor 2")).FullName;
                var settings = Directory.CreateDirectory(Path.Combine(temp, "data", "RenmeZa", "Plugins")).FullName;
                using (var writer = new StreamWriter(Path.Combine(settings, "PluginSettings.xml")))
                {
                    new XmlSerializer(typeof(Settings)).Serialize(writer, new Settings { Entries = new List<Entry> { new Entry { Key = "rFactor 2", Value = game } } });
                }

                var first = Load(new RF2Loader()).Single();
                var second = Load(new RF2Loader()).Single();

                Assert.True(File.Exists(Path.Combine(game, "Plugins", "DortanexMotionRF2.dll")));
                Assert.True(first.Installed);
                Assert.StartsWith("New rFactor 2 plug-in was installed", first.Version);
                Assert.False(second.Installed);
                Assert.DoesNotContain(Load(new XPlaneLoader()), s => s.Installed);
            });
        }

        [Fact]
        public void EAWRCConfigGetsTheNorneliaPortAndStructureAndDBoxOff()
        {
            WithUserFolders(temp =>
            {
                var telemetry = Directory.CreateDirectory(Path.Combine(temp, "Documents", "My Games", "WRC", "telemetry", "udp")).Parent.FullName;
                var config = Path.Combine(telemetry, "config.json");
                File.WriteAllText(config, """{"udp":{"packets":[{"structure":"wrc","packet":"session_update","ip":"127.0.0.1","port":20777,"frequencyHz":-1,"bEnabled":true}]},"dBox":{"bEnabled":true}}""");

                var added = Load(new EAWRCLoader(20777)).Single();
                var moved = Load(new EAWRCLoader(20778)).Single();
                var kept = Load(new EAWRCLoader(20778)).Single();

                Assert.True(added.Installed);
                Assert.Contains("Adding Nornelia to the configuration with UDP port 20777.", added.Version);
                Assert.Contains("DBox motion disabled.", added.Version);
                Assert.Contains("assigned to another system", added.Version);
                Assert.True(moved.Installed);
                Assert.Contains("The UDP port was changed to 20778.", moved.Version);
                Assert.False(kept.Installed);

                var json = JsonNode.Parse(File.ReadAllText(config));
                var nornelia = json["udp"]["packets"].AsArray().Single(p => (string)p["structure"] == "nornelia");
                Assert.Equal(20778, (int)nornelia["port"]);
                Assert.False((bool)json["dBox"]["bEnabled"]);
                Assert.Equal(1, EAWRCConfig.GetDortanexStructureVersion(Path.Combine(telemetry, "udp", "nornelia.json")));
            });
        }
    }
}
