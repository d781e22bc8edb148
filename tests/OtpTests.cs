/*
 * Exercises the one-time-programmable (OTP) area through a sensor connected via Bench. The area is
 * 32 bytes split into wafer, package, module and vendor sections, and each section carries its own
 * offset, size and version. Most tests build a section with OtpSectionFactory, write it, read the
 * whole area back, decode it, and compare every property. Other tests cover a blank area, refused
 * writes, and the sensor id built from the wafer section.
 */
using System;
using System.Linq;
using SensorApiNet.Enums;
using SensorApiNet.Otp;
using SensorApiNet.Otp.Interface;
using Xunit;

namespace SensorApiNet.Tests
{
    public class OtpTests
    {
        [Fact]
        public void BlankOtpReadsAsEmpty()
        {
            // A freshly connected SerialA sensor has an unwritten OTP area.
            var otp = Bench.Connect(Bench.SerialA).Otp.Read();

            // A blank area is 32 zero bytes with no bit errors. ToHexString writes each byte as
            // two hex digits separated by spaces.
            Assert.Equal(new byte[32], otp.Data);
            Assert.True(otp.IsEmpty);
            Assert.True(otp.IsVendorEmpty);
            Assert.False(otp.BitErrorInfo.AnyErrors);
            Assert.Equal(string.Join(" ", Enumerable.Repeat("00", 32)), otp.ToHexString());
            // The wafer section starts at offset 0, is 12 bytes long, and reads as version None
            // while blank.
            Assert.Equal((0, 12, OtpWaferVersion.None), (otp.Wafer.Offset, otp.Wafer.Size, otp.Wafer.Version));
            Assert.False(otp.Wafer.IsMarkedAsWritten() || otp.Wafer.IsVersionSupported() || otp.Wafer.IsVendorReserved());
            // The vendor section counts as reserved even when blank.
            Assert.True(otp.Vendor.IsVendorReserved());
            // None of the three structured sections can be decoded until it has a version written.
            Assert.Throws<NotSupportedException>(() => otp.DecodeWaferSection());
            Assert.Throws<NotSupportedException>(() => otp.DecodePackageSection());
            Assert.Throws<NotSupportedException>(() => otp.DecodeModuleSection());
        }

        [Fact]
        public void WaferSectionsDecodeBack()
        {
            var version1 = OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version1);
            (version1.LotId, version1.XCoordinate, version1.YCoordinate, version1.Id) = ("LOT123", 255, 0, 25);
            (version1.ClockTrimOscHigh, version1.ClockTrimOscLow) = (-16, 15);
            (version1.DateYear, version1.DateMonth, version1.DateDay) = (2127, 12, 31);
            // The helper returns the read-back info, so the section header can be checked after
            // decoding.
            var otp = AssertWrittenAndDecodedBack(version1, info => info.DecodeWaferSection());
            Assert.Equal(OtpWaferVersion.Version1, otp.Wafer.Version);
            Assert.True(otp.Wafer.IsMarkedAsWritten() && otp.Wafer.IsVersionSupported());
            Assert.False(otp.IsEmpty);

            var version2 = OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version2);
            (version2.LotId, version2.XCoordinate, version2.YCoordinate, version2.Id) = ("AB", -128, 128, 0);
            (version2.ClockTrimOscHigh, version2.ClockTrimOscLow) = (15, -16);
            (version2.DateYear, version2.DateMonth, version2.DateDay) = (2000, 1, 0);
            AssertWrittenAndDecodedBack(version2, info => info.DecodeWaferSection());

