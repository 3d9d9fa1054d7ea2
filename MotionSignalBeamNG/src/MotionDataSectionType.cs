namespace Motion.Signal.BeamNG
{
    /// <summary>
    /// Number of road-vibration rows a frame carries; BeamNG fills row 0 only.
    /// </summary>
    public enum MotionDataSectionType : ushort
    {
        BeamNG = 1
    }
}
