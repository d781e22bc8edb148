/*
 * Tests register access on Bench sensors: plain and pointer-based reads and writes, write-backs,
 * IRQ reads, register dumps and their diffs, and capture settings. Several tests check results
 * through ConvertRegisterDumpToString, so expected values here match the dump text, where each
 * record is an address followed by the register's bytes.
 */
using SensorApiNet.Enums;
using SensorApiNet.Structs;
using Xunit;

namespace SensorApiNet.Tests
{
    public class RegisterTests
    {
        private const byte AdcRegister = 0xA0;
        /// <summary>
        /// 168 is 0xA8, the register that shows as "A8 ..." in the dumps and holds the pixel
        /// control bytes.
        /// </summary>
        private const byte PixelControlRegister = 168;

        [Fact]
        public unsafe void WrittenValuesAreReadBack()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            // The first byte is the register address, and the rest is data written from the
            // register's first byte onward.
            sensorApi.WriteRegister(new byte[] { AdcRegister, 3, 5 });
            Assert.Equal(new byte[] { 3, 5 }, sensorApi.ReadRegister(AdcRegister, 2));
            Assert.Equal(new byte[] { 3 }, sensorApi.ReadRegister(new byte[] { AdcRegister }, 1));

            var readData = new byte[2];
            // Only the first byte is rewritten, and the read of two bytes shows the second byte
            // still holding 5.
            sensorApi.WriteReadRegister(new byte[] { AdcRegister, 7 }, readData);
            Assert.Equal(new byte[] { 7, 5 }, readData);

            byte* register = stackalloc byte[] { AdcRegister, 1, 2 };
            byte* pointerReadData = stackalloc byte[2];
            // The pointer overload takes explicit lengths: three bytes written (address plus two
            // values) and two bytes read.
            sensorApi.WriteReadRegister(register, 3, pointerReadData, 2);
            Assert.Equal((1, 2), (pointerReadData[0], pointerReadData[1]));

            // The four bytes match the "A8 00 00 08 00" record in the dump test below.
            Assert.Equal(new byte[] { 0, 0, 8, 0 }, sensorApi.ReadRegisterWithWriteBack(PixelControlRegister, 4));
            // A read with write-back returns the current bytes and leaves them unchanged, as the
            // plain read that follows confirms.
            Assert.Equal(new byte[] { 1, 2 }, sensorApi.ReadRegisterWithWriteBack(new byte[] { AdcRegister }, 2));
            Assert.Equal(new byte[] { 1, 2 }, sensorApi.ReadRegister(AdcRegister, 2));

            byte irq;
            // Both the pointer form and the returning form read an IRQ value of 0 on an idle
            // sensor.
            sensorApi.ReadIrq(&irq);
            Assert.Equal(0, irq);
            Assert.Equal(0, sensorApi.ReadIrq());
        }

        [Fact]
        public void RegisterErrors()
        {
            var sensor1 = Bench.Connect(Bench.SerialA);
            // 0xFC shows up in the dump as "FC 0A 14", the same value as the hardware id 0x0A14,
            // and it cannot be written.
            Assert.Equal(FpcStatus.FPC_REGISTER_IS_NOT_WRITABLE, Bench.StatusOf(() => sensor1.WriteRegister(new byte[] { 0xFC, 0, 0 })));
            // Register 0xA0 holds two bytes, so a three-byte read is out of bounds.
            Assert.Equal(FpcStatus.FPC_OUT_OF_BOUNDS, Bench.StatusOf(() => sensor1.ReadRegister(AdcRegister, 3)));

            var sensor2 = Bench.Connect(Bench.SerialB);
            // On SerialB, register 172 can be neither read nor written.
            Assert.Equal(FpcStatus.FPC_REGISTER_IS_NOT_READABLE, Bench.StatusOf(() => sensor2.ReadRegister(172, 4)));
            Assert.Equal(FpcStatus.FPC_REGISTER_IS_NOT_WRITABLE, Bench.StatusOf(() => sensor2.WriteRegister(new byte[] { 172, 1 })));

            sensor2.Close();
            // After Close, device calls fail with a not-opened status.
            Assert.Equal(FpcStatus.FPC_DEVICE_NOT_OPENED, Bench.StatusOf(() => sensor2.DumpRegisters()));
        }

