/*
 * Start maps a block of viewSize bytes once. AddMotionData copies each payload after the 4-byte
 * header and then adds idIncrement to the counter at offset 0. Stop releases the view and the
 * block. One lock covers all three, so a write never runs against a view being disposed, and
 * writes before a successful Start or after Stop are dropped.
 */
using BranelorLogger;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Motion.Common
{
    /// <summary>
    /// Publishes data to a named shared-memory block: an Int32 update counter at offset 0,
    /// then the payload. On other systems than Windows the block is the file /dev/shm/&lt;name&gt;.
    /// </summary>
    public class MotionPublisher
    {
        private const int HeaderSize = 4;

        private readonly string _mmfName;
        private readonly int _viewSize;
        private readonly object _locker = new object();
        private MemoryMappedFile _mmf;
        private MemoryMappedViewAccessor _accessor;
        private int _id;

        public MotionPublisher(string mmfName, int viewSize)
        {
            _mmfName = mmfName;
            _viewSize = viewSize;
        }

        public void Start()
        {
            lock (_locker)
            {
                if (_accessor != null)
                    return;
                try
                {
                    if (OperatingSystem.IsWindows())
                    {
                        _mmf = MemoryMappedFile.CreateOrOpen(_mmfName, _viewSize);
                    }
                    else
                    {
                        // The Windows "Local\" namespace prefix is removed to leave a plain file
                        // name under /dev/shm.
                        var path = Path.Combine("/dev/shm", _mmfName.Replace("Local\\", ""));
                        _mmf = MemoryMappedFile.CreateFromFile(path, FileMode.OpenOrCreate, null, _viewSize, MemoryMappedFileAccess.ReadWrite);
                    }
                    _accessor = _mmf.CreateViewAccessor(0, _viewSize);
                }
                catch (Exception ex)
                {
                    // _accessor stays null here, so writes are dropped and a later Start tries
                    // again.
                    BranelorLog.Log?.Error($"MotionPublisher::Start, {_mmfName}: {ex.Message}");
                    _mmf?.Dispose();
                    _mmf = null;
                }
            }
        }

        public void Stop()
        {
            lock (_locker)
            {
                _accessor?.Dispose();
                _accessor = null;
                _mmf?.Dispose();
                _mmf = null;
            }
        }

        public void AddMotionData(byte[] data, int idIncrement)
        {
            lock (_locker)
            {
                if (_accessor == null)
                    return;
                // A longer payload is cut. For example, a 100-byte view keeps 96 of 200 bytes. A
                // shorter payload leaves older bytes after it in place.
                var count = Math.Min(data.Length, _viewSize - HeaderSize);
                _accessor.WriteArray(HeaderSize, data, 0, count);
                // The counter is written after the payload. An idIncrement of 0 rewrites the
                // payload without changing the counter.
                _id += idIncrement;
                _accessor.Write(0, _id);
            }
        }
    }
}
