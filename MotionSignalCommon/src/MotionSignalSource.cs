/*
 * Lists the games and simulators that can supply motion signals; members take implicit values
 * starting from 0.
 */
namespace Motion.Signal.Common
{
    public enum MotionSignalSource
    {
        BeamNG,
        DR2,
        AMS2,
        PCars2,    
        PCars3,    
        F1_2021,    
        F1_22,
        F1_23, 
        FH4,
        FH5,
        FM8,
        XPlane,
        DCS,    
        KartKraft,
        WRC,
        WRCG
    }
}
