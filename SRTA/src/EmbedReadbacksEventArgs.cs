using System;
using System.Collections.Generic;

namespace SRTA
{
    /// <summary>
    /// Names of the currently discovered readbacks
    /// </summary>
    public enum SrtaReadbacks
    {
        /// <summary>
        /// Values are the readback keys on the wire, so the order must not change; keys are six
        /// bits, 0 to 63.
        /// </summary>
        Info,
        MotionState,
        HLFBServoDriveFL,
        HLFBServoDriveFR,
        HLFBServoDriveRR,
        HLFBServoDriveRL,
        MotionFPS,
        HardwareIdAndFirmwareVersion = Info,
        MotionRateAndProcessingTime = MotionFPS,
        HLFBInputAxis1 = HLFBServoDriveFL,
        HLFBInputAxis2 = HLFBServoDriveFR,
        HLFBInputAxis3 = HLFBServoDriveRR,
        HLFBInputAxis4 = HLFBServoDriveRL
    }

    /// <summary>
    /// Provides notifications of readback data updates
    /// Note: Values returned for missing keys are 0
    /// </summary>
    public class EmbedReadbacksEventArgs : EventArgs
    {
        /// <summary>
        /// Readback data key-value pairs. A dictionary is required over
        /// array or list because the send readbacks may be non-contiguous.
        /// </summary>
        public Dictionary<int, int> Readbacks;

        /// <summary>
        /// The dictionary is stored by reference, so a decoder reusing it changes what earlier
        /// subscribers see.
        /// </summary>
        public EmbedReadbacksEventArgs(Dictionary<int, int> readbacks)
        {
            Readbacks = readbacks;
        }
    }
}
