/*
 * Routes log messages from the native sensor library to a logger registered per device handle,
 * falling back to a global logger. Callers register a logger for a handle with AddInstanceLog.
 * LogCallback looks up the handle, formats the message and writes it at the matching level.
 * Instance loggers are held weakly, so once one is garbage-collected its handle quietly falls back
 * to the global log. Registration and lookup share one lock on the handle dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Logger;
using SensorApiNet.Enums;

namespace SensorApiNet
{
    internal class SensorApiNativeLogHelper
    {
        private readonly Dictionary<IntPtr, WeakReference<ILog>> _instanceLogs = new Dictionary<IntPtr, WeakReference<ILog>>();
        private readonly ILog _globalLog;
        private object _lockObject = new object();

        /// <summary>
        /// Holding the delegate in a field keeps it alive as long as this helper, which matters
        /// when it is handed to native code.
        /// </summary>
        public SensorApi.FpcLogCallback_t LogCallback;

        public SensorApiNativeLogHelper(ILog log)
        {
            _globalLog = log;
            LogCallback = LogMessage;
        }

        public void AddInstanceLog(IntPtr deviceHandle, ILog log)
        {
            lock (_lockObject)
            {
                // Registering a handle again replaces its earlier logger, since Add alone would
                // throw on the duplicate key.
                if (_instanceLogs.ContainsKey(deviceHandle))
                {
                    _instanceLogs.Remove(deviceHandle);
                }

                _instanceLogs.Add(deviceHandle, new WeakReference<ILog>(log));
            }
        }

        public void WriteToLog(IntPtr deviceHandle, IntPtr message, FpcLoggingLevel logLevel, IntPtr functionName, IntPtr file, uint line,
            ILog log)
        {
            // The three pointers are read as ANSI C strings; the result looks like "(func) message
            // (file.c:42)".
            var messageString = Marshal.PtrToStringAnsi(message);
            var functionNameString = Marshal.PtrToStringAnsi(functionName);
            var fileString = Marshal.PtrToStringAnsi(file);

            var logString = $"({functionNameString}) {messageString} ({fileString}:{line})";

            switch (logLevel)
            {
                case FpcLoggingLevel.SAPI_LOG_DEBUG:
                    log.Debug(logString, "WriteToLog");
                    break;
				case FpcLoggingLevel.SAPI_LOG_INFO:
					log.Info(logString, "WriteToLog");
					break;
                case FpcLoggingLevel.SAPI_LOG_WARN:
                    log.Warn(logString, "WriteToLog");
                    break;
                case FpcLoggingLevel.SAPI_LOG_ERROR:
                    log.Error(logString, "WriteToLog");
                    break;
                case FpcLoggingLevel.SAPI_LOG_FATAL:
                    log.Fatal(logString, "WriteToLog");
                    break;
                // Any level outside the five handled ones throws instead of being logged.
                default:
                    throw new System.Exception($"Does not support selected loglevel {logLevel}");

            }
        }

        private void LogMessage(IntPtr deviceHandle, IntPtr message, FpcLoggingLevel logLevel, IntPtr functionName,
            IntPtr file, uint line)
        {
            var instanceLog = GetLog(deviceHandle);
            WriteToLog(deviceHandle, message, logLevel, functionName, file, line, instanceLog);
        }

        private ILog GetLog(IntPtr deviceHandle)
        {
            lock (_lockObject)
            {
                if (_instanceLogs.TryGetValue(deviceHandle, out var instanceRef))
                {
                    // TryGetTarget fails once the logger has been collected; the dead entry stays
                    // in the dictionary and the global log is used instead.
                    if (instanceRef != null && instanceRef.TryGetTarget(out var instanceLog))
                    {
                        return instanceLog;
                    }
                }

                return _globalLog;
            }
        }
    }
}
