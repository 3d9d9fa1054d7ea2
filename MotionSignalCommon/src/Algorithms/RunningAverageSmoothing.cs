using System;
using Motion.Common;

namespace Motion.Signal.Common.Algorithms
{
    /// <summary>
    /// Keeps one circular buffer and running sum per stream, so each average costs O(1) per sample.
    /// </summary>
    public class RunningAverageSmoothing : IAlgorithm
    {
        private CircularBuffer<double>[] _data;
        private int[] _bufferSizes;
        private double[] _runningSum;
        private double[] _value;

        public const string ParameterPrefix = "BufferSize";
        private const int MinUserValue = 0;
        private const int MaxUserValue = 10;
        private object _locker;
        private int[] _minBufferSizes;
        private int[] _maxBufferSizes;

        public IAlgorithmDictionary<string, double> Parameters { get; private set; }

        /// <summary>
        /// Intialiazed the smoothing with the same buffer size for all streams
        /// </summary>
        /// <param name="numberOfStreams"></param>
        /// <param name="bufferSize"></param>
        public RunningAverageSmoothing(int numberOfStreams, int bufferSize)
        {
            // Each stream gets user value 0 with min equal to max, so the buffer size is always
            // bufferSize.
            int[] userValues = new int[numberOfStreams];
            int[] minBufferSizes = new int[numberOfStreams];
            int[] maxBufferSizes = new int[numberOfStreams];
            for (int i = 0; i < numberOfStreams; i++)
            {
                userValues[i] = 0;
                minBufferSizes[i] = bufferSize;
                maxBufferSizes[i] = bufferSize;
            }
            Initialize(userValues, minBufferSizes, maxBufferSizes);
        }


        public RunningAverageSmoothing(int[] userValues, int[] minBufferSizes, int[] maxBufferSizes)
        {
            Initialize(userValues, minBufferSizes, maxBufferSizes);
        }

        /// <summary>
        /// Initialize the parameters for the Running Average
        /// </summary>
        /// <param name="userValues">The values read from Motion.UserInterface application - between min and max values </param>
        /// <param name="minBufferSizes">The min number of elements to be keept in memory to calculate the rolling average</param>
        /// <param name="maxBufferSizes">The max number of elements to be keept in memory to calculate the rolling average</param>
        public void Initialize(int[] userValues, int[] minBufferSizes, int[] maxBufferSizes)
        {
            // The stream count comes from minBufferSizes; userValues and maxBufferSizes must be at
            // least as long.
            int numberOfStreams = minBufferSizes.Length;

            Parameters = new AlgorithmParametersDictionary<string, double>();

            Parameters.ParameterChanged += OnParameterChanged;
            _bufferSizes = new int[numberOfStreams];
            _minBufferSizes = new int[numberOfStreams];
            _maxBufferSizes = new int[numberOfStreams];
            _runningSum = new double[numberOfStreams];
            // A one-element array reused as the Enqueue argument, so no array is allocated per
            // sample.
            _value = new double[1];
            _data = new CircularBuffer<double>[numberOfStreams];
            for (int i = 0; i < numberOfStreams; i++)
            {
                Parameters.Add($"{ParameterPrefix}{i}", userValues[i]);
                _minBufferSizes[i] = minBufferSizes[i];
                _maxBufferSizes[i] = maxBufferSizes[i];
                // Set after the min and max arrays because CalculateBufferSize reads them.
                _bufferSizes[i] = CalculateBufferSize(i, userValues[i]);
                _runningSum[i] = 0;
                _data[i] = new CircularBuffer<double>(_bufferSizes[i]);
                // Prefills with zeros so the first Dequeue always returns a value and the sum
                // stays consistent.
                for (int j = 0; j < _bufferSizes[i]; j++)
                    _data[i].Enqueue(_value);
            }

            _locker = new object();
        }

        ~RunningAverageSmoothing()
        {
            Parameters.ParameterChanged -= OnParameterChanged;
        }

        /// <summary>
        /// Converts UI value to buffer size using calibration values.
        /// </summary>
        /// <param name="streamIndex">Correponds the Dof</param>
        /// <param name="userValue">The calibration value</param>
        /// <returns></returns>
        private int CalculateBufferSize(int streamIndex, int userValue)
        {
            // The * is done first to avoid integer division.
            var bufferSize = (_maxBufferSizes[streamIndex] - _minBufferSizes[streamIndex]) * userValue / MaxUserValue + _minBufferSizes[streamIndex];
            // A zero size is raised to 1 so the divisions by _bufferSizes never divide by zero.
            return (bufferSize == 0) ? 1 : bufferSize;
        }

