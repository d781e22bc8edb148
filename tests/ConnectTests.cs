/*
 * Exercises connecting to the bench sensors through SensorApi. After OpenDevice, ConnectToSensor
 * fills the possible hardware variants and the properties read from the selected one. Sensor A
 * reports type 20 with an FTR chip and two coating variants, sensor B reports type 21 with a CS50
 * chip, and adapter C has no sensor. The size and product lookups run without any open device.
 */
using System;
using FpcCCore;
using FpcCCore.Hardware;
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using Xunit;

namespace SensorApiNet.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectFillsTheHardwareAndSelectingAnotherVariantChangesIt()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            // Connecting without a coating keeps both of sensor A's variants and selects the
            // coating-1 one.
            Assert.Equal(2, sensorApi.PossibleHardware.Count);
            Assert.Equal((fpc_coating_t)1, sensorApi.Coating);
            Assert.Equal("Bench Sensor 1, coating 1 Touch Sensor", sensorApi.FriendlyName);

            // Assigning SelectedHardware switches the variant, and both Coating and FriendlyName
            // follow it; the name embeds the coating number.
            sensorApi.SelectedHardware = sensorApi.PossibleHardware[1].Descriptor;
            Assert.Equal((fpc_coating_t)2, sensorApi.Coating);
            Assert.Equal("Bench Sensor 1, coating 2 Touch Sensor", sensorApi.FriendlyName);
        }

        [Fact]
        public void ConnectWithSwingDetectionOrCompanionChipAndCoating()
        {
            var sensorApi = Bench.Create();
            sensorApi.OpenDevice(Bench.SerialA);

            // Naming coating 2 narrows the variants to one, and the swing detection passed in is
            // kept in the driver struct copy.
            sensorApi.ConnectToSensor(FpcSwingDetection.FPC_FORCE_TX, (fpc_coating_t)2);
            Assert.Single(sensorApi.PossibleHardware);
            Assert.Equal((fpc_coating_t)2, sensorApi.Coating);
            Assert.Equal(FpcSwingDetection.FPC_FORCE_TX, sensorApi.SensorDriverStructCopy.swing_detection);

            // With COATING_UNKNOWN no coating filter applies, so both of sensor A's variants come
            // back.
            sensorApi.ConnectToSensor(fpc_companion_chip_type_t.FPC_COMPANION_CHIP_FTR, fpc_coating_t.COATING_UNKNOWN);
            Assert.Equal(2, sensorApi.PossibleHardware.Count);
        }

        [Fact]
        public void ConnectErrors()
        {
            var sensorApi = Bench.Create();
            sensorApi.OpenDevice(Bench.SerialA);
            // A setting that needs a connected sensor fails while the device is only opened.
            Assert.Equal(FpcStatus.FPC_SENSORSTRUCT_NOT_CONNECTED, Bench.StatusOf(() => sensorApi.SetSpiFrequency(1000000)));
            // Sensor A's chip is FTR, so a request for CS40 is refused. Coating 3 is sensor B's,
            // so sensor A has no configuration for it.
            Assert.Equal(FpcStatus.FPC_DOES_NOT_SUPPORT_THIS_COMPANION_CHIP,
                Bench.StatusOf(() => sensorApi.ConnectToSensor(fpc_companion_chip_type_t.FPC_COMPANION_CHIP_CS40, fpc_coating_t.COATING_UNKNOWN)));
            Assert.Equal(FpcStatus.FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST,
                Bench.StatusOf(() => sensorApi.ConnectToSensor(FpcSwingDetection.FPC_AUTO_DETECT_SWING, (fpc_coating_t)3)));

            sensorApi.ConnectToSensor(FpcSwingDetection.FPC_AUTO_DETECT_SWING, (fpc_coating_t)1);
            // After connecting with coating 1 only that variant is possible, so a descriptor with
            // coating 2 cannot be selected.
            Assert.Equal(FpcStatus.FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST,
                Bench.StatusOf(() => sensorApi.SelectedHardware = new HardwareDescriptor { coating = (fpc_coating_t)2 }));

            var withoutSensor = Bench.Create();
            withoutSensor.OpenDevice(Bench.SerialC);
            Assert.Equal(FpcStatus.FPC_SENSOR_MODEL_UNKNOWN, Bench.StatusOf(() => withoutSensor.ConnectToSensor()));
        }

        [Fact]
        public void PropertiesDescribeEachSensor()
        {
            // Each row lists width, height, SensorLength, type, chip, coating, revision, hardware
            // id, pixel control revision and the three support flags. SensorLength is width times
            // height: 112 x 88 = 9856 and 64 x 72 = 4608.
            Assert.Equal(new object[] { 112u, 88u, 9856u, (sensor_type_t)20, fpc_companion_chip_type_t.FPC_COMPANION_CHIP_FTR, (fpc_coating_t)1,
                    (byte)2, (ushort)0x0A14, Revision.REVISION_2, true, true, true },
                Describe(Bench.Connect(Bench.SerialA)));
            Assert.Equal(new object[] { 64u, 72u, 4608u, (sensor_type_t)21, fpc_companion_chip_type_t.FPC_COMPANION_CHIP_CS50, (fpc_coating_t)3,
                    (byte)1, (ushort)0x0B21, Revision.REVISION_1, false, false, false },
                Describe(Bench.Connect(Bench.SerialB)));
        }

        private static object[] Describe(ISensorApi sensorApi)
        {
            return new object[] { sensorApi.Width, sensorApi.Height, sensorApi.SensorLength, sensorApi.SensorType, sensorApi.CompanionChip,
                sensorApi.Coating, sensorApi.Revision, sensorApi.HwId, sensorApi.PxlCtrlRevision, sensorApi.IsAnalogFingerDetectSupported,
                sensorApi.IsOtpSupported, sensorApi.IsAnalogSampleSupported };
        }

        [Fact]
        public void ResetsAndClock()
        {
            // SetAdcShiftGain(3, 7) changes state before every reset, so the loop checks that each
            // of the three resets brings the two bytes at 0xA0 back to 0, 4.
            var sensor1 = Bench.Connect(Bench.SerialA);
            foreach (var reset in new Action[] { sensor1.HardwareReset, sensor1.SoftwareReset, sensor1.RestartSensor })
            {
                sensor1.SetAdcShiftGain(3, 7);
                reset();
                Assert.Equal(new byte[] { 0, 4 }, sensor1.ReadRegister(0xA0, 2));
            }
            sensor1.SetSpiSpeed(FpcSpiSpeed.FPC_SPI_CLK_30_MHZ);
            sensor1.SetSpiFrequency(30000000);
            sensor1.CalibrateClock();
            // 30000000 Hz is accepted and 30000001 is out of bounds, so sensor A's limit sits
            // exactly at 30 MHz.
            Assert.Equal(FpcStatus.FPC_OUT_OF_BOUNDS, Bench.StatusOf(() => sensor1.SetSpiFrequency(30000001)));

            var sensor2 = Bench.Connect(Bench.SerialB);
            sensor2.SetSpiSpeed(FpcSpiSpeed.FPC_SPI_CLK_15_MHZ);
            // Sensor B accepts 15 MHz but not 30 MHz, so the SPI limit depends on the sensor.
            Assert.Equal(FpcStatus.FPC_OUT_OF_BOUNDS, Bench.StatusOf(() => sensor2.SetSpiSpeed(FpcSpiSpeed.FPC_SPI_CLK_30_MHZ)));
        }

        [Fact]
        public void LooksUpSensorData()
        {
            var sensorApi = Bench.Create();

            // Type 21 is sensor B's model, and the lookup gives its 64 x 72 size; product 1
            // likewise resolves to sensor A's model and size.
            sensorApi.GetSensorSize((sensor_type_t)21, out var width, out var height);
            Assert.Equal((64u, 72u), (width, height));
            Assert.Equal(FpcStatus.FPC_SENSOR_MODEL_UNKNOWN, Bench.StatusOf(() => sensorApi.GetSensorSize(sensor_type_t.INVALID, out _, out _)));

            var info = sensorApi.GetSensorInfoForProduct((fpc_product_type_t)1);
            Assert.Equal(((sensor_type_t)20, 112u, 88u), (info.sensor_type, info.image_width, info.image_height));
            Assert.Equal(FpcStatus.FPC_SENSOR_CONFIGURATION_DOES_NOT_EXIST, Bench.StatusOf(() => sensorApi.GetSensorInfoForProduct((fpc_product_type_t)9)));
        }
    }
}
