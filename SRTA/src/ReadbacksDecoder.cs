using BranelorLogger;
using System;
using System.Collections.Generic;

namespace SRTA
{
    /// <summary>
    /// Decodes the readbacks payloads
    /// </summary>
    class ReadbacksDecoder
    {
        /// <summary>
        /// Readback data key-value pairs. A dictionary is required over
        /// array or list because the send readbacks may be non-contiguous.
        /// Note: readback.GetByKey returns 0 for missing keys
        /// </summary>
        private readonly Dictionary<int, int> _readbacks;

        /// <summary>
        /// The readback data with its event
        /// </summary>
        private readonly EmbedReadbacksEventArgs _readbacksEvent;

        /// <summary>
        /// Indicates at the currently decoded packet consisted of readbacks
        /// </summary>
        private bool _isReadback;

        /// <summary>
        /// Provides notifications of embedded state changes
        /// </summary>
        internal event EventHandler<EmbedStateEventArgs> EmbedState;

        /// <summary>
        /// Provides notifications of new embedded information
        /// </summary>
        internal event EventHandler<EmbedInformationEventArgs> EmbedInformation;

        /// <summary>
        /// Provides notifications of new readbacks available
        /// </summary>
        internal event EventHandler<EmbedReadbacksEventArgs> EmbedReadbacks;

        /// <summary>
        /// Instantiate an instance of the readbacks decoder
        /// </summary>
        internal ReadbacksDecoder()
        {
            // The event args below hold this same dictionary, so every raised event sees the live
            // contents rather than a copy.
            _readbacks = new Dictionary<int, int>(1);
            _readbacksEvent = new EmbedReadbacksEventArgs(_readbacks);
        }

        /// <summary>
        /// Logs messages when an incomplete entry ws identified in the packet
        /// </summary>
        private void LogIncompleteEntry()
        {
            BranelorLog.HighFreqLog.Debug("ReadbacksDecoder::LogIncompleteEntry, incomplete entry");
        }

        /// <summary>
        /// Processes readback values
        /// </summary>
        /// <param name="key">readback key</param>
        /// <param name="value">readback value</param>
        private void ProcessReadback(byte key, int value)
        {
            BranelorLog.HighFreqLog.Debug($"ReadbacksDecoder::ProcessReadback, {key}, {value}");

            switch (key)
            {
                case (byte)SrtaReadbacks.Info:

                    // Happy path, we can retrieve the HW ID and Firmware version
                    ushort hardwareId = 0x20;
                    try
                    {
                        // Convert.ToUInt16 throws for a negative shifted value, so a negative
                        // readback keeps the default hardware ID instead of failing the packet.
                        hardwareId = Convert.ToUInt16(value >> 16);
                    }
                    catch
                    {
                        BranelorLog.Log.Debug($"Cannot obtain HW ID from: {value}");
                    }

                    // Only the low byte is kept as the firmware version; bits 8 to 15 are ignored.
                    ushort firmwareVersion = Convert.ToUInt16(value & 0xFF);
                    EmbedInformation?.Invoke(this, new EmbedInformationEventArgs(hardwareId, firmwareVersion));
                    break;

                case (byte)SrtaReadbacks.MotionState:
                    EmbedState?.Invoke(this, new EmbedStateEventArgs(value));
                    break;
            }

            // The dictionary is cleared only on the first entry of a packet, so a packet with no
            // complete entries leaves the previous readbacks in place.
            if (_isReadback == false)
            {
                _isReadback = true;
                _readbacks.Clear();
            }

            // A key repeated within one packet keeps its first value; later duplicates are
            // dropped.
            if (_readbacks.ContainsKey(key) == false)
            {
                _readbacks.Add(key, value);
            }
        }

        /// <summary>
        /// Decodes packets of the 'Readback' type
        /// </summary>
        /// <param name="payload">received SRTA payload</param>
        internal void DecodeReadbacksPacket(byte[] payload)
        {
            ushort index = 0;
            ushort i;
            int payloadSize = payload.Length;

            _isReadback = false;
            while (index < payloadSize)
            {
                // Header
                byte numberSize = (byte)(payload[index] >> 6);
                if (numberSize > 2)
                {
                    numberSize++;
                }
                // The low six bits give keys 0 to 63.
                byte key = (byte)(payload[index] & 0x3F);
                index++;

                // Validations
                if (index + numberSize > payloadSize)
                {
                    // A truncated trailing entry ends decoding; entries already decoded are still
                    // published.
                    LogIncompleteEntry();
                    break;
                }

                // Number
                int number;
                byte[] rawNumber = new byte[numberSize];
                i = 0;

                while (i < numberSize)
                {
                    rawNumber[i] = payload[index];
                    i++;
                    index++;
                }

                // A size code of 0 makes the decoder return 0 without reading any byte.
                number = NumberDecoder.DecodeSignedNumber(numberSize, rawNumber);
                ProcessReadback(key, number);
            }

            if (_isReadback == true)
            {
                // One event per packet, raised only when at least one entry was decoded.
                EmbedReadbacks?.Invoke(this, _readbacksEvent);
            }
        }
    }
}
