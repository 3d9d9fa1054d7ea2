/*
 * Defines the identifiers exchanged with the embedded device: commands, payload types,
 * configuration keys, diagnostic levels and readbacks, plus processor state event data.
 * EncodeHeader, called by PacketEventArgs for each outgoing packet, writes the payload type and
 * payload length into the first three bytes.
 */
using BranelorLogger;
using System;

namespace SRTA
{
    public enum SrtaEmbedCommands
    {
        Connect,
        Disconnect,
        MotionStateRequest,
    }

    /// <summary>
    /// Valid commands
    /// </summary>
    public enum SrtaCommands
    {
        Connect,
        Disconnect,
        GetReadbackById,
        GetAllReadbacks,
        MotionStateRequest,
        ResetBoard,
        ActivateFirmware,
        UpdateHwId
    }

    public delegate void SrtaLogType(string messageTemplate);

    /// <summary>
    /// Helper for packet operations
    /// </summary>
    static class PacketProcessor
    {
        /// <summary>
        /// A packet is HeaderSize bytes of header followed by at most MaxPayloadSize payload bytes.
        /// </summary>
        internal static ushort HeaderSize = 3;
        internal static ushort MaxPayloadSize = 1472;

        // Payload type packet byte array index
        private const byte PayloadTypeIndex = 0;
        /// <summary>
        /// The payload length is stored little-endian, with the low byte at index 1 and the high
        /// byte at index 2.
        /// </summary>
        private const byte SizeIndexLow = 1;
        private const byte SizeIndexHigh = 2;

        /// <summary>
        /// Add header information to a packet.
        /// Header consists of payload type and data size in bytes
        /// </summary>
        /// <param name="payloadType">SRTA payload type</param>
        /// <param name="packet">a byte array packet</param>
        /// <returns>true|false</returns>
        internal static bool EncodeHeader(SrtaPayloadTypes payloadType, byte[] packet)
        {
            int payloadSize = 0;

            if (packet != null)
            {
                // The caller allocates the header inside the packet, so payloadSize excludes it;
                // packets shorter than HeaderSize fail at the writes below.
                payloadSize = packet.Length - HeaderSize;

                // On rejection the header bytes are left untouched.
                if (payloadSize > MaxPayloadSize)
                {
                    BranelorLog.Log.Error($"Size of payload, {payloadSize}, exceeds max of {MaxPayloadSize}");
                    return false;
                }
            }

            // Example: a 303-byte packet has payloadSize 300 (0x012C), giving 0x2C at index 1 and
            // 0x01 at index 2.
            packet[PayloadTypeIndex] = (byte)payloadType;
            packet[SizeIndexLow] = (byte)payloadSize; // Payload size low
            packet[SizeIndexHigh] = (byte)((payloadSize & 0xFF00) >> 8); // Payload size high

            return true;
        }
    }

    /// <summary>
    /// Raised by SrtaProcessor.State only when the value actually changes.
    /// </summary>
    public class SrtaProcessorEventArgs : EventArgs
    {
        public SrtaProcessorState State { get; }

        public SrtaProcessorEventArgs(SrtaProcessorState state) => State = state;
    }

    public enum SrtaProcessorState
    {
        EmbedDisconnected,
        EmbedConnected,
        EmbedFatal,
    }

    /// <summary>
    /// Each value is written as the first header byte; SrtaProcessor has handlers for Heartbeat
    /// through Diagnostics only, so other types are logged and dropped.
    /// </summary>
    public enum SrtaPayloadTypes
    {
        Heartbeat,
        Commands,
        DataStream,
        Configuration,
        Readbacks,
        Diagnostics,
        FirmwareUpdate,
        Invalid = 0xFF,
    }

    /// <summary>
    /// Receives one extracted payload, without its header, from SrtaProcessor's dispatch by payload
    /// type.
    /// </summary>
    public delegate void SrtaHandler(byte[] payload);

    public enum SrtaDataStreams
    {
        Motion,
        Steering,
        ClusterSpeedo,
        ClusterTacho
    }

    /// <summary>
    /// Platform-prefixed members alias earlier ones, e.g. PlatformHfOddRollLeft equals
    /// EvIntensityRL (19) and PlatformHfOddRollRight equals EvIntensityRR (18).
    /// </summary>
    public enum SrtaConfiguration
    {
        PostConfiguration,
        Wheelbase,
        Track,
        PitchPercent,
        RollPercent,
        PitchRollPercent,
        HeavePercent,
        PitchRollMaxAcc,
        PitchRollMaxJerk,
        HeaveMaxAcc,
        HeaveMaxJerk,
        ActuatorMaxVelocity,
        PulseMinPeriod,
        EvMode,
        EvHalfPeriodUs,
        EvAmpMblips,
        EvIntensityFL,
        EvIntensityFR,
        EvIntensityRR,
        EvIntensityRL,
        EvMultipleFL,
        EvMultipleFR,
        EvMultipleRR,
        EvMultipleRL,
        PlatformFreqLimitEvensePitch,
        PlatformFreqLimitEvenseRoll,
        PlatformFreqLimitOddsePitch,
        PlatformFreqLimitOddseRoll,
        PlatformPostConfiguration = PostConfiguration,
        PlatformWheelbase = Wheelbase,
        PlatformTrack = Track,
        PlatformPitchPercent = PitchPercent,
        PlatformRollPercent = RollPercent,
        PlatformPitchRollPercent = PitchRollPercent,
        PlatformHeavePercent = HeavePercent,
        PlatformHfEvenPitchFl = EvIntensityFL,
        PlatformHfEvenPitchFr = EvIntensityFR,
        PlatformHfOddRollLeft = EvIntensityRL,
        PlatformHfOddRollRight = EvIntensityRR,
        Unknown = 0xFFFF
    }

    /// <summary>
    /// SRTA diagnostic types. Ex. Information, Warning....
    /// </summary>
    public enum SrtaDiagnostics
    {
        Debug,
        Information,
        Warning,
        Error,
        Fatal,
        VelocityTrap
    }

    public enum SrtaReadbacksDis
    {
        Info,
        State,
        InputFPS,
    }
}
