/*
 * Exercises the view-model layer: the wire format of ViewUpdates and UserAction, and a
 * ViewModelManager on the DK2 profile that serves clients over named pipes and, with remote UI
 * enabled, over UDP. StartManager gives each test a fresh data folder. It also uses reflection on
 * the manager's _servers list to replace the servers before Start with ones on pipe names unique
 * to the run. Each client is subscribed with Listen before it starts, and WaitFor scans the
 * collected updates for one that matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using API.RenmeZa;
using API.ViewModelClient;
using API.ViewModelCommon;
using API.ViewModelServer;

namespace Tests.Core
{
    // The view-model manager drives the MotionControlSystem singleton.
    [Collection("MotionControlSystem")]
    public class CoreTests
    {
        private class Updates : ViewUpdates
        {
            public void Add(ViewBasic control) => AddControl(control);
        }

        [Fact]
        public void WireModelRoundTrip()
        {
            var sent = new Updates();
            sent.Add(new ViewNumerical { Key = "N", Value = 2.5, Minimum = 1, Maximum = 3, Increment = 0.1 });
            sent.Add(new ViewToggle { Key = "T", IsOn = true, OnLabel = "On" });
            var selection = new ViewSelection { Key = "S", ItemSelected = "b" };
            selection.Items.AddRange(new[] { "a", "b" });
            sent.Add(selection);
            // The selection goes both through AddControl and into the Selection list; the received
            // copy is expected to hold a single selection.
            sent.Selection.Add(selection);

            var received = new ViewUpdates(sent.Serialize());
            Assert.Equal(2.5, received.Numerical.Single().Value);
            Assert.Equal("N", received.Numerical.Single().Key);
            Assert.True(received.Toggle.Single().IsOn);
            Assert.Equal(new[] { "a", "b" }, received.Selection.Single().Items);

            // A Bool-typed action accepts true, while a Double-typed one refuses the int 1.
            var action = new UserAction { Key = "K", Action = UserActions.SetItem, Type = API.ViewModelCommon.ValueType.Bool };
            Assert.True(action.SetValue(true));
            Assert.False(new UserAction { Type = API.ViewModelCommon.ValueType.Double }.SetValue(1));
            var back = new UserAction(action.Serialize());
            // After the round trip the action reads as ItemSelected rather than SetItem, and true
            // comes back as a Value of 1.0.
            Assert.Equal(UserActions.ItemSelected, back.Action);
            Assert.Equal(1.0, back.Value);
        }

        [Fact]
        public void PipeClientGetsSimpleUiAndItsGameSelectionComesBack()
        {
            var (manager, pipe) = StartManager(null);
            // The pipe name is the stem plus 0, which is the first server's name.
            var client = new ViewModelClient(pipe);
            var updates = Listen(client);
            try
            {
                client.Start("SimpleUI");
                // The first update holding Selection1Game is taken as the full view, and it must
                // list F1 23.
                var full = WaitFor(updates, u => Selection(u, "Selection1Game") != null);
                Assert.Contains("F1 23", Selection(full, "Selection1Game").Items);

                client.SendToServer(new UserAction { Key = "Selection1Game", Action = UserActions.SetItem, Type = API.ViewModelCommon.ValueType.String, StringValue = "F1 23" });
                WaitFor(updates, u => Selection(u, "Selection1Game")?.ItemSelected == "F1 23");
                // Choosing the display name F1 23 sets MotionSignalSource to F1_23 in the
                // singleton's parameters.
                Assert.Equal("F1_23", MotionControlSystem.Instance.MotionParameters.GetParameterString("MotionSignalSource"));
                // No collected update may have shown the modal message box.
                lock (updates) Assert.DoesNotContain(updates, u => Selection(u, ViewModelBase.ModalMessageBox)?.IsVisible == true);
            }
            finally
            {
                client.Stop();
                manager.Stop();
            }
        }

        [Fact]
        public void LoaderServesDorvaTiaWhoseBaseClassIsInAnotherDll()
        {
            var (manager, pipe) = StartManager(null);
            var client = new ViewModelClient(pipe);
            var updates = Listen(client);
            try
            {
                client.Start("DorvaTia");
                // Waits for a view that contains the DisState control, then checks that the game
                // selection is in it too.
                var full = WaitFor(updates, u => u.Basic.Any(b => b.Key == "DisState"));
                Assert.Contains(full.Selection, s => s.Key == "Selection1Game");
            }
            finally
            {
                client.Stop();
                manager.Stop();
            }
        }

        [Fact]
        public void CloseButtonAsksTheServiceToStop()
        {
            var (manager, pipe) = StartManager(null);
            var stopping = new ManualResetEventSlim();
            manager.Stopping += stopping.Set;
            var client = new ViewModelClient(pipe);
            var updates = Listen(client);
            try
            {
                client.Start("SimpleUI");
                WaitFor(updates, u => u.Basic.Any(b => b.Key == "Button2Close"));
                client.SendToServer(new UserAction { Key = "Button2Close", Action = UserActions.ButtonPress });
                // Only the request to stop is checked here; the manager itself is stopped in
                // finally.
                Assert.True(stopping.Wait(5000));
            }
            finally
            {
                client.Stop();
                manager.Stop();
            }
        }

        [Fact]
        public void RemoteUiOverUdpConnectsUpdatesAndDisconnects()
        {
            // 44000 plus the process id modulo 1000, e.g. id 1234 gives 44234.
            var port = 44000 + Environment.ProcessId % 1000;
            // The edit turns RemoteUiIsEnabled from 0 to 1 and puts the run's port wherever the
            // value 50010 appears in the profile.
            var (manager, _) = StartManager(xml => xml
                .Replace("Key=\"RemoteUiIsEnabled\" Value=\"0\"", "Key=\"RemoteUiIsEnabled\" Value=\"1\"")
                .Replace("Value=\"50010\"", $"Value=\"{port}\""));
            // The third entry of the manager's _servers list is taken as the UDP server, and it is
            // read after Start.
            var udpServer = Servers(manager)[2];
            BranelorLogger.RemoteLog.Initialize(); // as the UI host does before it builds a client
            var client = new ViewModelClient("127.0.0.1", "127.0.0.2", port);
            var updates = Listen(client);
            try
            {
                client.Start("SimpleUI");
                WaitFor(updates, u => Selection(u, "Selection1Game") != null);
                client.SendToServer(new UserAction { Key = "Selection1Game", Action = UserActions.SetItem, Type = API.ViewModelCommon.ValueType.String, StringValue = "DiRT Rally 2.0" });
                WaitFor(updates, u => Selection(u, "Selection1Game")?.ItemSelected == "DiRT Rally 2.0");
            }
            finally
            {
                // Only the client stops here; the manager is stopped below, once the server has
                // seen the client leave, so that its stop can be timed.
                client.Stop();
            }

            // Status is a non-public instance property, so it is read by reflection and polled for
            // up to about two seconds.
            var status = udpServer.GetType().GetProperty("Status", BindingFlags.NonPublic | BindingFlags.Instance);
            for (var i = 0; i < 100 && (Status)status.GetValue(udpServer) != Status.Disconnected; i++) Thread.Sleep(20);
            Assert.Equal(Status.Disconnected, status.GetValue(udpServer));

            // A stop right after the client left must not wait on the heartbeat listener.
            var watch = Stopwatch.StartNew();
            manager.Stop();
            Assert.True(watch.ElapsedMilliseconds < 2000, $"Stop took {watch.ElapsedMilliseconds} ms");
        }

        // The manager with its pipe servers on names of this test run (the program's names are constants).
        private static (ViewModelManager, string) StartManager(Func<string, string> editProfile)
        {
            var dataHome = Directory.CreateTempSubdirectory("core").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            // With an edit, the DK2 MotionParameters.xml from the build folder is written,
            // changed, into the fresh data folder's RenmeZa/MotionProfiles/DK2 before the manager
            // starts on DK2.
            if (editProfile != null)
            {
                var active = Path.Combine(dataHome, "RenmeZa", "MotionProfiles", "DK2");
                Directory.CreateDirectory(active);
                var xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MotionProfiles", "DK2", "MotionParameters.xml"));
                File.WriteAllText(Path.Combine(active, "MotionParameters.xml"), editProfile(xml));
            }

            var manager = new ViewModelManager();
            // The servers must be swapped before Start, so that the manager starts the ones on the
            // private names.
            var pipe = UsePrivatePipes(manager, "CoreTests");

            manager.Start("DK2");
            return (manager, pipe + 0);
        }

        /// <summary>
        /// Swaps the manager's pipe servers for servers on a pipe name of this run; returns the name's stem.
        /// </summary>
        internal static string UsePrivatePipes(ViewModelManager manager, string prefix)
        {
            var servers = Servers(manager);
            // The process id plus a new Guid in N format (32 hex digits) keeps the names apart
            // across runs and calls.
            var pipe = $"{prefix}{Environment.ProcessId}_{Guid.NewGuid():N}";
            for (var i = 0; i < servers.Count; i++)
            {
                // Each server is rebuilt as the same type through its non-public constructor that
                // takes one string, named stem plus index, e.g. stem S gives S0, S1, S2; writing
                // into the list that Servers returns replaces the manager's own entries.
                servers[i] = Activator.CreateInstance(servers[i].GetType(), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { pipe + i }, null);
            }

            return pipe;
        }

        /// <summary>
        /// Returns the manager's private _servers list itself, so changes made through it reach the
        /// manager.
        /// </summary>
        private static IList Servers(ViewModelManager manager) =>
            (IList)typeof(ViewModelManager).GetField("_servers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);

        private static List<ViewUpdates> Listen(ViewModelClient client)
        {
            var updates = new List<ViewUpdates>();
            // The list is locked here and in WaitFor, since updates arrive while the test reads
            // them.
            client.ViewUpdates += (_, e) => { lock (updates) updates.Add(e.Updates); };
            return updates;
        }

        private static ViewSelection Selection(ViewUpdates updates, string key) => updates.Selection.FirstOrDefault(s => s.Key == key);

        private static ViewUpdates WaitFor(List<ViewUpdates> updates, Func<ViewUpdates, bool> match)
        {
            // Waits up to about ten seconds, in 500 rounds of 20 ms, and returns the first
            // collected update that matches, checking again each round.
            for (var i = 0; i < 500; i++)
            {
                lock (updates)
                {
                    var found = updates.FirstOrDefault(match);
                    if (found != null) return found;
                }
                Thread.Sleep(20);
            }

            // The count shows how many updates had arrived before the timeout.
            throw new TimeoutException($"no matching update among {updates.Count}");
        }
    }
}
