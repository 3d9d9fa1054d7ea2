/*
 * Event data carrying two integer arrays, the raw axis values and the calculated values, which
 * stay null until AddData is called.
 */
using System;

namespace Controls.Common
{
    public class DataEventArgs : EventArgs
    {
        public int[] Axis { get; private set; }
        public int[] Calculated { get; private set; }

        public DataEventArgs()
        {
        }

        public void AddData(int[] axis, int[] calculated)
        {
            Axis = axis;
            Calculated = calculated;
        }
    }
}
