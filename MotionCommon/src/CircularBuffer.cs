namespace Motion.Common
{
    /// <summary>
    /// A fixed-capacity FIFO; enqueuing into a full buffer overwrites the oldest items.
    /// Not thread-safe: callers hold their own lock.
    /// </summary>
    public class CircularBuffer<T>
    {
        private readonly T[] _buffer;
        private int _head;
        private int _count;

        public CircularBuffer(int capacity)
        {
            _buffer = new T[capacity];
        }

        public void Enqueue(T[] items)
        {
            foreach (var item in items)
            {
                _buffer[(_head + _count) % _buffer.Length] = item;
                if (_count < _buffer.Length)
                    _count++;
                else
                    _head = (_head + 1) % _buffer.Length;
            }
        }

        public T[] Dequeue(int count)
        {
            var n = count < _count ? count : _count;
            var items = new T[n];
            for (var i = 0; i < n; i++)
            {
                items[i] = _buffer[_head];
                _head = (_head + 1) % _buffer.Length;
            }
            _count -= n;
            return items;
        }
    }
}
