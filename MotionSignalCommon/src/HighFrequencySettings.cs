/*
 * Holds high-frequency vibration settings as plain mutable values: for impacts and for road, an
 * enable flag, a minimum amplitude and a calibration slope and offset, plus EV intensity and
 * distribution.
 */
using Motion.Common;

namespace Motion.Signal.Common;

public class HighFrequencySettings
{
    public bool ImpactsEnabled { get; set; }
    public double ImpactsAmplitudeMin { get; set; }
    public double ImpactsCalSlope { get; set; }
    public double ImpactsCalOffset { get; set; }
    public bool RoadEnabled { get; set; }
    public double RoadAmplitudeMin { get; set; }
    public double RoadCalSlope { get; set; }
    public double RoadCalOffset { get; set; }
    public double EvIntensity { get; set; }
    public double EvDistribution { get; set; }
}
