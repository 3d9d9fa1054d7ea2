/*
 * Splits a commands payload into entries, each one header byte followed by zero to three parameter
 * bytes. The parameter is decoded as a signed number, and Connect and Disconnect commands are
 * reported through the EmbedConnected and EmbedDisconnected delegates. Decoding stops at the first
 * entry whose parameter bytes run past the end of the payload.
 */
using System;
using BranelorLogger;

namespace SRTA
{
    internal class CommandsDecoder
    {
        internal Action EmbedDisconnected;
        internal Action EmbedConnected;

        internal CommandsDecoder()
        {
        }

        private void LogIncompleteEntry()
        {
            BranelorLog.HighFreqLog.Debug("CommandsDecoder::LogIncompleteEntry, incomplete entry");
        }

        private void ProcessCommands(SrtaEmbedCommands command, int parameter)
        {
            BranelorLog.HighFreqLog.Debug($"CommandsDecoder::ProcessCommands, {command}, {parameter}");
            switch (command)
            {
                case SrtaEmbedCommands.Connect:
                    EmbedConnected?.Invoke();
                    break;
                case SrtaEmbedCommands.Disconnect:
                    EmbedDisconnected?.Invoke();
                    break;
                // Accepted and logged, but no action is taken.
                case SrtaEmbedCommands.MotionStateRequest:
                    break;
            }
        }

        internal void DecodeCommandsPacket(byte[] payload)
        {
            ushort offset = 0;
            int    last   = payload.Length;

            while (offset < last)
            {
                // Example: header 0x81 gives parameterSize 2 and command 1, followed by two parameter
                // bytes.
                var              parameterSize = (byte)(payload[offset] >> 6);
                var              embedCommand = (SrtaEmbedCommands)(payload[offset] & 0x3f);
                offset++;
                // Entries before this one have already been processed; only the truncated
                // remainder is dropped, with one log line.
                if (offset + parameterSize > last)
                {
                    LogIncompleteEntry();
                    return;
                }

                var bytes = new byte[parameterSize];
                for (ushort i = 0; i < parameterSize; i++)
                {
                    bytes[i] = payload[offset];
                    offset++;
                }

                // A header with size bits 00 passes an empty array here.
                int parameter = NumberDecoder.DecodeSignedNumber(parameterSize, bytes);
                ProcessCommands(embedCommand, parameter);
            }
        }
    }
}
