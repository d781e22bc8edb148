/*
 * Checks the bounds that section objects from OtpSectionFactory enforce as fields are set. A
 * refused assignment throws InvalidFieldException<int> and leaves the old value in place. The
 * allowed range depends on the section type and version.
 */
using System;
using SensorApiNet.Otp;
using Xunit;

namespace SensorApiNet.Tests
{
    public class OtpSectionFactoryTests
    {
        [Fact]
        public void FieldPastItsBoundIsRefused()
        {
            var package = OtpSectionFactory.CreatePackageSectionV1();
            package.ClockTrimOscCompanionChip = -8;

            // The field accepts -8..7. Assigning 8 throws, and the message names the value and
            // both limits.
            var exception = Assert.Throws<InvalidFieldException<int>>(() => package.ClockTrimOscCompanionChip = 8);
            Assert.Equal("ClockTrimOscCompanionChip is out of range (value: 8, min: -8 max: 7)", exception.Message);
            // The refused assignment did not overwrite the -8 set two lines earlier.
            Assert.Equal(-8, package.ClockTrimOscCompanionChip);
        }

        [Fact]
        public void ZeroYearPassesOnlyWhereTheYearMayBeUnset()
        {
            var module = OtpSectionFactory.CreateModuleSectionV2();
            // The module section (version 2) accepts a year of 0 but not a real year like 2015.
            module.DateYear = 0;
            Assert.Throws<InvalidFieldException<int>>(() => module.DateYear = 2015);

            var wafer = OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version2);
            // The wafer section refuses 0, so its year cannot be left unset.
            Assert.Throws<InvalidFieldException<int>>(() => wafer.DateYear = 0);
        }

        [Fact]
        public void WaferCoordinateRangeFollowsTheVersion()
        {
            var version1 = OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version1);
            var version2 = OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version2);

            // Version 1 coordinates are unsigned (255 is accepted, -1 is not). Version 2
            // coordinates are signed (-128 is accepted, 129 is not).
            version1.XCoordinate = 255;
            version2.XCoordinate = -128;
            Assert.Throws<InvalidFieldException<int>>(() => version1.XCoordinate = -1);
            Assert.Throws<InvalidFieldException<int>>(() => version2.YCoordinate = 129);
            // Setting a coordinate on a Version63 wafer section is not supported at all.
            Assert.Throws<NotSupportedException>(() => OtpSectionFactory.CreateWaferSection(OtpWaferVersion.Version63).XCoordinate = 0);
        }
    }
}
