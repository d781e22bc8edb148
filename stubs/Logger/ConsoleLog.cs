// Stand-in for the Logger library: a log that writes each line to the console's error stream,
// so that a program's own output stays apart from the log.
using System;

namespace Logger
{
    public class ConsoleLog : ILog
    {
        public void Debug(string message, string source)
        {
            Write("DEBUG", message, source);
        }

        public void Info(string message, string source)
        {
            Write("INFO", message, source);
        }

        public void Warn(string message, string source)
        {
            Write("WARN", message, source);
        }

        public void Error(string message, string source)
        {
            Write("ERROR", message, source);
        }

        public void Fatal(string message, string source)
        {
            Write("FATAL", message, source);
        }

        private static void Write(string level, string message, string source)
        {
            Console.Error.WriteLine($"{level} [{source}] {message}");
        }
    }
}
