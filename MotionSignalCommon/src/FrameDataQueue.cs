using System;
using BranelorLogger;

namespace Motion.Signal.Common;

/// <summary>
/// Fixed-size circular buffer of chars shared by producer and consumer threads; the buffer never
/// grows despite the constant's name.
/// </summary>
public class FrameDataQueue
{
    private readonly char[] _buffer;
    private int _current;
    private int _emptySpot;
    private const int BufferResizeIncrement = 192000;
    private readonly object _getQueueSizeLock;

    public int Count
    {
        get
        {
            lock (_getQueueSizeLock)
            {
                // When the write index has wrapped behind the read index, the stored span runs to
                // the end of the buffer and back. Example: current 191990, emptySpot 10 gives
                // 192000 + 10 - 191990 = 20.
                if (_emptySpot >= _current)
                {
                    return (_emptySpot - _current);
                }
                return ((BufferResizeIncrement + _emptySpot) - _current);
            }
        }
    }
    
    public FrameDataQueue()
    {
        _buffer = new char[BufferResizeIncrement];
        _current = 0;
        _emptySpot = 0;
        _getQueueSizeLock = new object();
    }

    public void Enqueue(char[] values)
    {
        for (var index = 0; index < values.Length; index++)
        {
            // The lock is taken per character, so a concurrent Dequeue can interleave with a long
            // Enqueue.
            lock (_getQueueSizeLock)
            {
                var nextSpot = _emptySpot + 1;

                if (nextSpot >= _buffer.Length)
                {
                    nextSpot = 0;
                }

                // Reaching the read index with the next write means the ring is full; the characters
                // already written in this call stay in the buffer when the exception is thrown.
                if (nextSpot == _current)
                {
                    BranelorLog.Log.Debug("Queue size reached its limit.");
                    throw new OverflowException("FrameDataQueue size reached its limit.");
                }

                _buffer[_emptySpot] = values[index];
                _emptySpot = nextSpot;
            }
        }
    }

    public char[] Dequeue(int numberOfData)
    {
        var data = new char[numberOfData];

        // A request larger than Count is only logged; the loop below stops at the write index and
        // leaves the remaining slots of the result empty.
        if (numberOfData > Count)
        {
            BranelorLog.Log.Debug($"FrameDataQueue::Dequeue, The size of the requested data for dequeue: {numberOfData}, is larger than the queue size: { Count}.");
        }

        lock (_getQueueSizeLock)
        {
            for (var index = 0; index < numberOfData && _current != _emptySpot; index++)
            {
                data[index] = _buffer[_current];
                _current++;

                if (_current >= _buffer.Length)
                {
                    _current = 0;
                }
            }
        }

        return data;
    }
}
