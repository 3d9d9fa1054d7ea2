/*
 * Checks that DeviceInputSystem turns the wheel and pedal axes written to the DIRECTINPUT_DEVICES
 * text file into its two calculated outputs across a start, a restart and an unplug. Each axis
 * change is a rewrite of that file. A Data handler copies the first two calculated values into an
 * array, and WaitFor polls that array.
 */
using System;
using System.IO;
using System.Threading;
using API.RenmeZa;

namespace Tests.Api
{
    // The wheel and pedals come from the DirectInput stand-in's device file; DeviceInputSystem reads
    // the motion profile of the MotionControlSystem singleton.
    [Collection("MotionControlSystem")]
    public class DeviceInputTests
    {
        private const string Wheel = "Simucube 2 Pro";
        private const string Pedals = "Heusinkveld Sim Pedals Sprint";

        /// <summary>
        /// Writes both devices in one go: the wheel's X axis and the pedals' RotationX and
        /// RotationY, with every other axis 0.
        /// </summary>
        private static void Plug(string file, int x, int rx, int ry) =>
            File.WriteAllText(file, $"{Wheel}|{x}|0|0|0|0|0\n{Pedals}|0|0|0|{rx}|{ry}|0\n");

        private static void WaitFor(int[] output, int steering, int pedals)
        {
            // Polls for about two seconds (100 rounds of 20 ms) and stops early once both values
            // match; the Assert.Equal that follows then reports the last pair seen.
            for (var i = 0; i < 100 && (output[0] != steering || output[1] != pedals); i++)
            {
                Thread.Sleep(20);
            }

            Assert.Equal(new[] { steering, pedals }, output);
        }

        [Fact]
        public void WheelAndPedalsDriveTheControlsFromTheDeviceFile()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("api").FullName);
            var file = Path.Combine(Path.GetTempPath(), "ApiDevices" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICES", file);
            Assert.True(MotionControlSystem.Instance.LoadMotionProfile("DK2"));
            var parameters = MotionControlSystem.Instance.MotionParameters;
            // Port 53600 plus the process id modulo 500, e.g. id 1234 gives 53834; the range
            // 53600..54099 stays clear of the 53000..53499 range that LoadWithBoard in the motion
            // tests uses.
            parameters.SetParameterDouble("DisSrtaUdpPort", 53600 + Environment.ProcessId % 500);
            parameters.SetParameterDouble("DisThrottleMax", 50);
            parameters.SetParameterDouble("DisBrakesMax", 50);

            var dis = DeviceInputSystem.Instance;
            var output = new int[2];
            dis.Data += (_, e) => Array.Copy(e.Calculated, output, 2);
            // The file is written before Start, so both devices are already attached when Start
            // looks for them.
            Plug(file, 65535, 65535, 0);
            try
            {
                Assert.True(dis.Start());
                // The steering name is expected as "Simucube" alone, while the device line holds
                // the full name.
                Assert.Equal("Simucube", dis.SteeringDeviceName);
                Assert.Equal(Pedals, dis.PedalsDeviceName);
                Assert.Contains($"{Wheel} (Driving)", dis.DrivingDevices);
                WaitFor(output, 2000, 1750);

                // Leaving and entering the view again finds the devices again.
                dis.Stop();
                Assert.True(dis.Start());
                Plug(file, 0, 0, 65535);
                WaitFor(output, 1000, 1250);

                // Unplugged devices fall back to neutral.
                File.Delete(file);
                WaitFor(output, 1500, 1500);
            }
            finally
            {
                dis.Stop();
                File.Delete(file);
            }
        }
    }
}
