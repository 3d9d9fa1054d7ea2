/*
 * Reads iRacing's shared-memory header and telemetry buffers through a view accessor. Header
 * properties read memory on every access rather than caching. GetVarHeaders must run first to
 * build the name lookup. Each typed getter then adds the variable's offset to the start of the
 * buffer picked by GetLatestTickIndex, so values come from the most recently written of the
 * rotating buffers.
 */
namespace Motion.Signal.iRacing
{
    using System.Collections.Generic;
    using System.IO.MemoryMappedFiles;
    using System.Text;

    internal class iRSDKHeader
    {
        /// <summary>
        /// These are byte offsets used by the reads below. The H-prefixed ones point into the main
        /// header and the Var-prefixed ones into a variable header entry. Buffer descriptors start
        /// at VarBufOffset and sit VarBufSize bytes apart.
        /// </summary>
        public const int HVerOffset = 0x0,
            HStatusOffset = 0x4,
            HTickRateOffset = 0x8,

            HSesInfoUpdateOffset = 0xC,
            HSesInfoLenOffset = 0x10,
            HSesInfoOffsetOffset = 0x14,

            HNumVarsOffset = 0x18,
            HVarHeaderOffsetOffset = 0x1C,

            HNumBufOffset = 0x20,
            HBufLenOffset = 0x24,

            VarOffsetOffset = 0x4,
            VarCountOffset = 0x8,
            VarNameOffset = 0x10,
            VarDescOffset = 0x30,
            VarUnitOffset = 0x70,

            MaxString = 32,

            VarBufOffset = 0x30,
            VarBufOffsetOffset = 0x4,
            VarBufSize = 16;

        /// <summary>
        /// Scratch tick values for GetLatestTickIndex; its three slots limit how many buffers can
        /// be compared.
        /// </summary>
        private readonly int[] _ticks;

        /// <summary>
        /// Stride between consecutive variable header entries.
        /// </summary>
        public int VarHeaderSize = 144;
        private MemoryMappedViewAccessor _mmva;
        private const int MaxBufferCount = 3;

        internal Dictionary<string, VarHeader> VarHeaders = new();

        public iRSDKHeader(MemoryMappedViewAccessor mmva)
        {
            _mmva = mmva;
            _ticks = new int[MaxBufferCount];
        }

        public bool CanReadMemMap() => _mmva.CanRead;

        public int Version => _mmva.ReadInt32(HVerOffset);

        public int Status => _mmva.ReadInt32(HStatusOffset);

        public int TickRate => _mmva.ReadInt32(HTickRateOffset);

        public int SessionInfoUpdate => _mmva.ReadInt32(HSesInfoUpdateOffset);

        public int SessionInfoLength => _mmva.ReadInt32(HSesInfoLenOffset);

        public int SessionInfoOffset => _mmva.ReadInt32(HSesInfoOffsetOffset);

        public int VarCount => _mmva.ReadInt32(HNumVarsOffset);

        public int VarHeaderOffset => _mmva.ReadInt32(HVarHeaderOffsetOffset);

        public int BufferCount => _mmva.ReadInt32(HNumBufOffset);

        public int BufferLength => _mmva.ReadInt32(HBufLenOffset);

        /// <summary>
        /// Returns the index of the buffer with the highest tick counter. For example, ticks 100,
        /// 102 and 101 give index 1 and latestTick 102. On a tie the lower index wins because the
        /// comparison is strict.
        /// </summary>
        public int GetLatestTickIndex(out int latestTick)
        {
            var index = 0;
            _ticks[0] = _mmva.ReadInt32(VarBufOffset);
            for (var i = 1; i < BufferCount; ++i)
            {
                _ticks[i] = _mmva.ReadInt32(VarBufOffset + (i * VarBufSize));
                if (_ticks[i] > _ticks[index])
                {
                    index = i;
                }
            }

            latestTick = _ticks[index];
            return index;
        }

        /// <summary>
        /// Reads the data offset stored four bytes into the descriptor. For index 2 that is 0x30 +
        /// 32 + 4 = 84.
        /// </summary>
        public int GetBuffer(int index) => _mmva.ReadInt32(VarBufOffset + (index * VarBufSize) + VarBufOffsetOffset);

        /// <summary>
        /// Rebuilds the lookup from scratch. Each name comes from a fixed 32-byte field with
        /// trailing NULs trimmed, and a repeated name keeps the last entry.
        /// </summary>
        internal void GetVarHeaders()
        {
            VarHeaders.Clear();

            for (var i = 0; i < VarCount; ++i)
            {
                var offset = VarHeaderOffset + (i * VarHeaderSize);

                var type = _mmva.ReadInt32(offset);
                var varOffset = _mmva.ReadInt32(offset + VarOffsetOffset);
                var count = _mmva.ReadInt32(offset + VarCountOffset);

                var nameArr = new byte[MaxString];
                _mmva.ReadArray(offset + VarNameOffset, nameArr, 0, MaxString);

                var name = Encoding.Default.GetString(nameArr).TrimEnd('\0');

                VarHeaders[name] = new VarHeader(type, varOffset, count, name);
            }
        }

        /// <summary>
        /// An unknown name yields 0 instead of throwing; GetDoubleData and GetIntData behave the
        /// same way.
        /// </summary>
        internal float GetFloatData(string name, int index)
        {
            return !VarHeaders.ContainsKey(name) ? 0 : _mmva.ReadSingle(GetBuffer(index) + VarHeaders[name].Offset);
        }

        internal double GetDoubleData(string name, int index)
        {
            return !VarHeaders.ContainsKey(name) ? 0 : _mmva.ReadDouble(GetBuffer(index) + VarHeaders[name].Offset);
        }

        public bool GetBoolData(string name, int index)
        {
            return _mmva.ReadBoolean(GetBuffer(index) + VarHeaders[name].Offset);
        }

        /// <summary>
        /// Copies Count elements of the variable into data, so data must be at least that long. An
        /// unknown name leaves data unchanged.
        /// </summary>
        internal void GetFloatArray(string name, int index, ref float[] data)
        {
            if (VarHeaders.ContainsKey(name))
            {
                _mmva.ReadArray(GetBuffer(index) + VarHeaders[name].Offset, data, 0, VarHeaders[name].Count);
            }
        }

        internal int GetIntData(string name, int index)
        {
            return !VarHeaders.ContainsKey(name) ? 0 : _mmva.ReadInt32(GetBuffer(index) + VarHeaders[name].Offset);
        }
    }
}
