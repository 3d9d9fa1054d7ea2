/*
 * Indexes 0 to 11 span the twelve doubles GetData copies; slot 0 gates activity.
 */
namespace Motion.Signal.SimConnectWrapper;

public enum SimDataIndex
{
    IsUpdated = 0,
    Category = 1,
    Speed = 2,
    Surge = 3,
    Sway = 4,
    Heave = 5,
    Pitch = 6,
    Roll = 7,
    Engine1 = 8,
    Engine2 = 9,
    Rotor = 10,
    Tail = 11
}
