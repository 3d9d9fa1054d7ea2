/*
 * Wraps one shared DirectInput8 object that finds attached devices by name, opens them and reads
 * their state on request. DeviceReader calls InitializeDevice with a name fragment and keeps the
 * returned GUID. Its reader thread then passes that GUID to GetDrivingUpdates about every few
 * milliseconds. Opened devices are kept in dictionaries keyed by instance GUID. Each read polls
 * the device and re-acquires it when the poll fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Vortice.DirectInput;
using static BranelorLogger.BranelorLog;

namespace Controls.Common
{
    public sealed class DIInputDevice
    {
        private readonly IDirectInput8 _directInput;
        private Dictionary<Guid, IDirectInputDevice8> _keyboardDevices;
        private Dictionary<Guid, IDirectInputDevice8> _drivingDevices;

        public DIInputDevice()
        {
            // One DirectInput8 object serves all enumeration and device creation for the process,
            // since only the static Instance is ever constructed in this code.
            _directInput = DInput.DirectInput8Create();
            _keyboardDevices = new Dictionary<Guid, IDirectInputDevice8>();
            _drivingDevices = new Dictionary<Guid, IDirectInputDevice8>();
        }

        public static DIInputDevice Instance
        {
            get
            {
                return _instance;
            }
        }

        private static readonly DIInputDevice _instance = new DIInputDevice();

        /// <summary>
        /// Foreground cooperation ties acquisition of the keyboard to the given window being
        /// active, and a 16-entry buffer holds the key events read by GetBufferedKeyboardData.
        /// </summary>
        private void InitializeKeyboardDevice(IDirectInput8 directInput, Guid guid, IntPtr windowhandle)
        {
            var device = directInput.CreateDevice(guid);
            device.SetCooperativeLevel(windowhandle, CooperativeLevel.NonExclusive | CooperativeLevel.Foreground);
            device.Properties.BufferSize = 16;

            if (directInput.IsDeviceAttached(guid))
            {
                if (device.SetDataFormat<RawKeyboardState>().Success)
                {
                    _keyboardDevices.Add(guid, device);
                }
            }
        }

        /// <summary>
        /// Background cooperation lets the device be read without an active window, which
        /// InitializeDevice relies on by passing IntPtr.Zero. Absolute axis mode makes
        /// GetCurrentJoystickState report positions rather than movement since the last read.
        /// </summary>
        private void InitializeDrivingDevice(IDirectInput8 directInput, Guid guid, IntPtr windowhandle)
        {
            var device = directInput.CreateDevice(guid);
            device.SetCooperativeLevel(windowhandle, CooperativeLevel.NonExclusive | CooperativeLevel.Background);
            device.Properties.AxisMode = DeviceAxisMode.Absolute;
            device.Properties.BufferSize = 16;
            
            if (directInput.IsDeviceAttached(guid))
            {
                if (device.SetDataFormat<RawJoystickState>().Success)
                {
                    // Replaces a device opened before, so a device opened again after a reader
                    // Stop is stored.
                    _drivingDevices[guid] = device;
                }
            }
        }

        public Guid InitializeDevice(string key)
        {
            // The first attached device whose instance name contains the key wins, and the match
            // is a case-sensitive substring test. For example, the key "Pedals" matches an
            // instance name "USB Pedals".
            foreach (var device in _directInput.GetDevices(DeviceClass.All, DeviceEnumerationFlags.AttachedOnly))
            {
                // The try also covers opening the device, so a device that throws while being read
                // or opened is logged and the search moves on.
                try
                {
                    if (device.InstanceName.Contains(key))
                    {
                        InitializeDrivingDevice(_directInput, device.InstanceGuid, IntPtr.Zero);
                        return device.InstanceGuid;
                    }
                }
                catch (Exception)
                {
                    HighFreqLog.Debug("DIInputDevice::GetDevices, can't get instance name and type, moving on.");
                }
            }

            // Guid.Empty means no match, and DeviceReader.AddDrivingDevice treats it as failure.
            return Guid.Empty;
        }

        public List<string> GetDevices()
        {
            var devicesList = new List<string>();

            foreach (var device in _directInput.GetDevices(DeviceClass.All, DeviceEnumerationFlags.AttachedOnly))
            {
                try
                {
                    devicesList.Add($"{device.InstanceName} ({device.Type})");
                }
                catch (Exception)
                {
                    HighFreqLog.Debug("DIInputDevice::GetDevices, can't get instance name and type, moving on.");
                }
            }

            return devicesList;
        }

        public void GetKeyboardUpdates()
        {
            foreach (var device in _keyboardDevices.Values)
            {
                // A failed poll usually means the device is not acquired, so one Acquire is tried.
                // If that also fails the method returns, and keyboards later in the dictionary are
                // not read on this call.
                if (device.Poll().Failure)
                {
                    if (device.Acquire().Failure)
                    {
                        return;
                    }
                }

                try
                {
                    var bufferedData = device.GetBufferedKeyboardData();

                    if (bufferedData.Length > 0)
                    {
                        Console.WriteLine(bufferedData[0].ToString());
                    }
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
            }


        }

        /// <summary>
        /// Returns null for an unknown GUID, a failed acquire or an exception. The reader stores
        /// that null as the device's state for the current cycle.
        /// </summary>
        public JoystickState GetDrivingUpdates(Guid key)
        {
            if (!_drivingDevices.ContainsKey(key))
            {
                return null;
            }

            var device = _drivingDevices[key];

            if (device.Poll().Failure)
            {
                if (device.Acquire().Failure)
                {
                    return null;
                }
            }

            try
            {
                return device.GetCurrentJoystickState();
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }

            return null;
        }
    }
}
