/*
 * Defines the connection states, the kinds of user action and the kinds of value that pass between
 * the wrapper classes and the protobuf messages. UserActions and ValueType give several names to
 * one number, so an alias compares equal to the member it names.
 */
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
        /// The numbers are cast straight to and from the protobuf enums in UserAction, and a cast
        /// keeps the number, so these values line up with that message's values only by number.
        /// </summary>
        ViewModelRequest = 0,
        ButtonClicked = 1,
        TextboxUpdated = 2,
        NumericalUpdated = 3,
        ItemSelected = 4,
        ToggleSwitched = 5,

        /// <summary>
        /// The names the view models, the server, the client and the UI use for the same actions.
        /// </summary>
        Connection = ViewModelRequest,
        LoadComplete = ViewModelRequest,
        PushButton = ButtonClicked,
        Click = ButtonClicked,
        ButtonPress = ButtonClicked,
        TextBox = TextboxUpdated,
        Input = TextboxUpdated,
        SetText = TextboxUpdated,
        NumericalUpdate = NumericalUpdated,
        Change = NumericalUpdated,
        SetValue = NumericalUpdated,
        Select = ItemSelected,
        SetItem = ItemSelected,
        Toggle = ToggleSwitched,
        ToggleOnOffValue = ToggleSwitched
    }
    
    public enum ValueType
    {
        Integer = 0,
        Double = 1,
        Boolean = 2,
        String = 3,
        /// <summary>
        /// Alias of Boolean with the same value 2, so ToString on that value may give either name.
        /// </summary>
        Bool = Boolean
    }
}
