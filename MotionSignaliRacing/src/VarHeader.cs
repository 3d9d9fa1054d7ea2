/*
 * Describes one telemetry variable from the shared-memory variable table: its element type, its
 * byte offset inside a data buffer, its element count and its name. It also gives the variable's
 * size in bytes.
 */
namespace Motion.Signal.iRacing
{
    internal enum VarType
    {
        Char = 0,
        Bool,
        Int,
        BitField,
        Float,
        Double
    }

    internal class VarHeader
    {
        internal VarHeader(int type, int offset, int count, string name)
        {
            Type = (VarType) type;
            Offset = offset;
            Count = count;
            Name = name;
        }

        internal VarType Type { get; }
        internal int Offset { get; }

        internal int Count { get; }

        internal string Name { get; }

        /// <summary>
        /// Size of one element. A type value outside the enum yields 0, which makes Length 0 too.
        /// </summary>
        public int Bytes
        {
            get
            {
                if (Type is VarType.Char or VarType.Bool)
                {
                    return 1;
                }

                if (Type is VarType.Int or VarType.BitField or VarType.Float)
                {
                    return 4;
                }

                if (Type == VarType.Double)
                {
                    return 8;
                }

                return 0;

            }
        }

        /// <summary>
        /// For example, a Float with Count 6 occupies 4 × 6 = 24 bytes.
        /// </summary>
        public int Length => Bytes * Count;
    }
}
