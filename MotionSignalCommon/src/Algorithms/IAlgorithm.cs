/*
 * Algorithms expose named double parameters through a dictionary declaring a ParameterChanged
 * event; RunningAverageSmoothing handles that event to resize its buffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Motion.Signal.Common.Algorithms
{
    public interface IAlgorithm
    {
        IAlgorithmDictionary<string,double> Parameters { get; }
    }

    public interface IAlgorithmDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        event EventHandler<AlgorithmParameterChangedEventArgs<TKey, TValue>> ParameterChanged;

    }
}
