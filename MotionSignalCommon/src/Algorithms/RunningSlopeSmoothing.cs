namespace Motion.Signal.Common.Algorithms
{
    using Motion.Common;

    public class RunningSlopeSmoothing : IAlgorithm
    {
        private readonly XyData<uint, double> _data;

        public IAlgorithmDictionary<string,double> Parameters { get; }

        public RunningSlopeSmoothing(double aFactor)
        {

            Parameters = new AlgorithmParametersDictionary<string,double>
            {
                {"A", aFactor}
            };
            _data = new XyData<uint, double>((int)(aFactor + 1));
        }

        /// <summary>
        /// deltaTime is in seconds and is stored as whole ms; for example 0.0166 s becomes 16 ms.
        /// </summary>
        public double Calculate(double position, double deltaTime)
        {

            // Convert time to integer number of ms
            uint deltaTimeMs = (uint) (deltaTime * 1000.0);
            _data.Add(deltaTimeMs, position);

            // Calculate slope over range
            var deltaPosition = position - _data.GetYValue(0);

            // Sum all time data to get total time in ms

            uint totalDeltaTime = 0;
            // Starts at 1: the slope spans from the oldest point, so the oldest interval is
            // excluded.
            for (var i = 1; i < _data.Count; i++)
            {
                totalDeltaTime += _data.GetXValue(i);
            }
            // Convert back to seconds
            var totalDeltaTimeInSeconds = totalDeltaTime / 1000.0;
            // Calculate slope
            return totalDeltaTime == 0 ? 0.0 : deltaPosition / totalDeltaTimeInSeconds;
        }
    }
}
