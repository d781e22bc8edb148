namespace SensorApiNet.Data
{
    public class SensorApiErrorInformation
    {
        /// <summary>
        /// Gets the exception/developer message that should be displayed or logged into technical logs.
        /// </summary>
        /// <value>
        /// The exception/developer text.
        /// </value>
        public string ExceptionText { get; }

        /// <summary>
        /// Gets the user-friendly message that should be displayed or logged for end-customers.
        /// </summary>
        /// <value>
        /// The user text.
        /// </value>
        public string UserText { get; }

        /// <summary>
        /// When set, the device port probably stayed open after the error, so callers may need to
        /// close it before reopening.
        /// </summary>
        public bool PortIsLikelyOpened { get; }

        /// <summary>
        /// The values are assigned once here and the properties have no setters.
        /// </summary>
        public SensorApiErrorInformation(string exceptionText, string userText, bool portIsLikelyOpened)
        {
            ExceptionText = exceptionText;
            UserText = userText;
            PortIsLikelyOpened = portIsLikelyOpened;
        }
    }
}
