using System.Collections.Generic;

namespace Motion.Common
{
    /// <summary>
    /// A ring of pre-allocated slots. PeekOldest gives the slot to overwrite next, and
    /// Enqueue(index) marks that slot as the newest one.
    /// </summary>
    public class QueueFixedSize<T>
    {
        private readonly T[] _items;
        private readonly ushort _size;
        private ushort _head;

        public QueueFixedSize(int size, List<T> items)
        {
            _size = (ushort)size;
            _items = items.ToArray();
            _head = 0;
        }

        public T PeekOldest(out ushort index)
        {
            index = _head;
            return _items[_head];
        }

        public void Enqueue(ushort index)
        {
            _head = (ushort)((index + 1) % _size);
        }

        public T[] GetItems()
        {
            return _items;
        }
    }
}
