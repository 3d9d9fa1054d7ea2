using System.Collections.Generic;

namespace API.ViewModelServer
{
    /// <summary>
    /// Class for sending error messages
    /// </summary>
    internal class ModalMessageProcessor
    {
        /// <summary>
        /// Gets the auxiliary text
        /// </summary>
        internal string Auxiliary { get; private set; }

        /// <summary>
        /// Gets the affirmative text
        /// </summary>
        internal string Affirmative { get; private set; } = "OK";

        /// <summary>
        /// Gets the negative text
        /// </summary>
        internal string Negative { get; private set; } = "Cancel";

        /// <summary>
        /// Gets and sets the title of the pop-up messages
        /// </summary>
        internal string Title { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModalMessageProcessor" /> class.
        /// </summary>
        internal ModalMessageProcessor()
        {
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>List of text messages for the pop-up window buttons</returns>
        internal List<string> ProcessRequest(ModalMessageRequest request)
        {
            // All three texts are stored whatever the Style, so ProcessResponse can map a returned
            // button text back, even for a button this Style left out.
            Affirmative = request.Affirmative;
            Negative = request.Negative;
            Auxiliary = request.Auxiliary;
            Title = request.Title;
            // Affirmative is always first, so the order is Affirmative, Negative, Auxiliary; a
            // Style not listed below gives just the affirmative button.
            List<string> returnList = new List<string>(3); // Affirmative, Negative, Auxiliary
            returnList.Add(request.Affirmative);
            switch (request.Style)
            {
                case ModalMessageStyle.AffirmativeNegative:
                    returnList.Add(request.Negative);
                    break;
                case ModalMessageStyle.AffirmativeNegativeAuxiliary:
                    returnList.Add(request.Negative);
                    returnList.Add(request.Auxiliary);
                    break;
            }

            return returnList;
        }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>Modal message response type</returns>
        internal ModalMessageResponse ProcessResponse(string response)
        {
            ModalMessageResponse modalMessageResponse;
            // Checked in this order, so when two buttons share a text the earlier wins, e.g.
            // Negative and Auxiliary both "Cancel" gives Negative.
            if (response == Affirmative)
            {
                modalMessageResponse = ModalMessageResponse.Affirmative;
            }
            else if (response == Negative)
            {
                modalMessageResponse = ModalMessageResponse.Negative;
            }
            else if (response == Auxiliary)
            {
                modalMessageResponse = ModalMessageResponse.Auxiliary;
            }
            else
            {
                // Any text matching no stored button; before a request is processed only "OK" and
                // "Cancel" match.
                modalMessageResponse = ModalMessageResponse.Invalid;
            }

            return modalMessageResponse;
        }
    }
}
