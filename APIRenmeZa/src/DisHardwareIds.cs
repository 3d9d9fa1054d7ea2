namespace API.RenmeZa
{
    /// <summary>
    /// Hardware ID list that be used in Vehicle Sim ECU DIS case.
    /// </summary>
    public class DisHardwareIds
    {
        /// <summary>
        /// ID for VW RC model.
        /// </summary>
        public const string VWRC = "VW RC";
    }
}
