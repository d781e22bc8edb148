namespace SensorApiNet.Enums
{
    public enum FpcLoggingLevel
    {
        /// <summary>
        /// Levels rise from 0, so a filter can keep every level at or above a chosen threshold.
        /// </summary>
        SAPI_LOG_DEBUG = 0, /**< The debug level. Only for local debugging  */
        SAPI_LOG_INFO, /**< The information level. Not an error but worth noting for technical support communication */
        SAPI_LOG_WARN, /**< The warning level. Something is amiss, but technical support probably would not see it */
        SAPI_LOG_ERROR, /**< The error level. Something is amiss, but usually a function will return an error status/-no return as well. */
        SAPI_LOG_FATAL, /**< A fatal error. Should/will only occur for severe memory-related issues. */
    }
}
