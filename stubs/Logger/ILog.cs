// Stand-in for the Logger library, which is not in the repository: the log interface that
// SensorApiNet writes to, with only the members it calls.
namespace Logger
{
    public interface ILog
    {
        void Debug(string message, string source);
        void Info(string message, string source);
        void Warn(string message, string source);
        void Error(string message, string source);
        void Fatal(string message, string source);
    }
}
