using BranelorLogger;
using Motion.Common;
using System;
using System.Collections.Generic;

namespace SRTA
{
    /// <summary>
    /// Holds a diagnosed events buffer
    /// </summary>
    class VelocityTrapDiagnostics
    {
        private VelocityTrapDiagPublisher _publisher;
        internal bool Publish { get; set; }

        private const string FileName = "Diagnostics";
        private const string FileExtension = ".vt";
        private const byte ByteStreamHeaderSize = 4; // Used for data size

        /// <summary>
        /// Adjust these parameters for various target requirements
        /// </summary>
        private readonly ushort _entrySizeBytes;
        private readonly QueueFixedSize<byte[]> _history;
        private readonly ushort _historySize; // History size in number of entries
        private ushort _actualHistorySize;
        private readonly object _locker;

        /// <summary>
        /// Instantiates a VelocityTrap diagnostics entity
        /// </summary>
        /// <param name="entrySizeBytes">entry byte size</param>
        /// <param name="historySeconds">number of seconds to save</param>
        /// <param name="inputPeriodMs">nominal data receiving rate</param>
        internal VelocityTrapDiagnostics(ushort entrySizeBytes, ushort historySeconds, byte inputPeriodMs)
        {
            _entrySizeBytes = entrySizeBytes;
            // Integer division: a 3 ms period gives 333, not 333.3; a zero period throws.
            float inputFrequency = 1000 / inputPeriodMs;
            // For example, 10 seconds at a 4 ms period gives 2500 entries; a product above 65535
            // wraps on the cast.
            _historySize = (ushort)(historySeconds * inputFrequency);
            _actualHistorySize = 0;
            _history = CreateHistory(_historySize);
            _locker = new object();
        }

        /// <summary>
        /// Creates a history of positions in queue
        /// </summary>
        private QueueFixedSize<byte[]> CreateHistory(ushort size)
        {
            List<byte[]> entries = new List<byte[]>(size);

            for (int i = 0; i < size; i++)
            {
                byte[] entry = new byte[_entrySizeBytes];
                entries.Add(entry);
            }
            return new QueueFixedSize<byte[]>(size, entries);
        }

        /// <summary>
        /// Saves data in cache
        /// </summary>
        internal void Add(byte[] byteArray, ushort startIndex)
        {
            lock (_locker)
            {
                // The oldest slot is overwritten in place and re-queued as newest, so no arrays
                // are allocated per entry.
                byte[] item = _history.PeekOldest(out ushort index);
                BranelorLog.HighFreqLog.Debug($"VelocityTrapDiagnostics::Add, {index}");

                // Recovered packets could be merged to the same item
                // where the packet could really have happen after that item
                // was saved and therefore its index will be wrong
                // Need to distinguish between just recovered packets to those
                // that are currently delivered in the correct order
                for (int i = 0; i < _entrySizeBytes; i++)
                {
                    // The source must hold at least _entrySizeBytes bytes from startIndex.
                    item[i] = byteArray[startIndex + i];
                }
                _history.Enqueue(index);

                if (_actualHistorySize < _historySize)
                {
                    _actualHistorySize++;
                }

                if (Publish == true)
                {
                    // Publishing happens inside the lock, so a slow publisher holds up both Add
                    // and Save.
                    _publisher.AddMotionData(item, 1);
                }
            }
        }

        /// <summary>
        /// Start publishing, if requested
        /// </summary>
        internal void Start()
        {
            if (Publish == true)
            {
                // The publisher is created lazily, so Publish must be true at Start for Add to be
                // able to publish.
                if (_publisher == null)
                {
                    _publisher = new VelocityTrapDiagPublisher(_entrySizeBytes);
                }
                _publisher.Start();
            }
        }

        /// <summary>
        /// Stop publishing, if requested
        /// </summary>
        internal void Stop()
        {
            if (Publish == true)
            {
                _publisher.Stop();
            }
        }

        /// <summary>
        /// Saves data into a binary stream on request
        /// The base assumes that data item length is fixed
        /// </summary>
        internal void Save()
        {
            // Read outside the lock; only this many entries are copied below, even if an Add
            // lands in the meantime.
            int entryCount = _actualHistorySize;
            int dataSize = entryCount * _entrySizeBytes;

            if (dataSize <= 0)
            {
                return;
            }

            // Add a 4 byte header including data size
            byte[] scratch = new byte[dataSize + ByteStreamHeaderSize];
            // The size header is little-endian, four bytes.
            scratch[0] = (byte)(dataSize);
            scratch[1] = (byte)(dataSize >> 8);
            scratch[2] = (byte)(dataSize >> 16);
            scratch[3] = (byte)(dataSize >> 24);

            lock (_locker)
            {
                byte[][] history = _history.GetItems();
                _history.PeekOldest(out ushort index);
                BranelorLog.HighFreqLog.Debug($"VelocityTrapDiagnostics::Save, Oldest item index: {index}");

                // Set the proper writing index, the oldest item. Once history is full,
                // the first write index is oldest item and then wraps up
                int j = _actualHistorySize >= _historySize ? index : 0;

                // Flatten the data
                for (int i = 0; i < entryCount; i++)
                {
                    for (int n = 0; n < _entrySizeBytes; n++)
                    {
                        scratch[ByteStreamHeaderSize + i * _entrySizeBytes + n] = history[j][n];
                    }

                    // Set circular buffer wrapping
                    j++;
                    // Wraps to slot 0 after the last slot.
                    j -= j == _historySize ? _historySize : 0;
                }
            }

            // The timestamp in the file name keeps each save distinct, to one-second resolution.
            EmbedLog.WriteBytes($"{FileName}_{DateTime.Now:yyyyMMddTHHmmss}{FileExtension}", scratch);
        }
    }

    class VelocityTrapDiagPublisher : MotionPublisher
    {
        // Data access location
        private const string MmfName = "WelteFenVT";

        /// <summary>
        /// Parametrized the publisher according to stored data, including its 4 byte size header
        /// </summary>
        internal VelocityTrapDiagPublisher(ushort dataSizeBytes) : base(MmfName, dataSizeBytes + 4) { }
    }
}
