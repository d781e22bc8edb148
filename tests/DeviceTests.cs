/*
 * Covers the adapter side of SensorApi. It lists the bench's three adapters and opens one by
 * default, by serial number or by location id. It checks the errors of open and close and
 * identifies the sensor behind an adapter. It also shows where native log lines end up: in the
 * instance's log, or in Bench's global log.
 */
using System;
using System.Linq;
using FpcCCore;
using SensorApiNet.Enums;
using SensorApiNet.Structs;
using Xunit;

namespace SensorApiNet.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ListsTheBenchAdapters()
        {
            var devices = new ConnectedDeviceList(new RecordingLog(), new SensorApiNativeDesktop()).GetConnectedDevices();

            // The list keeps the bench's order A, B, C, and A and C share the FT232H type.
            Assert.Equal(new[] { Bench.SerialA, Bench.SerialB, Bench.SerialC }, devices.Select(device => device.SerialNumber));
            Assert.Equal(new[] { "FT232H", "FT4232H", "FT232H" }, devices.Select(device => device.Type.Description()));
            Assert.Equal("Sensor adapter B", devices[1].Description);
            Assert.Equal(0x1012u, devices[1].LocationId);
        }

        [Fact]
        public void OpensTheFirstAdapterOrOneBySerialOrLocation()
        {
            var sensorApi = Bench.Create();
            ushort hardwareId;

            // With no argument the first listed adapter opens, so the hardware id is sensor A's
            // 0x0A14.
            sensorApi.OpenDevice();
            sensorApi.ReadOutSensorType(out hardwareId);
            Assert.Equal(0x0A14, hardwareId);
            sensorApi.Close();

            // The red, yellow and green directions come back as direction0, direction1 and
            // direction2 of the HAL GPIO control, in that order.
            sensorApi.OpenDevice(Bench.SerialB, new SapiGpioSetup_t
            {
                red_dir = SapiGpioDirection.SAPI_GPIO_IN,
                yellow_dir = SapiGpioDirection.SAPI_GPIO_OUT,
                green_dir = SapiGpioDirection.SAPI_GPIO_IN
            });
            var gpio = sensorApi.SensorDriverStructCopy.device_handle.gpio_ctrl;
            Assert.Equal(new[] { HalGpioDirection.HAL_GPIO_IN, HalGpioDirection.HAL_GPIO_OUT, HalGpioDirection.HAL_GPIO_IN },
                new[] { gpio.direction0, gpio.direction1, gpio.direction2 });
            sensorApi.ReadOutSensorType(out hardwareId);
            Assert.Equal(0x0B21, hardwareId);
            sensorApi.Close();

            sensorApi.OpenDevice(0x1013u);
            Assert.Equal(sensor_type_t.INVALID, sensorApi.ReadOutSensorType(out hardwareId));
        }

        [Fact]
        public void OpenAndCloseErrors()
        {
            var sensorApi = Bench.Create();

            Assert.Equal(FpcStatus.FPC_DEVICE_NOT_FOUND, Bench.StatusOf(() => sensorApi.OpenDevice("FT1X9999")));
            Assert.Equal(FpcStatus.FPC_DEVICE_NOT_FOUND, Bench.StatusOf(() => sensorApi.OpenDevice(0x1099u)));
            // Close on a device that was never opened fails with a status instead of doing
            // nothing.
            Assert.Equal(FpcStatus.FPC_DEVICE_NOT_OPENED, Bench.StatusOf(() => sensorApi.Close()));

            sensorApi.OpenDevice(Bench.SerialA);
            // A second open while a device is open is refused with InvalidOperationException
            // rather than a native status, and the first device stays open for the Close that
            // follows.
            Assert.Throws<InvalidOperationException>(() => sensorApi.OpenDevice(Bench.SerialB));
            sensorApi.Close();
            Assert.Equal(FpcStatus.FPC_DEVICE_NOT_OPENED, Bench.StatusOf(() => sensorApi.ReadOutSensorType(out _)));
        }

        [Fact]
        public void IdentifiesTheSensorOfEachAdapter()
        {
            var sensorApi = Bench.Create();
            // IsSensorConnected answers false instead of throwing when no device is open, and also
            // on adapter C, which has no sensor.
            Assert.False(sensorApi.IsSensorConnected());

            sensorApi.OpenDevice(Bench.SerialA);
            Assert.Equal((sensor_type_t)20, sensorApi.ReadOutSensorType(out _));
            Assert.Equal(fpc_companion_chip_type_t.FPC_COMPANION_CHIP_FTR, sensorApi.ReadOutCompanionType(out var companionId));
            Assert.Equal(0x0301, companionId);
            Assert.True(sensorApi.IsSensorConnected());
            sensorApi.Close();

            sensorApi.OpenDevice(Bench.SerialC);
            Assert.False(sensorApi.IsSensorConnected());
        }

        [Fact]
        public void NativeLogReachesTheInstanceLogAndTheGlobalLog()
        {
            var log = new RecordingLog();
            Bench.Create(log).OpenDevice(Bench.SerialA);
            // Native text reaches the instance's log through WriteToLog, with the native function
            // name in parentheses and the source position after the message.
            Assert.True(log.Contains("WriteToLog: (OpenDevice) opened FT1A0001 (sensor_api.c:"));

            // The listing has no device handle, so its native log line goes to GlobalLog, the log
            // of the first SensorApi created, and not to the RecordingLog passed here.
            new ConnectedDeviceList(new RecordingLog(), new SensorApiNativeDesktop()).GetConnectedDevices();
            Assert.True(Bench.GlobalLog.Contains("WriteToLog: (CreateConnectedDeviceList) 3 adapters listed through hal_ftdi.dll"));
        }
    }
}
