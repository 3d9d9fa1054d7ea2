using System;

namespace SRTA
{
    /// <summary>
    /// Provides notifications of information data updates
    /// </summary>
    public class EmbedInformationEventArgs : EventArgs
    {
        /// <summary>
        /// Hardware ID as identified by version
        /// </summary>
        public ushort HardwareId { get; }

        /// <summary>
        /// Firmware version
        /// </summary>
        public ushort FirmwareVersion { get; }

        /// <summary>
        /// The hardware ID is the high 16 bits of the Info readback, the firmware version its low
        /// byte.
        /// </summary>
        public EmbedInformationEventArgs(ushort hardwareid, ushort firmwareVersion)
        {
            HardwareId = hardwareid;
            FirmwareVersion = firmwareVersion;
        }
    }
}
