/*
 * Defines the exception raised for sensor API failures, carrying the failing status and the name
 * of the command that failed. Constructors with an optional command name take it from the calling
 * member through CallerMemberName, and every constructor builds its message as the command name
 * and a colon, followed by the status or the text.
 */
using System;
using System.Runtime.CompilerServices;
using SensorApiNet.Enums;

namespace SensorApiNet.Exception
{
    public class SensorApiException : System.Exception
    {
        public string Command { get; private set; }
        public FpcStatus Status { get; private set; }

        /// <summary>
        /// Gives the message "command: status"; for example, when thrown from OpenDevice with
        /// FPC_IO_ERROR it reads "OpenDevice: FPC_IO_ERROR".
        /// </summary>
        public SensorApiException(FpcStatus status, [CallerMemberName] string commandName = "")
            : base(string.Format("{0}: {1}", commandName, status))
        {
            Command = commandName;
            Status = status;
        }

        [Obsolete("This constructor is deprecated. Try specifying the FpcStatus as the second argument.")]
        public SensorApiException(String message, String commandName, FpcStatus status)
            : base(string.Format("{0}: {1} ({2})", commandName, message, status))
        {
            Command = commandName;
            Status = status;
        }

        public SensorApiException(String message, FpcStatus status, [CallerMemberName] string commandName = "")
            : base(string.Format("{0}: {1} ({2})", commandName, message, status))
        {
            Command = commandName;
            Status = status;
        }
        
        /// <summary>
        /// Wraps another exception, and Status is always FPC_FAILURE because no status is passed
        /// in.
        /// </summary>
        public SensorApiException(String message, System.Exception inner, [CallerMemberName] string commandName = "")
            : base(string.Format("{0}: {1} ({2})", commandName, message, FpcStatus.FPC_FAILURE), inner)
        {
            Command = commandName;
            Status = FpcStatus.FPC_FAILURE;
        }
    }
}
