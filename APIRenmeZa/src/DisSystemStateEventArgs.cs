namespace API.RenmeZa
{
    /// <summary>
    /// Carries information of device input systems's state.
    /// </summary>
    public class DisSystemStateEventArgs : EventArgs
    {
        /// <summary>
        /// Gets/Sets device input systems's state.
        /// </summary>
        public DisSystemStates State { get; set; }
    }
}
