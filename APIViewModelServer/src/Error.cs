using API.ViewModelCommon;

namespace API.ViewModelServer
{
    /// <summary>
    /// Class for sending error messages that appear in a pop-up window if responded  
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    internal class Error : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Error" /> class.
        /// </summary>
        public Error() : base("Error")
        {
        }

        /// <summary>
        /// Evaluates the user action.
        /// </summary>
        /// <param name="action">The action.</param>
        protected override void EvaluateUserAction(UserAction action)
        {
            // Error is an output-only ViewModel, so no need to handle this event
        }

        /// <summary>
        /// Handles the modal message response from the UI client process.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="title">The title.</param>
        /// <returns>Always true.</returns>
        protected override bool OnModalMessageResponse(ModalMessageResponse response, string title)
        {
            // The response and title are never inspected: whichever button was pressed on the
            // error pop-up, the reply is acknowledged with true, as there is nothing to decide.
            return true;
        }
    }
}
