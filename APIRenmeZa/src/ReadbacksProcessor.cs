/*
 * Turns raw integer readbacks from the device, and plugin status events, into string dictionaries
 * keyed by ReadbackKeys, and keeps a running average of signal processing time. Process decodes
 * the hardware type and firmware from one packed value and raises HardwareId when that readback is
 * present. Each method clears and refills its own reused dictionary, so a caller holding an
 * earlier result sees it change on the next call.
 */
using Motion.Signal.Common.Plugins;
using System;
using System.Collections.Generic;

namespace API.RenmeZa
{
    internal class ReadbacksProcessor
    {
        public event EventHandler<SystemReadbacksEventArgs> HardwareId;
        private readonly Dictionary<string, string> _readbacks;
        private readonly Dictionary<string, string> _pluginReadbacks;
        private readonly object _signalLocker;

        /// <summary>
        /// Each set adds one sample, and each get returns the mean since the previous get and then
        /// resets. For example, sets of 2 and 4 followed by a get return 3, and an immediate second
        /// get returns 0.
        /// </summary>
        internal double SignalProcessingTimeMs
        {
            get
            {
                lock (_signalLocker)
                {
                    if (_signalCount == 0) return 0;

                    _signalAverageTimeMs = _signalTotalTimeMs / _signalCount;
                    _signalTotalTimeMs = 0d;
                    _signalCount = 0;

                    return _signalAverageTimeMs;
                }
            }
            set
            {
                lock (_signalLocker)
                {
                    _signalCount++;
                    _signalTotalTimeMs += value;
                }
            }
        }

        /// <summary>
        /// Maps the code in the upper bits of the packed readback to a name; codes not listed here
        /// fall back to DK2.
        /// </summary>
        private readonly Dictionary<int, string> _hardwareIdConverter = new Dictionary<int, string>(3)
        {
            { 32, HardwareIds.DK2 },
            { 42, HardwareIds.DK2P },
            { 46, HardwareIds.DK6 }
        };

        /// <summary>
        /// Counts the sets made since the last get; as a short it holds up to 32767.
        /// </summary>
        private short _signalCount;
        private double _signalAverageTimeMs;
        private double _signalTotalTimeMs;

        internal ReadbacksProcessor()
        {
            _readbacks = new Dictionary<string, string>();
            _pluginReadbacks = new Dictionary<string, string>();
            _signalLocker = new object();
        }

        internal Dictionary<string, string> Process(Dictionary<int, int> embedReadbacks)
        {
            // The same dictionary object is returned on every call, so it is emptied first.
            _readbacks.Clear();

            foreach (KeyValuePair<int, int> reading in embedReadbacks)
            {
                switch ((SRTA.SrtaReadbacks)reading.Key)
                {
                    case SRTA.SrtaReadbacks.HardwareIdAndFirmwareVersion:

                        string hardwareId = HardwareIds.DK2;
                        // The hardware code is the value shifted right by 16, and the firmware is
                        // the low byte, so bits 8 to 15 are not read. For example, 2752517
                        // (0x2A0005) gives code 42, which is DK2+, and firmware 5.
                        int hardware = reading.Value >> 16;
                        if(_hardwareIdConverter.ContainsKey(hardware))
                        {
                            hardwareId = _hardwareIdConverter[hardware];
                        }
                        else
                        {
                            BranelorLogger.BranelorLog.Log.Debug($"Cannot find {hardware} from _hardwareIdConverter");
                        }

                        ushort firmwareVer = Convert.ToUInt16(reading.Value & 0xFF);
                        _readbacks.Add(ReadbackKeys.HardwareId, hardwareId);
                        _readbacks.Add(ReadbackKeys.FirmwareVer, firmwareVer.ToString());

                        SystemReadbacksEventArgs systemReadbacks = new SystemReadbacksEventArgs()
                        {
                            Readbacks = _readbacks
                        };

                        // The event carries the shared dictionary itself, which at that moment
                        // holds only the entries added so far in this call. Handlers that keep it
                        // will see later additions, and the next call clears it.
                        HardwareId?.Invoke(this, systemReadbacks);

                        break;
                    case SRTA.SrtaReadbacks.MotionRateAndProcessingTime:
                        _readbacks.Add(ReadbackKeys.MotionFPS, reading.Value.ToString());
                        // Reading the property here uses up the collected samples, so each
                        // motion-rate readback reports the mean since the previous one.
                        _readbacks.Add(ReadbackKeys.MotionProcessingTime, $"{SignalProcessingTimeMs:0.00}");
                        break;
                    case SRTA.SrtaReadbacks.HLFBInputAxis1:
                        _readbacks.Add(ReadbackKeys.HLFBAxis1, reading.Value.ToString());
                        break;
                    case SRTA.SrtaReadbacks.HLFBInputAxis2:
                        _readbacks.Add(ReadbackKeys.HLFBAxis2, reading.Value.ToString());
                        break;
                    case SRTA.SrtaReadbacks.HLFBInputAxis3:
                        _readbacks.Add(ReadbackKeys.HLFBAxis3, reading.Value.ToString());
                        break;
                    case SRTA.SrtaReadbacks.HLFBInputAxis4:
                        _readbacks.Add(ReadbackKeys.HLFBAxis4, reading.Value.ToString());
                        break;
                    default:
                        // Any other readback is reported under its enum name, or as the bare
                        // number when the enum has no member with that value.
                        _readbacks.Add(((SRTA.SrtaReadbacks)reading.Key).ToString(), reading.Value.ToString());
                        break;
                }
            }

            return _readbacks;
        }

        internal Dictionary<string, string> ProcessPluginStatus(PluginStatusEventArgs e)
        {
            // Reused in the same way as in Process: the returned dictionary is emptied here.
            _pluginReadbacks.Clear();

            _pluginReadbacks.Add(ReadbackKeys.PluginWaitForGame, e.WaitForGame.ToString());
            _pluginReadbacks.Add(ReadbackKeys.PluginGameClosed, e.GameClosed.ToString());
            // Game and Version are stored as given; the other three fields are turned into text
            // with ToString.
            _pluginReadbacks.Add(ReadbackKeys.PluginGame, e.Game);
            _pluginReadbacks.Add(ReadbackKeys.PluginInstalled, e.Installed.ToString());
            _pluginReadbacks.Add(ReadbackKeys.PluginVersion, e.Version);

            return _pluginReadbacks;
        }
    }
}
