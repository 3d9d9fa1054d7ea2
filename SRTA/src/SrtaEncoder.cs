/*
 * Builds outgoing payloads for commands, configuration, heartbeats, firmware-update steps and
 * streamed motion and control data, and hands each one to UdpPacket subscribers with its payload
 * type. Every payload begins with PacketProcessor.HeaderSize bytes that are left zero here.
 * Multi-byte numbers are written low byte first. Command, configuration and firmware payloads get
 * a new array per call, while both stream methods write into one shared buffer of fixed length.
 */
using System.Collections.Generic;
using System;
using BranelorLogger;

namespace SRTA
{
    internal class SrtaEncoder
    {
        public static byte FrequencyIndex = 0;
        public static byte AmplitudeIndex = 1;
        
        private const ushort ConfigurationEntrySize = 6;
        private const ushort ConfigurationHeader = 2;
        private const byte FirmwareUpdateHeaderFileSize = 0;
        private const byte FirmwareUpdateHeaderFileData = 1;
        private const uint FirmwareUpdatePayloadIndex = 4;
        /// <summary>
        /// Shared stream buffer; the event receives this same array object each time at its full
        /// fixed length.
        /// </summary>
        private byte[] _packet;
        private const short MotionDataPayloadByteSize = 94;
        private const byte StreamKeyMotion3Dof = 0x00;
        private const byte StreamKeyInput = 0x01;

        internal event EventHandler<PacketEventArgs> UdpPacket;

        /// <summary>
        /// Without a parameter, the command byte keeps its top two bits zero, which the
        /// size-in-top-bits command layout reads as no parameter bytes.
        /// </summary>
        private void PublishCommand(SrtaCommands command)
        {
            BranelorLog.HighFreqLog.Debug($"{command}");
            var packet = new  byte[PacketProcessor.HeaderSize + 1];
            packet[PacketProcessor.HeaderSize] = (byte)command;
            PublishUdpPacket(SrtaPayloadTypes.Commands, packet);
        }

        private void PublishCommand(SrtaCommands command, byte parameter)
        {
            BranelorLog.Log.Debug($"{command}, parameter: {parameter}");
            var packet = new byte[PacketProcessor.HeaderSize + 2];
            ushort offset = PacketProcessor.HeaderSize;
            // Top bits 01 mark one parameter byte; example: command code 5 gives header 0x45.
            // Codes must stay below 64 to keep out of the size bits.
            packet[offset] = (byte)(1 << 6);
            packet[offset] += (byte)command;
            packet[++offset] = parameter;
            PublishUdpPacket(SrtaPayloadTypes.Commands, packet);
        }

        internal void Connect()
        {
            PublishCommand(SrtaCommands.Connect);
        }

        internal void Disconnect()
        {
            PublishCommand(SrtaCommands.Disconnect);
        }

        internal void GetReadbackById(byte readbackId)
        {
            PublishCommand(SrtaCommands.GetReadbackById,readbackId);
        }

        internal void GetAllReadbacks()
        {
            PublishCommand(SrtaCommands.GetAllReadbacks);
        }

        /// <summary>
        /// Only the low byte of state is sent.
        /// </summary>
        internal void StateRequest(int state)
        {
            PublishCommand(SrtaCommands.MotionStateRequest, (byte)state);
        }

        internal void ResetBoard()
        {
            PublishCommand(SrtaCommands.ResetBoard);
        }

        internal void ActivateFirmware()
        {
            PublishCommand(SrtaCommands.ActivateFirmware);
        }

        internal void SetHwId(int id)
        {
            PublishCommand(SrtaCommands.UpdateHwId, (byte)id);
        }

        internal void PublishConfiguration(Dictionary<SrtaConfiguration, double> configuration)
        {
            // Layout: a 16-bit entry count, then for each entry a 16-bit key and the value times
            // 1000 as a 32-bit signed integer. Example: 2 entries take HeaderSize + 2 + 12 bytes.
            byte[] payload = new byte[PacketProcessor.HeaderSize + ConfigurationHeader + configuration.Count * ConfigurationEntrySize];
            ushort offset = PacketProcessor.HeaderSize;
            payload[offset] = (byte)configuration.Count;
            payload[++offset] = (byte)(configuration.Count >> 8);
            foreach (KeyValuePair<SrtaConfiguration, double> entry in configuration)
            {
                payload[++offset] = (byte)entry.Key;
                payload[++offset] = (byte)((ushort)entry.Key >> 8);
                // Example: 1.5 becomes 1500, sent as DC 05 00 00. Convert.ToInt32 rounds halves to
                // even and throws OverflowException outside the int range, about ±2147483.647
                // before scaling.
                int value = Convert.ToInt32(entry.Value * 1000.0); 
                payload[++offset] = (byte)(value);
                payload[++offset] = (byte)(value >> 8);
                payload[++offset] = (byte)(value >> 16);
                payload[++offset] = (byte)(value >> 24);
            }
            PublishUdpPacket(SrtaPayloadTypes.Configuration, payload);
            BranelorLog.HighFreqLog.Debug($"ConfigurationEncoder::PublishConfiguration, # of entries: {configuration.Count}");
        }

        internal void HeartbeatPulse()
        {
            BranelorLog.HighFreqLog.Debug($"PC-Em heartbeat");
            // Header-only packet; the payload type alone identifies it.
            PublishUdpPacket(SrtaPayloadTypes.Heartbeat, new byte[PacketProcessor.HeaderSize]);
        }

