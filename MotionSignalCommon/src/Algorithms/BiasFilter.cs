namespace Motion.Signal.Common.Algorithms;

/// <summary>
/// Smooths an angle in degrees through two smoothing channels and keeps the bias channel within
/// MaxDelta of the environment channel.
/// </summary>
public class BiasFilter
{
    private const int EnvironmentMotionIndex = 0;

    private readonly MotionSmoothing _smoothing;
    private readonly SmoothingIndex _smoothingIndexEnv;
    private readonly SmoothingIndex _smoothingIndexBias;
   
    public double EnvironmentValue { get; set; }
    public double BiasValue { get; set; }

    // DO NOT remove these lock statements, the class used to be per-thread when this click was being read from the configuration.
    // it's now per object, but this locks should assure safety in case this class is used in more then one thread in the future.
    private readonly object _locker;
    private double _maxDelta;
    public double MaxDelta
    { 
        get { lock (_locker) return _maxDelta; }
        set { lock (_locker)  _maxDelta = value; }
    }


    public BiasFilter(MotionSmoothing smoothing, SmoothingIndex smoothingIndexEnv, SmoothingIndex smoothingIndexBias, PlatformSettings settings, FreedomIndex freedomIndex)
    {
        _locker = new object();
        _smoothing = smoothing;
        _smoothingIndexEnv = smoothingIndexEnv;
        _smoothingIndexBias = smoothingIndexBias;

        var calibrations = settings.MotionSettings.MotionCalibrations[(int)freedomIndex];
        // Column 1 of the environment row of this axis's calibration supplies the initial allowed
        // gap between environment and bias.
        _maxDelta = calibrations.Calibrations[EnvironmentMotionIndex, 1];
    }
    
    public void Calculate(double value, bool isFirstData)
    {
        // Since all three axis are 'circular' they need special treatment to determine if they are using the decimal representation
        // 360 = 0 and 359.9 == -0.01 'for example'. If not, we'll get a higher then 180 angle turning always in the same direction
        // when going from -179 to 179 (+358) instead of turning the other way (-2)
        var angle = _smoothing.Peek(_smoothingIndexEnv);

        // Crossing the ±180 seam: e.g. smoothed 170 and input -175 is smoothed as 185, then
        // shifted by -360 back into range, a step of +15 rather than -345.
        if (angle > 90 && value < -90)
        {
            var value360 = value + 360;
            _smoothing.Calculate(_smoothingIndexEnv, value360, isFirstData);
            _smoothing.Calculate(_smoothingIndexBias, value360, isFirstData);

            angle = _smoothing.Peek(_smoothingIndexEnv);
            EnvironmentValue = _smoothing.DragTo(_smoothingIndexEnv, angle - 360);

            angle = _smoothing.Peek(_smoothingIndexBias);
            BiasValue = _smoothing.DragTo(_smoothingIndexBias, angle - 360);
        }
        else if (angle < -90 && value > 90)
        {
            var value360 = value - 360;
            _smoothing.Calculate(_smoothingIndexEnv, value360, isFirstData);
            _smoothing.Calculate(_smoothingIndexBias, value360, isFirstData);

            angle = _smoothing.Peek(_smoothingIndexEnv);
            EnvironmentValue = _smoothing.DragTo(_smoothingIndexEnv, angle + 360);

            angle = _smoothing.Peek(_smoothingIndexBias);
            BiasValue = _smoothing.DragTo(_smoothingIndexBias, angle + 360);
        }
        else
        {
            EnvironmentValue = _smoothing.Calculate(_smoothingIndexEnv, value, isFirstData);
            BiasValue = _smoothing.Calculate(_smoothingIndexBias, value, isFirstData);
        }

        // Read once under the lock so both comparisons use the same limit even if another thread
        // changes it.
        var maxDelta = MaxDelta;
        // The bias may lag the environment by at most maxDelta; e.g. environment 30, bias 10,
        // maxDelta 5 drags the bias to 25.
        if (EnvironmentValue > BiasValue + maxDelta)
        {
            BiasValue = _smoothing.DragTo(_smoothingIndexBias, EnvironmentValue - maxDelta);
        }
        else if (EnvironmentValue < BiasValue - maxDelta)
        {
            BiasValue = _smoothing.DragTo(_smoothingIndexBias, EnvironmentValue + maxDelta);
        }
    }

}
