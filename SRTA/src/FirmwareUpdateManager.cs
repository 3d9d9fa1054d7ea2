/*
 * Updates the controller's firmware over the link. The constructor picks a firmware file from the
 * Firmware folder beside the program and reads its version, together with a one-time hardware ID
 * request file. When the controller reports a different version, OnFirmwareVersion sets
 * FwUpdateStarted and asks the controller to shut down or to start the update. From then on
 * OnEmbedMotionState answers motion states with the next request and wakes the worker thread for
 * the Ready, Tick, Tock and Done states. After each wake-up the worker reads the latest motion
 * state and sends the file size, the next chunk or the activate command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BranelorLogger;

namespace SRTA
{
    internal class FirmwareUpdateManager
    {
        /// <summary>
        /// Wait/pulse object linking the state callbacks to the worker thread; it also guards
        /// _shutdownRequest.
        /// </summary>
        private readonly object                  _updateLocker        = new object();
        private          SrtaEncoder             _encoder;
        private          Thread                  _thread;
        private const    string                  FirmwareFolder            = "Firmware";
        private const    string                  FirmwareNamePrefix        = "sifw_";
        private const    string                  DevFirmwareName           = "devfw";
        private const    string                  DevHardwareNamePrefix     = "devhw_";
        private readonly string                  _folderPath;
        /// <summary>
        /// Zero means no usable firmware file, which disables automatic updates; ushort.MaxValue
        /// marks a development build.
        /// </summary>
        private readonly ushort                  _firmwareVersionWithInstaller;
        private          bool                    _isHwFilePresent;
        private readonly ushort                  _hwId;
        private          bool                    _shutdownRequest;
        /// <summary>
        /// Largest chunk per data packet. Example: a 3000-byte file goes out as 1468, 1468 and 64
        /// bytes on three successive Tick or Tock states.
        /// </summary>
        private const    uint                    MaxBytesToSend = 1468;
        private          string                  _fileName;
        private          uint                    _fileSize;
        private          uint                    _bytesSent;
        private          byte[]                  _fileBytes;
        private readonly object                  _embedStateLocker = new object();
        private          EmbedMotionStates       _embedMotionState;
        private readonly object                  _fwUpdateLocker = new object();
        private          bool                    _fwUpdateStarted;
        /// <summary>
        /// Set by the worker after activation and never cleared here, so an instance runs at most
        /// one automatic update.
        /// </summary>
        private volatile bool                    _fwUpdateDone;

        private EmbedMotionStates EmbedMotionState
        {
            get
            {
                lock (_embedStateLocker)
                {
                    return _embedMotionState;
                }
            }
            set
            {
                lock (_embedStateLocker)
                {
                    _embedMotionState = value;
                }
            }
        }

        public bool FwUpdateStarted
        {
            get
            {
                lock (_fwUpdateLocker)
                {
                    return _fwUpdateStarted;
                }
            }
            set
            {
                lock (_fwUpdateLocker)
                {
                    _fwUpdateStarted = value;
                }
            }
        }

        /// <summary>
        /// The state is stored before any pulse, so the worker, which reads EmbedMotionState after
        /// waking, acts on this state.
        /// </summary>
        internal void OnEmbedMotionState(object sender, EmbedStateEventArgs e)
        {
            var state = (EmbedMotionStates)e.State;
            EmbedMotionState = state;

            switch (state)
            {
                case EmbedMotionStates.FirmwareUpdateReady:
                    // Unlike Tick, Tock and Done below, Ready wakes the worker without checking
                    // FwUpdateStarted.
                    lock (_updateLocker)
                    {
                        Monitor.Pulse(_updateLocker);
                    }

                    break;

                case EmbedMotionStates.FirmwareUpdateTick:
                case EmbedMotionStates.FirmwareUpdateTock:
                case EmbedMotionStates.FirmwareUpdateDone:
                    // If these motion states are received and the start FW update flag was not yet set, 
                    // the update was started by another process: PC-Cla.
                    if (!FwUpdateStarted) break;
                    lock (_updateLocker)
                    {
                        Monitor.Pulse(_updateLocker);
                    }

                    break;

                case EmbedMotionStates.FirmwareUpdateActivated:
                    // The controller has taken the new firmware. Clearing the flag stops the
                    // Stanced, Motion, Homed and Landed cases from sending further Shutdown or
                    // FirmwareUpdateStarted requests.
                    FwUpdateStarted = false;
                    break;

                case EmbedMotionStates.Stanced:
                case EmbedMotionStates.Motion:
                    // If these motion states are received and the start FW update flag is set, the PC got
                    // the EmbedMotion update started response and needs to send the request to Shutdown.
                    if (!FwUpdateStarted) break;
                    _encoder.StateRequest(SrtaMotionStateRequests.Shutdown);
                    break;

                case EmbedMotionStates.Homed:
                case EmbedMotionStates.Landed:
                    // If these motion states are received and the start FW update flag is set, the PC got
                    // the EmbedMotion update started response and needs to send the request to FirmwareUpdateStarted.
                    if (FwUpdateStarted)
                    {
                        _encoder.StateRequest(SrtaMotionStateRequests.FirmwareUpdateStarted);
                    }
                    break;
                
                // Ignore other state indications
                case EmbedMotionStates.Initialize:
                case EmbedMotionStates.Stancing:
                case EmbedMotionStates.Landing:
                case EmbedMotionStates.Alarm:
                case EmbedMotionStates.Fault:
                case EmbedMotionStates.Shutdown:
                default:
                    break;
            }
        }

        internal FirmwareUpdateManager(SrtaEncoder encoder)
        {
            _encoder                = encoder;
            _fwUpdateStarted        = false;
            _fwUpdateDone           = false;
            _firmwareVersionWithInstaller = 0;
            _isHwFilePresent              = false;    
            _hwId                         = 0;
            // AppContext.BaseDirectory is the directory the program runs from.
            _folderPath = Path.Combine(AppContext.BaseDirectory, FirmwareFolder);
            if (!Directory.Exists(_folderPath))
            {
                BranelorLog.Log.Error($"Firmware folder at {_folderPath} is missing");
                return;
            }

            string[] files = Directory.GetFiles(_folderPath);
            if (files.Length == 0)
            {
                BranelorLog.Log.Error($"Firmware file missing at {_folderPath}");
                return;
            }

            bool   wasFwFileFound = false;
            string fwFile         = string.Empty;
            string hwFile         = string.Empty;
            // Matching is by substring of the full path. A devfw file sets _fileName and version
            // ushort.MaxValue. A sifw_ file's version is parsed after the loop and, when valid,
            // replaces both. A devhw_ file is deleted at once, so its ID request is used only by
            // this instance.
            foreach (string file in files)
            {
                if (file.Contains(DevFirmwareName))
                {
                    _fileName              = Path.GetFileName(file);
                    _firmwareVersionWithInstaller = ushort.MaxValue;
                    BranelorLog.Log.Debug($"Development FW detected.");
                    continue;
                }
                if (file.Contains(FirmwareNamePrefix))
                {
                    wasFwFileFound = true;
                    fwFile    = Path.GetFileName(file);
                    continue;
                }

                if (file.Contains(DevHardwareNamePrefix))
                {
                    _isHwFilePresent = true;
                    hwFile = Path.GetFileNameWithoutExtension(file);
                    File.Delete(file);
                }
            }

            if (wasFwFileFound)
            {
                string strFileName       = Path.GetFileNameWithoutExtension(fwFile);
                int    fileNamePrefixLen = FirmwareNamePrefix.Length;
                // Example: sifw_312.bin gives "sifw_312", and the text after the 5-character
                // prefix, "312", becomes version 312. Non-numeric text or a value above 65535
                // fails the parse.
                if (!ushort.TryParse(strFileName.Substring(fileNamePrefixLen, strFileName.Length - fileNamePrefixLen),
                                     out _firmwareVersionWithInstaller))
                {
                    BranelorLog.Log.Error("Unable to get FW version from file: " + fwFile);
                    // TryParse has written 0 on failure, so automatic updates stay off even if a
                    // development file set MaxValue; this return also skips the hardware-ID step.
                    return;
                }

                _fileName = fwFile;
                BranelorLog.Log.Debug($"FW version with installer: {_firmwareVersionWithInstaller}");
            }

            if (_isHwFilePresent)
            {
                string strFileName       = hwFile;
                int    fileNamePrefixLen = DevHardwareNamePrefix.Length;
                // Example: devhw_7 (extension already stripped) gives "7" and hardware ID 7.
                if (!ushort.TryParse(strFileName.Substring(fileNamePrefixLen, strFileName.Length - fileNamePrefixLen),
                                     out _hwId))
                {
                    BranelorLog.Log.Error("Unable to get HW ID from file: " + hwFile);
                    return;
                }
                BranelorLog.Log.Debug($"HW ID request: {_hwId}");

            }
        }

        internal void OnSrtaProcessorState(object sender, SrtaProcessorEventArgs e)
        {
            // A fresh connection clears any update flag left over, so the next version report
            // decides again.
            if (e.State != SrtaProcessorState.EmbedConnected) return;
            FwUpdateStarted = false;
        }

        internal void OnFirmwareVersion(ushort firmwareVersion)
        {
            EmbedMotionStates motionState = EmbedMotionState;
            // Don't bother if there is an update in progress (by someone else).
            if (motionState == EmbedMotionStates.FirmwareUpdateTick    ||
                motionState == EmbedMotionStates.FirmwareUpdateTock    ||
                motionState == EmbedMotionStates.FirmwareUpdateDone)
            {
                return;
            }
            // Example: installer version 312 and reported 311 start an update, while with a
            // development file every reported version other than 65535 does. Once _fwUpdateDone is
            // set, this branch is skipped and only the hardware-ID step can run.
            if (!_fwUpdateDone              &&
                _firmwareVersionWithInstaller > 0 && 
                firmwareVersion != _firmwareVersionWithInstaller)
            {
                BranelorLog.Log.Debug($"Old FW version: {firmwareVersion}, updating to FW version: {_firmwareVersionWithInstaller}");
                FwUpdateStarted = true;
                // Here the controller is first asked to shut down; a later Homed or Landed report
                // to OnEmbedMotionState then sends FirmwareUpdateStarted.
                if (motionState == EmbedMotionStates.Motion ||
                    motionState == EmbedMotionStates.Stanced)
                {
                    _encoder.StateRequest(SrtaMotionStateRequests.Shutdown);
                    return;
                }

                // Other states, such as Stancing, Landing or Fault, get no request now, but the
                // flag stays set so later state reports carry the update forward.
                if (motionState == EmbedMotionStates.Initialize ||
                    motionState == EmbedMotionStates.Homed ||
                    motionState == EmbedMotionStates.Landed ||
                    motionState == EmbedMotionStates.Shutdown ||
                    motionState == EmbedMotionStates.Alarm)
                {
                    _encoder.StateRequest(SrtaMotionStateRequests.FirmwareUpdateStarted);
                }

                return;
            }

            // Reached only when no update is needed; the flag is cleared first so the ID is set
            // and the board reset once.
            if (_isHwFilePresent)
            {
                _isHwFilePresent = false;
                _encoder.SetHwId(_hwId);
                _encoder.ResetBoard();
            }
        }

        internal void Start()
        {
            _thread = new Thread(FirmwareUpdate);
            _thread.Start();
            BranelorLog.Log.Debug("Done");
        }

        internal void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            lock (_updateLocker)
            {
                _shutdownRequest = true;
                Monitor.Pulse(_updateLocker);
            }


            // Waits up to 3 seconds; the result is only logged.
            bool res = _thread.Join(3000);
            BranelorLog.Log.Debug($"Done, _thread.Join result: {res}");
        }

        /// <summary>
        /// A manual update is accepted only while the controller is in Shutdown; the started flag
        /// is set, so the Tick and Tock handlers send the file.
        /// </summary>
        internal bool Update(string firmwareFileName)
        {
            if (EmbedMotionState != EmbedMotionStates.Shutdown) return false;
            _fileName = firmwareFileName;
            FwUpdateStarted = true;
            _encoder.StateRequest(SrtaMotionStateRequests.FirmwareUpdateStarted);
            return true;
        }

        /// <summary>
        /// Each pulse handles one step chosen by the motion state read at that moment, so the
        /// controller paces the sequence: Ready once, Tick or Tock per chunk, then Done.
        /// </summary>
        private void FirmwareUpdate()
        {
            while (true)
            {
                lock (_updateLocker)
                {
                    // A Stop that came while the thread was busy is seen before waiting again.
                    if(!_shutdownRequest) Monitor.Wait(_updateLocker);
                    if(_shutdownRequest) return;
                }
                switch (EmbedMotionState)
                {
                    case EmbedMotionStates.FirmwareUpdateReady:
                        // SendFileSize loads the whole file into _fileBytes; resetting _bytesSent
                        // afterwards makes the first Write start at byte 0.
                        SendFileSize();
                        _bytesSent = 0;
                        break;
                    
                    case EmbedMotionStates.FirmwareUpdateTick:
                    case EmbedMotionStates.FirmwareUpdateTock:
                        Write();
                        break;
                    
                    case EmbedMotionStates.FirmwareUpdateDone:
                        _encoder.ActivateFirmware();
                        _fwUpdateDone = true;
                        break;

                }
            }
        }

        /// <summary>
        /// Reads the entire file into memory; on a short read it logs and sends no size.
        /// </summary>
        private void SendFileSize()
        {
            string fileName     = Path.Combine(_folderPath, _fileName);
            var fileInfo = new FileInfo(fileName);
            // Convert.ToUInt32 throws for a length beyond the uint range.
            _fileSize = Convert.ToUInt32(fileInfo.Length);
            BranelorLog.Log.Debug($"Size of file {_fileName} is {_fileSize}");
            _fileBytes = new byte[_fileSize];
            var reader = new StreamReader(fileName);
            int bytesRead = reader.BaseStream.Read(_fileBytes, 0, Convert.ToInt32(fileInfo.Length));
            if (bytesRead != _fileSize)
            {
                BranelorLog.Log.Error($"Error reading file, bytes read is {bytesRead}");
                return;
            }

            _encoder.SendFirmwareFileSize(_fileSize);
        }

        private void Write()
        {
            // Remaining bytes, capped at MaxBytesToSend. Once the whole file has gone out, an
            // extra Tick or Tock computes 0 and reaches the error branch.
            uint bytesToSend = _fileSize - _bytesSent;
            if (bytesToSend > MaxBytesToSend) bytesToSend = MaxBytesToSend;
            if (bytesToSend > 0)
            {
                _encoder.SendFirmwareFileData(bytesToSend, _fileBytes, _bytesSent);
                _bytesSent += bytesToSend;
            }
            else
            {
                BranelorLog.Log.Error("Bytes to send is equal or less than zero.");
            }
        }
    }
}
