/*
 * Source of raw motion data events, together with the frequency it reports.
 */
using System;

namespace Motion.Signal.Common
{
    public interface IRawMotionSignal
    {
        double Frequency { get; }

        event EventHandler<RawMotionDataEventArgs> RawData;

    }
}
