namespace Motion.Common
{
    /// <summary>
    /// A sliding window of the last (x, y) pairs; index 0 is the oldest, Add drops the oldest when full.
    /// </summary>
    public class XyData<TX, TY>
    {
        private readonly TX[] _x;
        private readonly TY[] _y;
        private int _head;

        public XyData(int capacity)
        {
            _x = new TX[capacity];
            _y = new TY[capacity];
        }

        public int Count { get; private set; }

        public void Add(TX x, TY y)
        {
            var slot = (_head + Count) % _x.Length;
            _x[slot] = x;
            _y[slot] = y;
            if (Count < _x.Length)
                Count++;
            else
                _head = (_head + 1) % _x.Length;
        }

        public TX GetXValue(int i) => _x[(_head + i) % _x.Length];

        public TY GetYValue(int i) => _y[(_head + i) % _y.Length];
    }
}
