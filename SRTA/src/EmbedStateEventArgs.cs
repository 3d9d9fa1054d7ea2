/*
 * Event data carrying a motion state number as a plain int.
 */
using System;

namespace SRTA
{
    public class EmbedStateEventArgs : EventArgs
    {
        public int State { get; }

        public EmbedStateEventArgs(int motionState) => State = motionState;
    }
}
