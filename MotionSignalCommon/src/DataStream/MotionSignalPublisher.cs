/*
 * Serialises a MotionDataEventArgs into a fixed byte layout and passes it, with the frame-counter
 * increment, to the MotionPublisher base, which is built with a block name and a view size of 118
 * bytes. Each call rewrites one reused payload array in place before handing it on.
 */
using Motion.Common;
using System;

namespace Motion.Signal.Common.DataStream
{
    public class MotionSignalPublisher : MotionPublisher
    {
        private const int MmfViewSize = 118;  // MMF = Memory Mapped File
        private const string MmfName = "WelteFenMS";

        private readonly byte[] _motionDataBytes;

        public MotionSignalPublisher()
            : base(MmfName, MmfViewSize)
        {
            // The payload is 4 bytes shorter than the view, 114 bytes, and only this array is
            // handed to the base class.
            _motionDataBytes = new byte[MmfViewSize - 4];
        }

        #region Public Methods

        public void AddMotionData(MotionDataEventArgs data, int idIncrement)
        {
            ConvertMotionDataToBytesArray(data);
            base.AddMotionData(_motionDataBytes, idIncrement);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// BitConverter gives the bytes in the machine's byte order, so a reader must use the same
        /// order.
        /// </summary>
        private void AddDataToBytesArray(int startIndex, double data)
        {
            var bytes = BitConverter.GetBytes(data);
            for (var i = 0; i < 8; i++)
            {
                _motionDataBytes[startIndex + i] = bytes[i];
            }
        }

        private void AddDataToBytesArray(int startIndex, short data)
        {
            var bytes = BitConverter.GetBytes(data);
            for (var i = 0; i < 2; i++)
            {
                _motionDataBytes[startIndex + i] = bytes[i];
            }
        }

        /// <summary>
        /// Layout: five doubles at offsets 0, 8, 16, 24 and 32, a short row count at 40, then the
        /// shorts of each row in turn from offset 42. The 72 bytes left after the count hold at
        /// most 36 shorts, for example 12 rows of 3, so RoadVibrations must stay within that total.
        /// </summary>
        private void ConvertMotionDataToBytesArray(MotionDataEventArgs data)
        {
            var iOffset = 0;

            AddDataToBytesArray(iOffset, data.PitchPosition);
            iOffset += 8;
            AddDataToBytesArray(iOffset, data.RollPosition);
            iOffset += 8;
            AddDataToBytesArray(iOffset, data.Heave);
            iOffset += 8;
            AddDataToBytesArray(iOffset, data.PitchBias);
            iOffset += 8;
            AddDataToBytesArray(iOffset, data.RollBias);
            iOffset += 8;

            var vibrationCount = data.RoadVibrations.GetLength(0);
            // Only the row count is written; the column count from GetLength(1) is not stored, so
            // a reader must already know it.
            AddDataToBytesArray(iOffset, (short)vibrationCount);
            iOffset += 2;

            for (var i = 0; i < vibrationCount; i++)
            {
                for (var j = 0; j < data.RoadVibrations.GetLength(1); j++)
                {
                    AddDataToBytesArray(iOffset, data.RoadVibrations[i, j]);
                    iOffset += 2;
                }
            }
        }
        #endregion
    }
}
