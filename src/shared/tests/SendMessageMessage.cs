namespace galbevan.mobile3.shared.tests
{
    /// <summary>
    /// Request body for sending a text message to a run.
    /// </summary>
    public class SendMessageMessage
    {
        /// <summary>
        /// Client Id
        /// </summary>
        public int SVClientId { get; set; }

        /// <summary>
        /// Id of the route
        /// </summary>
        public int RunId { get; set; }

        /// <summary>
        /// Message text
        /// </summary>
        public string MessageText { get; set; }
    }
}
