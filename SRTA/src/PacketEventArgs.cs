using System;

namespace SRTA
{
    /// <summary>
    /// Provides notifications of SRTA packet data encoding
    /// </summary>
    class PacketEventArgs : EventArgs
    {
        /// <summary>
        /// The received packet data
        /// </summary>
        internal byte[] Data { get; private set; }

        /// <summary>
        /// Encode packet header including packet size
        /// </summary>
        internal PacketEventArgs(SrtaPayloadTypes type, byte[] packet)
        {
            // The header is written into the caller's array in place, overwriting its first three
            // bytes.
            PacketProcessor.EncodeHeader(type, packet);
            Data = packet;
        }
    }
}
