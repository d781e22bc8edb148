using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Logger;
using SensorApiNet.Enums;
using SensorApiNet.Exception;
using Xunit;

namespace SensorApiNet.Tests
{
    /// <summary>
    /// The stand-in's bench, and SensorApi instances built on it as a caller builds them.
    /// </summary>
    internal static class Bench
    {
        public const string SerialA = "FT1A0001";
        public const string SerialB = "FT1B0002";
        public const string SerialC = "FT1C0003";
        public const byte FingerRegister = 0xD0;

        /// <summary>
        /// The log of the first SensorApi, which the native log without a device handle reaches.
        /// </summary>
        public static readonly RecordingLog GlobalLog = new RecordingLog();

        static Bench()
        {
            new SensorApi(new SensorApiNativeDesktop(), new CompanionChipConverter(), GlobalLog);
        }

        public static SensorApi Create(ILog log = null)
        {
            return new SensorApi(new SensorApiNativeDesktop(), new CompanionChipConverter(), log ?? new RecordingLog());
        }

        public static SensorApi Connect(string serialNumber)
        {
            var sensorApi = Create();
            sensorApi.OpenDevice(serialNumber);
            sensorApi.ConnectToSensor();
            return sensorApi;
        }

        public static FpcStatus StatusOf(Action action)
        {
            return Assert.Throws<SensorApiException>(action).Status;
        }

        public static void PutFinger(SensorApi sensorApi, byte zones)
        {
            sensorApi.WriteRegister(new byte[] { FingerRegister, zones });
        }

        /// <summary>
        /// Aborts a wait that runs on another thread until it ends, as the wait clears its abort
        /// flag when it starts, and gives the status it failed with.
        /// </summary>
        public static FpcStatus AbortedStatus(Action wait, Action abort)
        {
            var task = Task.Run(wait);
            for (var i = 0; i < 500 && !task.IsCompleted; i++)
            {
                abort();
                Thread.Sleep(10);
            }
            return Assert.Throws<SensorApiException>(() => task.GetAwaiter().GetResult()).Status;
        }
    }

    internal class RecordingLog : ILog
    {
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        public bool Contains(string text)
        {
            return Lines.Any(line => line.Contains(text));
        }

        public void Debug(string message, string source) => Lines.Enqueue($"DEBUG {source}: {message}");
        public void Info(string message, string source) => Lines.Enqueue($"INFO {source}: {message}");
        public void Warn(string message, string source) => Lines.Enqueue($"WARN {source}: {message}");
        public void Error(string message, string source) => Lines.Enqueue($"ERROR {source}: {message}");
        public void Fatal(string message, string source) => Lines.Enqueue($"FATAL {source}: {message}");
    }
}
