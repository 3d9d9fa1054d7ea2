namespace Motion.Signal.Common.Algorithms;

public class DeadZoneSmoothing : IAlgorithm
{
    public IAlgorithmDictionary<string, double> Parameters { get; }

    private double _fixedPosition;

    /// <param name="aFactor">The dead zone in um (having the position value in um)</param>
    public DeadZoneSmoothing(double aFactor)
    {
        Parameters = new AlgorithmParametersDictionary<string, double>
        {
            { "A", aFactor }
        };
    }

    /// <summary>
    /// Position is in metres and A in micrometres, hence the 1e-6 scale.
    /// </summary>
    public double Calculate(double position)
    {
        double deadZone =  Parameters["A"] * 0.000001;
        // Compares the distance to the held position, so a jump from +x to -x is tracked
        // unless it lies within the dead zone.
        if (Math.Abs(position - _fixedPosition) <= deadZone)
            return _fixedPosition; // Don't update the fixed position to make the weighted average
        
        _fixedPosition = position;
        return position;
    }

}
