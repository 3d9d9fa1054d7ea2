/*
 * Reads the joystick state of the registered devices on a background thread and raises Data with
 * the results after each pass. Devices are registered by name with AddDrivingDevice before Start.
 * Stop ends the thread and forgets every registration, so devices must be added again before the
 * next Start. The GUID map is shared with the thread under a lock, and the shutdown flag is
 * guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Vortice.DirectInput;

namespace Controls.Common
{
    public class DeviceReader
    {
        private DIInputDevice _diDevices;
        private Thread _deviceThread;
        private Dictionary<string, Guid> _deviceGuids;

        private Dictionary<string, JoystickState> _controlsData;
        public event EventHandler<ControlsDataEventArgs> Data;
        private ControlsDataEventArgs _eventArgs;

        #region Thread Shutdown

        private readonly object _shutdownLocker = new object();

        private bool _shutdownRequest;

        private bool ShutdownRequest
        {
            get
            {
                lock (_shutdownLocker) { return _shutdownRequest; }
            }
            set
            {
                lock (_shutdownLocker) { _shutdownRequest = value; }
            }
        }

        #endregion

        public DeviceReader()
        {
            _diDevices = DIInputDevice.Instance;
            _deviceGuids = new Dictionary<string, Guid>();
        }

        /// <summary>
        /// A key that is already registered returns true without opening the device again.
        /// Otherwise DIInputDevice searches for a device name containing the key.
        /// </summary>
        public bool AddDrivingDevice(string deviceKey)
        {
            if (_deviceGuids.ContainsKey(deviceKey))
            {
                return true;
            }

            var guid = _diDevices.InitializeDevice(deviceKey);

            if (guid == Guid.Empty)
            {
                return false;
            }

            lock (_deviceGuids)
            {
                _deviceGuids.Add(deviceKey, guid);
            }

            return true;
        }

        public virtual void Start()
        {
            // Each registered key starts with a null state until the thread's first read. Keys
            // added after Start are put into the dictionary by the indexer on the next pass.
            _controlsData = new Dictionary<string, JoystickState>();
            _eventArgs = new ControlsDataEventArgs();

            foreach (var key in _deviceGuids)
            {
                _controlsData.Add(key.Key, null);
            }

            ShutdownRequest = false;
            _deviceThread = new Thread(ReadJoystickData);
            _deviceThread.Start();
        }

        public virtual void Stop()
        {
            if (_deviceThread != null && _deviceThread.IsAlive)
            {
                ShutdownRequest = true;
                // Waits at most 3000 ms for the loop to see the flag and exit.
                _deviceThread.Join(3000);
            }

            lock (_deviceGuids)
            {
                _deviceGuids.Clear();
            }
        }

        private void ReadJoystickData()
        {
            while (!ShutdownRequest)
            {
                List<KeyValuePair<string, Guid>> devices;
                lock (_deviceGuids)
                {
                    // The loop reads from a snapshot copy, so AddDrivingDevice or Stop can change
                    // the map while devices are being read.
                    devices = new List<KeyValuePair<string, Guid>>(_deviceGuids);
                }

                foreach (var device in devices)
                {
                    _controlsData[device.Key] = _diDevices.GetDrivingUpdates(device.Value);
                }

                // The same dictionary and event-args objects are reused on every pass. Handlers
                // run on this thread, and the next pass overwrites the values they were given.
                _eventArgs.AddData(_controlsData);
                Data?.Invoke(this, _eventArgs);
                Thread.Sleep(3);
            }
        }
    }
}