        internal SrtaEncoder()
        {
            _packet = new byte[MotionDataPayloadByteSize + PacketProcessor.HeaderSize];
        }

        private void PublishUdpPacket(SrtaPayloadTypes type, byte[] packet)
        {
            UdpPacket?.Invoke(this, new PacketEventArgs(type, packet));
        }

        internal void SendFirmwareFileSize(uint fileSize)
        {
            BranelorLog.Log.Debug($"Size: {fileSize}");
            // Sub-type byte 0 followed by the file size as four bytes, HeaderSize + 5 bytes in
            // all.
            byte[] payload = new byte[PacketProcessor.HeaderSize + sizeof(uint) + 1];
            ushort offset = PacketProcessor.HeaderSize;
            payload[offset] = FirmwareUpdateHeaderFileSize;
            payload[++offset] = (byte)fileSize;
            payload[++offset] = (byte)(fileSize >> 8);
            payload[++offset] = (byte)(fileSize >> 16);
            payload[++offset] = (byte)(fileSize >> 24);
            PublishUdpPacket(SrtaPayloadTypes.FirmwareUpdate, payload);
        }

        /// <summary>
        /// Chunk layout: sub-type byte 1 followed by chunkSize bytes copied from fileBytes
        /// starting at offset.
        /// </summary>
        internal void SendFirmwareFileData(uint chunkSize, byte[] fileBytes, uint offset)
        {
            BranelorLog.Log.Debug($"Data size: {chunkSize}");
            byte[] payload = new byte[PacketProcessor.HeaderSize + chunkSize + 1];
            payload[PacketProcessor.HeaderSize] = FirmwareUpdateHeaderFileData;
            // fileBytes must hold offset + chunkSize bytes, or the indexer throws.
            for (uint i = 0; i < chunkSize; i++)
            {
                payload[FirmwareUpdatePayloadIndex + i] = fileBytes[i + offset];
            }

            PublishUdpPacket(SrtaPayloadTypes.FirmwareUpdate, payload);
        }

        /// <summary>
        /// All fields must fit the 94 bytes after the header: 10 fixed bytes plus 4 per position
        /// plus 2 per vibration value. With 3 positions that leaves room for 36 vibration values;
        /// more throws IndexOutOfRangeException.
        /// </summary>
        internal void AddMotionData(uint deltaTimeMs, int[] dofPositions, short[,] roadVibrations, int engineRpm)
        {
            ushort  offset = PacketProcessor.HeaderSize;

            _packet[offset]   =  StreamKeyMotion3Dof;
            // The byte cast wraps once the row count exceeds 239.
            byte payloadLength = (byte)(16 + roadVibrations.GetLength(0));
            _packet[++offset] = payloadLength;
            // Only the low 16 bits of the delta time are kept; 70000 ms is sent as 4464.
            _packet[++offset] = (byte)deltaTimeMs;
            _packet[++offset] = (byte)(deltaTimeMs >> 8);
            _packet[++offset] = 0x00; // Skipping reserve count byte
            _packet[++offset] = 0x00; // Skipping reserve byte
            for (int i = 0; i < dofPositions.Length; i++)
            {
                _packet[++offset] = (byte)(dofPositions[i]);
                _packet[++offset] = (byte)(dofPositions[i] >> 8);
                _packet[++offset] = (byte)(dofPositions[i] >> 16);
                _packet[++offset] = (byte)(dofPositions[i] >> 24);
            }

            // Vibration values are sent row by row, each as a 16-bit number.
            for (int i = 0; i < roadVibrations.GetLength(0); i++)
            {
                for (int j = 0; j < roadVibrations.GetLength(1); j++)
                {
                    _packet[++offset] = (byte)roadVibrations[i, j];
                    _packet[++offset] = (byte)(roadVibrations[i, j] >> 8);
                }
            }
            _packet[++offset] = (byte)engineRpm;
            _packet[++offset] = (byte)(engineRpm >> 8);
            _packet[++offset] = (byte)(engineRpm >> 16);
            _packet[++offset] = (byte)(engineRpm >> 24);
            PublishUdpPacket(SrtaPayloadTypes.DataStream, _packet);
            BranelorLog.HighFreqLog.Debug($"DataStreamEncoder::AddMotionData, delta time: {deltaTimeMs}, packet size {_packet.Length}");
        }

        /// <summary>
        /// Sends a key, a count byte and 4 bytes per value; at most (94 - 2) / 4 = 23 values fit in
        /// the buffer.
        /// </summary>
        internal void AddControlsData(int[] controlsData)
        {
            ushort offset = PacketProcessor.HeaderSize;
            _packet[offset]   =  StreamKeyInput;
            _packet[++offset] = (byte)(controlsData.Length);
            for (int i = 0; i < controlsData.Length; i++)
            {
                _packet[++offset] = (byte)(controlsData[i]);
                _packet[++offset] = (byte)(controlsData[i] >> 8);
                _packet[++offset] = (byte)(controlsData[i] >> 16);
                _packet[++offset] = (byte)(controlsData[i] >> 24);
            }
            PublishUdpPacket(SrtaPayloadTypes.DataStream, _packet);
            BranelorLog.HighFreqLog.Debug($"DataStreamEncoder::AddControlsData, packet size {_packet.Length}");
        }
    }
}
