namespace API.ViewModelServer
{
    /// <summary>
    /// Request for a modal message to be shown by the client
    /// </summary>
    public class ModalMessageRequest
    {
        /// <summary>
        /// Message is the body of the Error pop-up window message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Title is the header for the Error pop-up window message
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Affirmative text
        /// </summary>
        public string Affirmative { get; set; } = "OK";

        /// <summary>
        /// Negative text
        /// </summary>
        public string Negative { get; set; } = "Cancel";

        /// <summary>
        /// Auxiliary text
        /// </summary>
        public string Auxiliary { get; set; }

        /// <summary>
        /// Style determin that will be included in pop-up message. Number of active buttons on the error page.
        /// </summary>
        public ModalMessageStyle Style { get; set; }
    }
}
