namespace API.RenmeZa
{
    /// <summary>
    /// Carries information of SystemReadbacksEvent.
    /// </summary>
    public class SystemReadbacksEventArgs : EventArgs
    {
        /// <summary>
        /// System's readbacks.
        /// </summary>
        public Dictionary<string, string> Readbacks { get; set; } = default!;
    }
}
