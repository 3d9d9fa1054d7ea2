using Motion.Signal.Common;

namespace Motion.Signal.AC;

/// <summary>
///     Adapter for the ACC simulator
/// </summary>
public class ACC : ACGeneric, IMotionSignal
{
    /// <summary>
    /// ACC publishes physics at 400 Hz.
    /// </summary>
    public ACC(PlatformSettings settings)
        : base(settings, 400.0)
    {
    }
}
