namespace API.RenmeZa
{
    /// <summary>
    /// Carries information of SystemStateEvent.
    /// </summary>
    public class SystemStateEventArgs : EventArgs
    {
        /// <summary>
        /// System's state.
        /// </summary>
        public SystemStates State { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="state">System's state.</param>
        public SystemStateEventArgs(SystemStates state)
        {
            // Set once here; the setter remains public.
            State = state;
        }
    }
}
