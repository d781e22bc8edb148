/*
 * Checks that SynchronizedSensorApi lets several threads share one wrapped sensor, and that an
 * abort can still reach a wait in progress.
 */
using System.Threading.Tasks;
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using Xunit;

namespace SensorApiNet.Tests
{
    public class SynchronizedSensorApiTests
    {
        [Fact]
        public void ServesOneSensorToSeveralThreads()
        {
            ISensorApi sensorApi = new SynchronizedSensorApi(Bench.Create());
            sensorApi.OpenDevice(Bench.SerialA);
            sensorApi.ConnectToSensor();
            var possibleHardware = sensorApi.PossibleHardware;

            // Eight parallel workers each run 50 rounds. Odd and even workers keep switching
            // SelectedHardware between the first two possible entries between reads.
            Parallel.For(0, 8, thread =>
            {
                for (var i = 0; i < 50; i++)
                {
                    sensorApi.SelectedHardware = possibleHardware[thread % 2].Descriptor;
                    sensorApi.ReadOutSensorType(out var hardwareId);
                    // The read returns the same hardware id no matter which entry was last
                    // selected.
                    Assert.Equal(0x0A14, hardwareId);
                }
            });
            sensorApi.Close();
        }

        [Fact]
        public void AbortReachesAWaitThatHoldsTheLock()
        {
            ISensorApi sensorApi = new SynchronizedSensorApi(Bench.Connect(Bench.SerialA));

            // The wait is expected to end with FPC_ABORTED once AbortWaitForFingerDetect is called
            // during it.
            Assert.Equal(FpcStatus.FPC_ABORTED, Bench.AbortedStatus(() => sensorApi.WaitForFingerDetect(1), sensorApi.AbortWaitForFingerDetect));
        }
    }
}
