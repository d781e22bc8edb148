using System.Runtime.CompilerServices;
using SensorApiNet.Enums;
using Logger;

namespace SensorApiNet
{
    public class SensorApiBase
    {
        protected ILog Log { get; }

        public SensorApiBase(ILog log)
        {
            Log = log;
        }

        protected void LogMethodEntry([CallerMemberName] string callingMethodName = "")
        {
            // The logged text is the caller name plus the namespace of SensorApi, not of the
            // derived class.
            Log.Debug(callingMethodName + " " + typeof(SensorApi).Namespace, "LogMethodEntry");
        }

        /// <summary>
        /// Any status other than FPC_SUCCESS throws, and the exception carries the caller name as its
        /// command.
        /// </summary>
        protected static void ThrowIfFailed(FpcStatus status, [CallerMemberName] string callingMethodName = "")
        {
            if (status != FpcStatus.FPC_SUCCESS)
            {
                throw new Exception.SensorApiException(status, callingMethodName);
            }
        }
    }
}