        [Fact]
        public void DumpsShowTheRegistersThatChanged()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            var first = sensorApi.DumpRegisters();
            Assert.Equal("18 00;A0 00 04;A4 00 01;A6 01;A8 00 00 08 00;AA 00 00;AC 00 00 00 00;AE FF 00;D0 00;FC 0A 14;",
                sensorApi.ConvertRegisterDumpToString(first));

            sensorApi.WriteRegister(new byte[] { Bench.FingerRegister, 0x0F });
            // The changed-register result uses the same length-prefixed layout. 0x02 covers the
            // address plus one data byte, the only register whose bytes differ from the first
            // dump.
            Assert.Equal(new byte[] { 0x02, Bench.FingerRegister, 0x0F }, sensorApi.DumpChangedRegisters(first));
            // Comparing two dumps gives the same bytes as comparing the first dump with the live
            // registers.
            Assert.Equal(new byte[] { 0x02, Bench.FingerRegister, 0x0F }, sensorApi.DiffRegisterDumps(first, sensorApi.DumpRegisters()));
        }

        [Fact]
        public void CaptureSettingsLiveInTheRegisterFile()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);
            var first = sensorApi.DumpRegisters();

            // Each setter below writes into a register, so the outcome is checked through the dump
            // diff rather than through separate state.
            sensorApi.SetAdcShiftGain(2, 6);
            sensorApi.SetCaptureMode(FpcSamplingMode.SAPI_SAMPLING_MODE_S4, 2);
            sensorApi.SetImageType(SapiImageType.SAPI_IMAGE_TEST_CHESS);
            sensorApi.SetPixelControl(new PixelControl { PixelGain = 5, EnableDacOffset = true, DacOffset = 9 });
            // SetPxlGain runs after SetPixelControl, so the pixel gain of 5 is replaced by 12
            // while the DAC offset settings stay.
            sensorApi.SetPxlGain(12);
            sensorApi.SetCheckerboardVector(true);
            sensorApi.SetCheckerboardVectorForActiveCurrent(false);
            sensorApi.ApplyPixelCalibrationProfile(FpcPixelCalibrationProfile.PIXEL_CALIBRATION_PROFILE_C);
            sensorApi.SetPixelCalibrationVectors();

            Assert.Equal((2, 6), (sensorApi.GetAdcShift(), sensorApi.GetAdcGain()));
            Assert.Equal(new PixelControl { PixelGain = 12, EnableDacOffset = true, DacOffset = 9 }, sensorApi.GetPixelControl());
            Assert.Equal(12, sensorApi.GetPxlGain());
            // "A0 02 06" is ADC shift 2 and gain 6. "A8 01 09 0C 00" is the DAC offset enable
            // flag, offset 9 and pixel gain 12.
            Assert.Equal("A0 02 06;A4 03 02;A6 02;A8 01 09 0C 00;AA 02 01;AE 02 01;",
                sensorApi.ConvertRegisterDumpToString(sensorApi.DumpChangedRegisters(first)));
        }

        [Fact]
        public void CaptureSettingErrors()
        {
            var sensor1 = Bench.Connect(Bench.SerialA);
            // On a sensor where no profile has been applied, there are no vectors to set. The
            // previous test applies profile C first.
            Assert.Equal(FpcStatus.FPC_NO_PIXEL_CALIBRATION_VECTORS_DEFINED, Bench.StatusOf(() => sensor1.SetPixelCalibrationVectors()));
            Assert.Equal(FpcStatus.FPC_PIXEL_SETTING_NOT_FOUND_IN_TABLE,
                Bench.StatusOf(() => sensor1.ApplyPixelCalibrationProfile(FpcPixelCalibrationProfile.PIXEL_CALIBRATION_PROFILE_NONE)));

            // Writing 0x08 to the finger register changes the sample at index 3 from 20 to 200.
            Assert.Equal(20, sensor1.ReadAnalogSample(3));
            sensor1.WriteRegister(new byte[] { Bench.FingerRegister, 0x08 });
            Assert.Equal(200, sensor1.ReadAnalogSample(3));
            // Index 8 is past the last sample.
            Assert.Equal(FpcStatus.FPC_OUT_OF_BOUNDS, Bench.StatusOf(() => sensor1.ReadAnalogSample(8)));

            var sensor2 = Bench.Connect(Bench.SerialB);
            // SerialB does not support analog samples.
            Assert.Equal(FpcStatus.FPC_NOT_SUPPORTED, Bench.StatusOf(() => sensor2.ReadAnalogSample(0)));
        }
    }
}
