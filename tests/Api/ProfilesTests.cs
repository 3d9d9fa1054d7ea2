/*
 * Drives ProfilesManager against real files in a fresh temporary folder per test, with a default
 * database under the data folder and user profile files under docs/RenmeZa. The tests cover
 * create, save as, open, open recent, rename, delete and folder navigation. They also check a
 * refused rename onto an existing file and that stored values are kept when the defaults gain a
 * parameter. A last test checks detection of a running process named like a game. Each test sets
 * the XDG variables through NewUserFolders just before it builds its managers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using API.Profiles;

namespace Tests.Api
{
    [Collection("MotionControlSystem")]
    public class ProfilesTests
    {
        private static readonly List<string> GameNames = new() { "F1 23", "DiRT Rally 2.0" };

        /// <summary>
        /// Returns a new dictionary on each call, so a test can add to its copy without touching
        /// the others.
        /// </summary>
        private static Dictionary<string, double> Defaults() => new() { { "Global", 50 }, { "Pitch Intensity", 40 } };

        // Per-user files and the profile folder go to a fresh temporary folder (set just before the
        // profiles are created, since other tests set XDG_DATA_HOME too).
        private static string NewUserFolders()
        {
            BranelorLogger.BranelorLog.Initialize();
            var root = Path.Combine(Path.GetTempPath(), "ApiProfiles" + Guid.NewGuid().ToString("N"));
            // Only the data folder is created here; the docs/RenmeZa folder is expected to exist
            // once Start has run.
            Directory.CreateDirectory(Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(root, "docs"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            return root;
        }

        [Fact]
        public void ProfileCommandsWorkOnRealFiles()
        {
            var root = NewUserFolders();
            var profiles = new ProfilesManager();
            // The last argument is false here; the process test passes true and waits for
            // GameDetected.
            profiles.Start(GameNames, Defaults(), false);

            // A fresh default database is created with the default values per game.
            Assert.True(File.Exists(Path.Combine(root, "data", "RenmeZa", "UserInterface", "Default.sqlite3")));
            var folder = Path.Combine(root, "docs", "RenmeZa");
            Assert.Equal(folder, profiles.CurrentDirectoryPath);
            profiles.LoadParameters("F1 23");
            Assert.Equal(50, profiles.Parameters["Global"]);

            profiles.NewFile = "Race.sqlite3";
            Assert.True(profiles.Create());
            // The recent list shows the name without its extension, in the first place.
            Assert.Equal("Race", profiles.RecentNames[0]);
            profiles.LoadParameters("F1 23");
            profiles.UpdateParameter("Global", 80);

            profiles.NewFile = "Copy.sqlite3";
            Assert.True(profiles.SaveAs());
            profiles.LoadParameters("F1 23");
            Assert.Equal(80, profiles.Parameters["Global"]);
            // Both files hold 80; Files lists exactly these two, without Default, and they are
            // sorted ordinally so that the order Files returns does not matter.
            Assert.Equal(new[] { "Copy.sqlite3", "Race.sqlite3" }, Sorted(profiles.Files));

            profiles.SelectedRecentName = "Default";
            Assert.True(profiles.OpenRecent());
            profiles.LoadParameters("F1 23");
            // Default still has its 50, so the earlier updates went only into the files that were
            // open at the time.
            Assert.Equal(50, profiles.Parameters["Global"]);

            profiles.SelectedFile = "Race.sqlite3";
            Assert.True(profiles.Open());
            profiles.LoadParameters("F1 23");
            Assert.Equal(80, profiles.Parameters["Global"]);

            // Saving onto the open file is refused, and that file stays open for tuning.
            profiles.NewFile = "Race.sqlite3";
            Assert.False(profiles.SaveAs());
            // Reading back 60 shows that the update went into Race.
            profiles.UpdateParameter("Global", 60);
            profiles.LoadParameters("F1 23");
            Assert.Equal(60, profiles.Parameters["Global"]);

            profiles.SelectedFile = "Race.sqlite3";
            profiles.NewFile = "Rally.sqlite3";
            Assert.True(profiles.Rename());
            profiles.SelectedFile = "Copy.sqlite3";
            // Rename and Delete both act on SelectedFile; afterwards only Rally is left.
            Assert.True(profiles.Delete());
            Assert.Equal(new[] { "Rally.sqlite3" }, Sorted(profiles.Files));

            // Creates "New Folder" inside the current folder; going into it and then up again
            // returns to docs/RenmeZa.
            Assert.True(profiles.CreateNewDirectory());
            Assert.True(Directory.Exists(Path.Combine(folder, "New Folder")));
            profiles.SelectedDirectory = "New Folder";
            Assert.True(profiles.GotoDirectory());
            Assert.Equal(Path.Combine(folder, "New Folder"), profiles.CurrentDirectoryPath);
            Assert.True(profiles.UpDirectory());
            Assert.Equal(folder, profiles.CurrentDirectoryPath);
        }

        [Fact]
        public void RenameToAnExistingNameKeepsBothFiles()
        {
            NewUserFolders();
            var profiles = new ProfilesManager();
            profiles.Start(GameNames, Defaults(), false);
            var folder = profiles.CurrentDirectoryPath;
            // These are plain text files, not databases, so their contents show afterwards whether
            // either file was touched.
            File.WriteAllText(Path.Combine(folder, "A.sqlite3"), "a");
            File.WriteAllText(Path.Combine(folder, "B.sqlite3"), "b");

            profiles.SelectedFile = "A.sqlite3";
            profiles.NewFile = "B.sqlite3";
            profiles.Rename();

            // After the refused rename, NewFile is set back to the selected file's name, and both
            // files keep their contents.
            Assert.Equal("A.sqlite3", profiles.NewFile);
            Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "A.sqlite3")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "B.sqlite3")));
        }

        [Fact]
        public void NewParameterIsAddedAndStoredValuesKept()
        {
            NewUserFolders();
            var profiles = new ProfilesManager();
            profiles.Start(GameNames, Defaults(), false);
            profiles.NewFile = "Old.sqlite3";
            Assert.True(profiles.Create());
            profiles.LoadParameters("DiRT Rally 2.0");
            profiles.UpdateParameter("Pitch Intensity", 75);

            var defaults = Defaults();
            defaults.Add("Roll Intensity", 30);
            // A second manager on the same folders, with one more parameter in its defaults than
            // the file was created with.
            var upgraded = new ProfilesManager();
            upgraded.Start(GameNames, defaults, false);
            upgraded.SelectedFile = "Old.sqlite3";
            Assert.True(upgraded.Open());
            upgraded.LoadParameters("DiRT Rally 2.0");

            // The stored 75 survives, and the added parameter gets its default of 30.
            Assert.Equal(75, upgraded.Parameters["Pitch Intensity"]);
            Assert.Equal(30, upgraded.Parameters["Roll Intensity"]);
        }

        [Fact]
        public void RunningGameProcessIsDetected()
        {
            var root = NewUserFolders();
            var fakeGame = Path.Combine(root, "F1_23");
            // A copy of /bin/sleep named F1_23, so that a process with that name runs; this needs
            // a Unix system.
            File.Copy("/bin/sleep", fakeGame);
            File.SetUnixFileMode(fakeGame, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            // The process sleeps 30 seconds, longer than the wait below, and is killed in finally.
            using var game = Process.Start(fakeGame, "30");
            var detected = new List<Games>();
            var profiles = new ProfilesManager();
            profiles.GameDetected += (_, e) => { lock (detected) detected.Add(e.Game); };
            try
            {
                profiles.Start(GameNames, Defaults(), true);
                // Waits up to about five seconds, in 50 rounds of 100 ms.
                for (var i = 0; i < 50 && !detected.Contains(Games.F1_23); i++)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // Detection is stopped before the process is killed, and the assertion runs after
                // both.
                profiles.Stop();
                game.Kill();
            }

            Assert.Contains(Games.F1_23, detected);
        }

        private static string[] Sorted(List<string> names)
        {
            var array = names.ToArray();
            Array.Sort(array, StringComparer.Ordinal);
            return array;
        }
    }
}
