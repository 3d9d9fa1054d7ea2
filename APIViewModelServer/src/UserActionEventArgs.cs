using System;
using System.Collections.Generic;
using API.ViewModelCommon;

namespace API.ViewModelServer
{
    /// <summary>
    /// EventArgs for server user actions
    /// </summary>
    public class UserActionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the UserAction object
        /// </summary>
        public UserAction Action { get; set; }

        /// <summary>
        /// A pointer to the "ServerId" variable declared in the inheriting class. This variable allows us to identify which 
        /// Server instance caused this event to be raised.
        /// </summary>
        public string ServerId;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserActionEventArgs"/> class. 
        /// Creates and sets properties for user action event that changed property (config parameter) value
        /// </summary>
        /// <param name="id">ID of a model (model name)</param>
        public UserActionEventArgs(string id)
        {
            // Stored as given, with no null or empty check; handlers rely on it to tell which
            // server instance raised the event.
            ServerId = id;
        }
    }

    /// <summary>
    /// Notification argument to pass on when controls on the server have changed
    /// </summary>
    public class ControlsChangedEventArg : EventArgs
    {
        /// <summary>
        /// Keys for the controls that have changed
        /// </summary>
        public List<string> ControlKeys { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlsChangedEventArg"/> class. 
        /// Creates a list of controls that have been changed
        /// </summary>
        /// <param name="controlKeys">A list of keys of the changed controls</param>
        public ControlsChangedEventArg(List<string> controlKeys)
        {
            // The list is kept by reference, not copied, so later changes the caller makes to it
            // are seen through ControlKeys.
            ControlKeys = controlKeys;
        }
    }
}
