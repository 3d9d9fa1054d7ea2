using System;

namespace SRTA
{
    /// <summary>
    /// Signed and unsigned number decoding functions
    /// </summary>
    static class NumberDecoder
    {
        /// <summary>
        /// Decodes a singed number
        /// </summary>
        /// <param name="size">size of number, 1,2 or 4 bytes</param>
        /// <param name="number">the number's byte section</param>
        public static int DecodeSignedNumber(byte size, byte[] number)
        {
            // Any size other than 1, 2 or 4 falls through the switch and yields 0, so a malformed
            // size is indistinguishable from a zero value.
            int decodedNumber = 0;
            switch (size)
            {
                case 1:
                    decodedNumber = (sbyte)number[0];
                    break;
                case 2:
                    // BitConverter uses the machine byte order, so multi-byte values are read as
                    // little-endian on the usual platforms.
                    decodedNumber = BitConverter.ToInt16(number, 0);
                    break;
                case 4:
                    decodedNumber = BitConverter.ToInt32(number, 0);
                    break;
            }
            return decodedNumber;
        }

        /// <summary>
        /// Decodes an unsigned number
        /// </summary>
        /// <param name="size">size of number, 1,2 or 4 bytes</param>
        /// <param name="number">the number's byte section</param>
        public static uint DecodeUnsignedNumber(byte size, byte[] number)
        {
            // Unknown sizes return 0, the same as a real zero value.
            uint decodedNumber = 0;
            switch (size)
            {
                case 1:
                    // A single byte is taken as-is, giving 0 to 255 with no sign extension.
                    decodedNumber = number[0];
                    break;
                case 2:
                    decodedNumber = BitConverter.ToUInt16(number, 0);
                    break;
                case 4:
                    decodedNumber = BitConverter.ToUInt32(number, 0);
                    break;
            }
            return decodedNumber;
        }

        /// <summary>
        /// Decodes a number according to given sign flag.
        /// </summary>
        /// <param name="isSigned">True or False of the given number</param>
        /// /// <param name="size">size of number, 1,2 or 4 bytes</param>
        /// <param name="number">the number's byte section</param>
        /// <returns>decoded number in string</returns>
        public static string DecodeNumber(bool isSigned, byte size, byte[] number)
        {
            string number_string;
            if (isSigned == true)
            {
                // The caller picks the sign; the same bytes FF FF give "-1" signed and "65535"
                // unsigned.
                number_string = DecodeSignedNumber(size, number).ToString();
            }
            else
            {
                number_string = DecodeUnsignedNumber(size, number).ToString();
            }
            return number_string;
        }
    }
}
