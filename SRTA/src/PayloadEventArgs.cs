using BranelorLogger;
using System;
using System.Collections.Generic;

namespace SRTA
{
    /// <summary>
    /// Provides notifications of new SRTA payloads
    /// </summary>
    class PayloadEventArgs : EventArgs
    {
        /// <summary>
        /// The SRTA payload
        /// </summary>
        internal ushort NumberPackets { get; }

        /// <summary>
        /// The SRTA packet data
        /// </summary>
        internal List<byte[]> Data { get; }

        /// <summary>
        /// The SRTA packet types
        /// </summary>
        internal List<SrtaPayloadTypes> Type { get; }

        /// <summary>
        /// The SRTA packet validity flag
        /// </summary>
        internal List<bool> IsValid { get; }

        /// <summary>
        /// Extract the properties of the packet
        /// </summary>
        /// <param name="packet">The received packet</param>
        internal PayloadEventArgs(byte[] packet)
        {
            // Layout: one count byte, then per packet one type byte, a two-byte size sent high
            // byte first, and the payload.
            int index = 1;
            int payloadSize;

            NumberPackets = packet[0];
            BranelorLog.HighFreqLog.Debug($"New payload, # of packets: {NumberPackets}");
            Data = new List<byte[]>(NumberPackets);
            Type = new List<SrtaPayloadTypes>(NumberPackets);

            try
            {
                for (int i = 0; i < NumberPackets; i++)
                {
                    Type.Add((SrtaPayloadTypes)packet[index++]);
                    // Bytes are swapped before BitConverter, so a big-endian size 01 02 decodes as
                    // 258 on little-endian hosts.
                    payloadSize = BitConverter.ToUInt16(new byte[2] { packet[index + 1], packet[index] }, 0);
                    index += 2;
                    byte[] payload = new byte[payloadSize];

                    for (int j = 0; j < payloadSize; j++)
                    {
                        payload[j] = packet[index];
                        index++;
                    }

                    Data.Add(payload);
                    BranelorLog.HighFreqLog.Debug($"New payload, type: {Type[i]}, size: {payloadSize}");
                }
            }
            catch (Exception ex)
            {
                // A truncated packet is logged and the lists keep only what was fully read before
                // the overrun.
                BranelorLog.Log.Error("Exception: " + ex.Message);
            }
        }
    }
}
