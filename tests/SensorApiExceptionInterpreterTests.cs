/*
 * Checks how SensorApiExceptionInterpreter turns a SensorApiException into ErrorInformation. The
 * result holds a user message, a detailed exception text, and a flag saying whether the port is
 * likely still open.
 */
using SensorApiNet.Enums;
using SensorApiNet.Exception;
using SensorApiNet.Model;
using Xunit;

namespace SensorApiNet.Tests
{
    public class SensorApiExceptionInterpreterTests
    {
        private readonly SensorApiExceptionInterpreter _interpreter = new SensorApiExceptionInterpreter();

        [Fact]
        public void UnknownSensorModelLeavesThePortLikelyOpen()
        {
            // The exception is built directly from a status and the name of the command that
            // raised it.
            var information = _interpreter.CreateErrorInformation(new SensorApiException(FpcStatus.FPC_SENSOR_MODEL_UNKNOWN, "ConnectToSensor"));

            Assert.StartsWith("Can not communicate with the sensor.", information.UserText);
            Assert.Contains("Command: ConnectToSensor Status: FPC_SENSOR_MODEL_UNKNOWN", information.ExceptionText);
            // An unknown sensor model means the port was opened before the failure, so the flag is
            // set.
            Assert.True(information.PortIsLikelyOpened);
        }

        [Fact]
        public void FailedDeviceCallGivesGenericTextNamingItsCommand()
        {
            var sensorApi = Bench.Connect(Bench.SerialB);
            // 15000001 is out of bounds for SetSpiFrequency on SerialB, so the call throws.
            var exception = Assert.Throws<SensorApiException>(() => sensorApi.SetSpiFrequency(15000001));

            var information = _interpreter.CreateErrorInformation(exception);
            // For a status with no specific text, the user message names the command and the
            // status and points to the log.
            Assert.Equal("Error communicate with sensor, SetSpiFrequency (FPC_OUT_OF_BOUNDS, see log for detailed information)", information.UserText);
            Assert.False(information.PortIsLikelyOpened);
        }
    }
}
