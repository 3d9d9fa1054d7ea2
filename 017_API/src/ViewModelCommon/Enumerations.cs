namespace API.ViewModelCommon
{
    public enum Status
    {
        Disconnected,
        Connected
    }

    public enum UserActions
    {
        /// <summary>
        /// These numbers match the wire values of the generated action enum through the casts in
        /// UserAction, so they must stay aligned with it.
        /// </summary>
        ViewModelRequest = 0,
        ButtonClicked = 1,
        TextboxUpdated = 2,
        NumericalUpdated = 3,
        ItemSelected = 4,
        ToggleSwitched = 5
    }
    
    public enum ValueType
    {
        /// <summary>
        /// Cast to and from the generated value type, so the numbers must not change.
        /// </summary>
        Integer = 0,
        Double = 1,
        Boolean = 2,
        String = 3
    }
}
