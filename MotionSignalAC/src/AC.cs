using Motion.Signal.Common;

namespace Motion.Signal.AC;

/// <summary>
///     Adapter for the AC simulator
/// </summary>
public class AC : ACGeneric, IMotionSignal
{
    /// <summary>
    /// AC publishes physics at 333 Hz.
    /// </summary>
    public AC(PlatformSettings settings)
        : base(settings, 333.0)
    {
    }
}
