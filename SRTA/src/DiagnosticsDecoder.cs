/*
 * Walks a diagnostics payload entry by entry, each starting with a type byte. A velocity-trap
 * entry carries a count of 4-byte values, which are handed as a block to VelocityTrapDiagnostics.
 * Any other entry carries an ASCII message, a signedness flag and an optional number that is
 * appended to the message before it goes to the handler for its level. A truncated entry ends
 * decoding with one log line, keeping the entries already handled.
 */
using System.Collections.Generic;
using System.Text;
using BranelorLogger;

namespace SRTA
{
    internal class DiagnosticsDecoder
    {
        private readonly Dictionary<SrtaDiagnostics, SrtaLogType> _logHandler;

        private readonly VelocityTrapDiagnostics _velocityTrap;

        private const ushort VelocityTrapEntrySize = 368;
        private const byte   SizeOfInt             = 4;
        private const ushort HistorySeconds        = 10;
        private const byte   InputPeriodMs         = 4;

        /// <summary>
        /// Text entries go to the embedded log (looked up when written, so EmbedLog may be
        /// initialized later); errors and fatals also save the velocity-trap history.
        /// </summary>
        internal DiagnosticsDecoder()
        {
            _logHandler = new Dictionary<SrtaDiagnostics, SrtaLogType>
            {
                { SrtaDiagnostics.Debug, message => EmbedLog.Log.Debug(message) },
                { SrtaDiagnostics.Information, message => EmbedLog.Log.Information(message) },
                { SrtaDiagnostics.Warning, message => EmbedLog.Log.Warning(message) },
                { SrtaDiagnostics.Error, ErrorLog },
                { SrtaDiagnostics.Fatal, FatalLog },
            };
            // With a 4 ms input period, 10 seconds of history spans 10000 / 4 = 2500 input
            // periods; the buffer sizing itself is up to VelocityTrapDiagnostics.
            _velocityTrap = new VelocityTrapDiagnostics(VelocityTrapEntrySize, HistorySeconds, InputPeriodMs);
        }

        /// <summary>
        /// Write-only; it just forwards the flag to the velocity-trap collector.
        /// </summary>
        internal bool PublishDiagnostics
        {
            set
            {
                _velocityTrap.Publish = value;
            }
        }


        internal void Start()
        {
            _velocityTrap.Start();
        }

        internal void Stop()
        {
            _velocityTrap.Stop();
        }

        private void LogIncompleteDebugEntry()
        {
            BranelorLog.HighFreqLog.Debug("DaignosticsDecoder::DecodeDebugEntry, incomplete debug log entry.");
        }

        internal void DecodeDiagnosticPacket(byte[] payload)
        {
            ushort offset = 0;
            ushort i;
            int    last   = payload.Length;


            while (offset < last)
            {
                var type = (SrtaDiagnostics)payload[offset++];
                if (type == SrtaDiagnostics.VelocityTrap)
                {
                    if (offset >= last)
                    {
                        LogIncompleteDebugEntry();
                        return;
                    }

                    // The count byte gives the number of 4-byte values, so a count of 92 means 368
                    // bytes; one byte limits a block to 255 * 4 = 1020 bytes.
                    ushort received = (ushort)(payload[offset++] * SizeOfInt);
                    if (offset + received > last)
                    {
                        LogIncompleteDebugEntry();
                        return;
                    }

                    // Add receives the whole payload and the start offset but no length, so this
                    // loop steps past the block using its own count.
                    _velocityTrap.Add(payload, offset);
                    offset += received;
                    continue;
                }

                if (offset >= last)
                {
                    LogIncompleteDebugEntry();
                    return;
                }

                byte length = payload[offset++];
                // The + 2 covers the signedness flag and the parameter-length byte read next, so
                // both can be read without another check. Example: at offset 3 with length 5, the
                // message fills indices 3 to 7 and the two bytes sit at 8 and 9, so the payload
                // needs at least 10 bytes.
                if (offset + length + 2 > last)
                {
                    LogIncompleteDebugEntry();
                    return;
                }

                var messageBytes = new byte[length];
                for (i = 0; i < length; i++)
                {
                    messageBytes[i] = payload[offset];
                    offset++;
                }

                // Bytes outside the ASCII range decode as '?'.
                string message = Encoding.ASCII.GetString(messageBytes);

                bool  isSigned    = payload[offset++] > 0;
                byte  paramLength = payload[offset++];

                if (offset + paramLength > last)
                {
                    LogIncompleteDebugEntry();
                    return;
                }

                var paramBytes = new byte[paramLength];
                for (i = 0; i < paramLength; i++)
                {
                    paramBytes[i] = payload[offset];
                    offset++;
                }

                // With no parameter bytes the message is logged unchanged; otherwise the decoded
                // number follows a comma, as in "Speed, 72".
                if (paramLength != 0)
                {
                    message += ", " + NumberDecoder.DecodeNumber(isSigned, paramLength, paramBytes);
                }
                // The velocity-trap type never reaches this point; types without a handler are
                // only logged.
                if (_logHandler.TryGetValue(type, out SrtaLogType handler))
                {
                    handler.Invoke(message);
                }
                else
                {
                    BranelorLog.HighFreqLog.Debug($"DaignosticsDecoder::DecodeDiagnosticPacket, unknown diagnostic type: {type}");
                }
            }
        }

        internal void SaveVelocityTrapData()
        {
            _velocityTrap.Save();
        }

        private void ErrorLog(string message)
        {
            EmbedLog.Log.Error(message);
            _velocityTrap.Save();
        }

        private void FatalLog(string message)
        {
            EmbedLog.Log.Fatal(message);
            _velocityTrap.Save();
        }

    }
}
