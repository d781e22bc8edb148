/*
 * Checks the mapping from companion chip to swing detection in CompanionChipConverter, with one
 * theory row per chip it is expected to accept; CS40 has no row.
 */
using System;
using FpcCCore;
using SensorApiNet.Enums;
using Xunit;

namespace SensorApiNet.Tests
{
    public class CompanionChipConverterTests
    {
        [Theory]
        [InlineData(fpc_companion_chip_type_t.FPC_COMPANION_CHIP_CS50, FpcSwingDetection.FPC_FORCE_SWING)]
        [InlineData(fpc_companion_chip_type_t.FPC_COMPANION_CHIP_FTR, FpcSwingDetection.FPC_FORCE_TX)]
        [InlineData(fpc_companion_chip_type_t.FPC_COMPANION_TYPE_UNKNOWN, FpcSwingDetection.FPC_AUTO_DETECT_SWING)]
        public void ConvertsEachChipToItsSwingDetection(fpc_companion_chip_type_t chip, FpcSwingDetection expected)
        {
            Assert.Equal(expected, new CompanionChipConverter().Convert(chip));
        }

        [Fact]
        public void UndefinedChipIsRefused()
        {
            // 99 is not a named chip, so the converter throws instead of falling back to automatic
            // detection.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CompanionChipConverter().Convert((fpc_companion_chip_type_t)99));
        }
    }
}