        private void OnParameterChanged(object sender, AlgorithmParameterChangedEventArgs<string, double> e)
        {
            // Extract the stream index from the parameter
            string sIndex = e.Key;
            int parameterLength = ParameterPrefix.Length;
            // Keys look like "BufferSize3"; the digits after the prefix pick the stream.
            int streamIndex = Convert.ToInt32(sIndex.Substring(parameterLength, sIndex.Length - parameterLength));
            // CalculateBufferSize of the new buffer
            int userValue = Convert.ToInt32(e.Value);
            int newBufferSize = CalculateBufferSize(streamIndex, userValue);
            // Calculate the new running sum
            lock (_locker)
            {
                // Keeps the current average across the resize: the new buffer is filled with it,
                // so the output does not jump.
                double average = _runningSum[streamIndex] / _bufferSizes[streamIndex];
                _data[streamIndex] = new CircularBuffer<double>(newBufferSize);
                _bufferSizes[streamIndex] = newBufferSize;
                _value[0] = average;
                for (int i = 0; i < newBufferSize; i++)
                    _data[streamIndex].Enqueue(_value);
                _runningSum[streamIndex] = newBufferSize * average;
            }
        }

        public double Calculate(int streamIndex, double value)
        {
            lock (_locker)
            {
                _runningSum[streamIndex] += value;
                // Removes the oldest sample so the sum always covers exactly _bufferSizes
                // elements.
                _runningSum[streamIndex] -= _data[streamIndex].Dequeue(1)[0];
                _value[0] = value;
                _data[streamIndex].Enqueue(_value);
                return _runningSum[streamIndex] / _bufferSizes[streamIndex];
            }
        }

        public double Calculate(int streamIndex, double value, bool isFirstData)
        {
            lock (_locker)
            {
                // Fills the buffer with the first sample so the average starts at that value
                // instead of ramping up from zero.
                if (isFirstData)
                {
                    _value[0] = value;
                    for (int i = 0; i < _bufferSizes[streamIndex]; i++)
                        _data[streamIndex].Enqueue(_value);
                    _runningSum[streamIndex] = _bufferSizes[streamIndex] * value;
                    return value;
                }
                else
                {
                    return Calculate(streamIndex, value);
                }
            }
        }

        /// <summary>
        /// Returns the filtered value and drag it to the real value instantly,  instead of averaging it throught the buffer.
        /// Usefull to get out of lengthy interpolation.
        /// </summary>
        /// <param name="streamIndex">Correponds the Dof</param>
        /// <param name="value">The dummy filtered value</param>
        /// <returns></returns>
        public double DragTo(int streamIndex, double value)
        {
            lock (_locker)
            {
                _value[0] = value;
                for (int i = 0; i < _bufferSizes[streamIndex]; i++)
                    _data[streamIndex].Enqueue(_value);
                // The buffer now holds only value, so the sum is size times value.
                _runningSum[streamIndex] = _bufferSizes[streamIndex] * value;
                return value;
            }
        }

        /// <summary>
        /// Calculates the Running average with multiple input
        /// </summary>
        /// <param name="streamIndex">The index of the Dof</param>
        /// <param name="values">An array of values at streamIndex</param>
        public double Calculate(int streamIndex, double[] values)
        {
            lock (_locker)
            {
                // Each value goes in one by one, so an empty array only returns the current
                // average.
                for (var i = 0; i < values.Length; i++)
                {
                    _runningSum[streamIndex] += values[i];
                    _runningSum[streamIndex] -= _data[streamIndex].Dequeue(1)[0];
                    _value[0] = values[i];
                    _data[streamIndex].Enqueue(_value);
                }
                return _runningSum[streamIndex] / _bufferSizes[streamIndex];
            }
        }

        /// <summary>
        /// Get the Running Average value to stream without adding a new value
        /// </summary>
        /// <param name="streamIndex">Dof</param>
        /// <returns></returns>
        public double Peek(int streamIndex)
        {
            lock (_locker)
            {
                return _runningSum[streamIndex] / _bufferSizes[streamIndex];
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                _value[0] = 0;
                for (int i = 0; i < _bufferSizes.Length; i++)
                {
                    _runningSum[i] = 0;
                    for (int j = 0; j < _bufferSizes[i]; j++)
                        _data[i].Enqueue(_value);
                }
            }
        }

        public void Clear(int streamIndex)
        {
            lock (_locker)
            {
                _value[0] = 0;
                _runningSum[streamIndex] = 0;
                for (int i = 0; i < _bufferSizes[streamIndex]; i++)
                    _data[streamIndex].Enqueue(_value);
            }
        }

    }
}
