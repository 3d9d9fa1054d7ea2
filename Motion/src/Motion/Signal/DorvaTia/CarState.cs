/*
 * Lists the two modes of the simulated car: engine-only revving (Standby) or full motion
 * (Driving).
 */
namespace Motion.Signal.DorvaTia
{
    public enum CarState
    {
        Standby,
        Driving
    }
}
