/*
 * Mutable value type that bundles one raw motion sample with travel for the four suspension
 * corners, engine speed and road speed.
 */
namespace Motion.Signal.Common;

public struct RawMotionWithSuspData
{
    public uint TimeMs { get; set; }
    public double Pitch { get; set; }
    public double Roll { get; set; }
    public double Heave { get; set; }
    public double SuspensionTravelFL { get; set; }
    public double SuspensionTravelFR { get; set; }
    public double SuspensionTravelRR { get; set; }
    public double SuspensionTravelRL { get; set; }
    public double EngineSpeed { get; set; }
    public double SpeedMph { get; set; }
}
