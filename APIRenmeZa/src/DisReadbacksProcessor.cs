/*
 * Turns the control unit's integer readbacks into a string-keyed dictionary, splitting key 0 into
 * hardware id and firmware version and raising HardwareId when it appears. It also keeps a
 * lock-guarded total of signal processing times, whose getter returns their average since the last
 * read.
 */
using Controls.Platform;
using BranelorLogger;

namespace API.RenmeZa
{
    internal class DisReadbacksProcessor
    {
        private readonly Dictionary<int, string> _hardwareIdConverter = new Dictionary<int, string>
        {
            {1, DisHardwareIds.VWRC},
        };

        /// <summary>
        /// Process clears and returns this same instance on every call, so a caller's reference
        /// changes on the next call.
        /// </summary>
        private Dictionary<string, string> _readbacks;

        private readonly object _signalLocker;
        private short _signalCount;
        private double _signalAverageTimeMs;
        private double _signalTotalTimeMs;

        /// <summary>
        /// Each write adds one sample, and a read returns their average and starts over. For
        /// example, writes of 2 and 4 read as 3, and a second read right after gives 0.
        /// </summary>
        internal double SignalProcessingTimeMs
        {
            get
            {
                lock (_signalLocker)
                {
                    if (_signalCount == 0)
                    {
                        return 0;
                    }

                    _signalAverageTimeMs = _signalTotalTimeMs / _signalCount;

                    _signalTotalTimeMs = 0;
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

        internal DisReadbacksProcessor()
        {
            _readbacks = new Dictionary<string, string>();
            _signalLocker = new object();
        }

        public event EventHandler<SystemReadbacksEventArgs>? HardwareId;

        internal Dictionary<string, string> Process(Dictionary<int, int> embedReadbacks)
        {
            _readbacks.Clear();

            foreach (var readback in embedReadbacks)
            {
                if (readback.Key == 0)
                {
                    string hardwareId = "VW RC";
                    // The upper 16 bits select the hardware id and the low 8 bits give the
                    // firmware version, so 0x00010005 yields id 1 (the VW RC id) and version 5.
                    int hwIdPart = readback.Value >> 16;
                    if (_hardwareIdConverter.ContainsKey(hwIdPart))
                    {
                        hardwareId = _hardwareIdConverter[hwIdPart];
                    }
                    else
                    {
                        DisLog.Log.Debug($"Cannot find {hwIdPart} from _hardwareIdConverter");
                    }

                    ushort version = Convert.ToUInt16(readback.Value & 0xFF);

                    _readbacks.Add("HardwareId", hardwareId);
                    _readbacks.Add("FirmwareVer", version.ToString());

                    // Handlers get the shared dictionary, filled only up to this readback.
                    var args = new SystemReadbacksEventArgs { Readbacks = _readbacks };
                    HardwareId?.Invoke(this, args);
                }
                else
                {
                    // Other keys are named by their SrtaDisReadbacks enum value.
                    var key = (SrtaDisReadbacks)readback.Key;
                    _readbacks.Add(key.ToString(), readback.Value.ToString());
                }
            }

            return _readbacks;
        }
    }
}