            // A Version63 wafer section is written with its factory defaults and still decodes to
            // the same values.
            otp = AssertWrittenAndDecodedBack(OtpSectionFactory.CreateWaferSectionV63(), info => info.DecodeWaferSection());
            Assert.Equal(OtpWaferVersion.Version63, otp.Wafer.Version);
        }

        [Fact]
        public void PackageSectionsDecodeBack()
        {
            var version1 = OtpSectionFactory.CreatePackageSectionV1();
            (version1.LotIdCompanionChipTsmc, version1.ClockTrimOscCompanionChip, version1.DesignVersionNumber) = ("TSMC42", -8, 255);
            AssertWrittenAndDecodedBack(version1, info => info.DecodePackageSection());

            var version2 = OtpSectionFactory.CreatePackageSectionV2();
            (version2.Vendor, version2.TestResult, version2.FpcDesignVersionNumber) = (127, true, 200);
            AssertWrittenAndDecodedBack(version2, info => info.DecodePackageSection());

            var version3 = OtpSectionFactory.CreatePackageSectionV3();
            (version3.Vendor, version3.TestResult, version3.FpcDesignVersionNumber) = (5, false, 1);
            (version3.DateYear, version3.DateMonth, version3.DateDay) = (0, 0, 0);
            var otp = AssertWrittenAndDecodedBack(version3, info => info.DecodePackageSection());
            // The package section sits right after the 12-byte wafer section, at offset 12, and is
            // 7 bytes long.
            Assert.Equal((12, 7, OtpPackageVersion.Version3), (otp.Package.Offset, otp.Package.Size, otp.Package.Version));
        }

        [Fact]
        public void ModuleSectionsDecodeBack()
        {
            var version1 = OtpSectionFactory.CreateModuleSectionV1();
            (version1.Vendor, version1.TestResult, version1.FpcDesignVersionNumber) = (64, true, 17);
            (version1.DateYear, version1.DateMonth, version1.DateDay) = (2024, 6, 15);
            AssertWrittenAndDecodedBack(version1, info => info.DecodeModuleSection());

            var version2 = OtpSectionFactory.CreateModuleSectionV2();
            (version2.Vendor, version2.TestResult, version2.FpcProductVariant, version2.FpcDesignVersionNumber) = (1, true, 31, 30);
            (version2.ExternalSensorAvailable, version2.DateYear, version2.DateMonth, version2.DateDay) = (true, 2031, 2, 29);
            var otp = AssertWrittenAndDecodedBack(version2, info => info.DecodeModuleSection());
            Assert.Equal(OtpModuleVersion.Version2, otp.Module.Version);
        }

        [Fact]
        public void VendorSectionHoldsItsBytes()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);

            // Only three bytes are given for the vendor section.
            sensorApi.Otp.Write(OtpSectionFactory.CreateVendorSection(new byte[] { 1, 2, 3 }));
            var otp = sensorApi.Otp.Read();
            // The vendor section is 8 bytes, and the five bytes that were not supplied read back
            // as zero.
            Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 0, 0, 0 }, otp.Data.Skip(otp.Vendor.Offset).Take(otp.Vendor.Size));
            Assert.False(otp.IsVendorEmpty);
            Assert.True(otp.Vendor.IsMarkedAsWritten());
            // After this write, the vendor version reads as 1.
            Assert.Equal((byte)1, otp.Vendor.Version);
            // The vendor bytes are the last 8 of the area, so both dumps end with them.
            // ToBinaryString writes each byte as eight bits.
            Assert.EndsWith("01 02 03 00 00 00 00 00", otp.ToHexString());
            Assert.EndsWith("00000001 00000010 00000011 00000000 00000000 00000000 00000000 00000000", otp.ToBinaryString());
        }

        [Fact]
        public void WriteErrors()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);
            // This fills the wafer section first, so the next write lands on OTP that is already
            // programmed.
            sensorApi.Otp.Write(OtpSectionFactory.CreateWaferSectionV63());

            // Writing the wafer section a second time is refused by the driver, which reports a
            // write failure status.
            Assert.Equal(FpcStatus.FPC_OTP_DRIVER_WRITE_FAILED, Bench.StatusOf(() => sensorApi.Otp.Write(OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version1))));
            // A 9-byte vendor buffer is one byte too many, and the driver reports a buffer size
            // status. A 32-byte buffer is refused earlier, with an ArgumentOutOfRangeException
            // instead of a status.
            Assert.Equal(FpcStatus.FPC_OTP_DRIVER_INVALID_BUFFER_SIZE, Bench.StatusOf(() => sensorApi.Otp.Write(OtpSectionFactory.CreateVendorSection(new byte[9]))));
            Assert.Throws<ArgumentOutOfRangeException>(() => sensorApi.Otp.Write(OtpSectionFactory.CreateVendorSection(new byte[32])));
            // Write refuses a section type it does not recognise.
            Assert.Throws<NotSupportedException>(() => sensorApi.Otp.Write(new OwnSection()));
            // The SerialB sensor has no OTP support, so even a read fails.
            Assert.Equal(FpcStatus.FPC_NOT_SUPPORTED, Bench.StatusOf(() => Bench.Connect(Bench.SerialB).Otp.Read()));
        }

        [Fact]
        public void SensorIdComesFromTheWaferSection()
        {
            var sensorApi = Bench.Connect(Bench.SerialA);
            // No sensor id can be produced while the wafer section is blank.
            Assert.Equal(FpcStatus.FPC_OTP_WAFER_SECTION_EMPTY, Bench.StatusOf(() => sensorApi.GetSensorId()));

            var wafer = OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version2);
            (wafer.LotId, wafer.Id, wafer.XCoordinate, wafer.YCoordinate, wafer.DateYear) = ("K7Q2", 5, -3, 7, 2020);
            sensorApi.Otp.Write(wafer);
            // The id is the lot id, then "-W" with the wafer id padded to two digits, then "-X"
            // and "-Y" with the signed coordinates. For example, lot K7Q2, id 5, x -3, y 7 gives
            // "K7Q2-W05-X-3-Y7".
            Assert.Equal("K7Q2-W05-X-3-Y7", sensorApi.GetSensorId());

            // On SerialB, GetSensorId returns null rather than a status error.
            Assert.Null(Bench.Connect(Bench.SerialB).GetSensorId());
        }

        /// <summary>
        /// Writes the section on a fresh sensor, reads and decodes it, and compares each field.
        /// </summary>
        private static IOtpInfo AssertWrittenAndDecodedBack<T>(T section, Func<IOtpInfo, object> decodeSection) where T : IOtpSection
        {
            var sensorApi = Bench.Connect(Bench.SerialA);
            sensorApi.Otp.Write(section);
            var otp = sensorApi.Otp.Read();
            // This both checks that the decoded object is a T and casts it to T.
            var decoded = Assert.IsAssignableFrom<T>(decodeSection(otp));
            // Reflection walks every public property of T, so a property later added to a section
            // type is compared without any change to this helper.
            foreach (var property in typeof(T).GetProperties())
            {
                Assert.Equal(property.GetValue(section), property.GetValue(decoded));
            }
            return otp;
        }

        /// <summary>
        /// Implements IOtpSection with no members, so Write gets a section type it cannot handle.
        /// </summary>
        private class OwnSection : IOtpSection
        {
        }
    }
}
