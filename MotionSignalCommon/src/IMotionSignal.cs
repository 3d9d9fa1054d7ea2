/*
 * Contract for a motion source exposing named algorithms, a Data event, and Start and Stop
 * controls.
 */
using System;
using System.Collections.Generic;
using Motion.Signal.Common.Algorithms;

namespace Motion.Signal.Common
{
    public interface IMotionSignal
    {
        event EventHandler<MotionDataEventArgs> Data;
        IDictionary<string, IAlgorithm> Algorithms { get; }
        void Start();
        void Stop();
    }
}
