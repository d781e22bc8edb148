/*
 * Maps a companion chip type to the swing detection mode the sensor should use, and rejects values
 * outside the enum.
 */
using System;
using FpcCCore;
using SensorApiNet.Enums;
using SensorApiNet.Interface;

namespace SensorApiNet
{
    public class CompanionChipConverter : ICompanionChipConverter
    {
        public FpcSwingDetection Convert(fpc_companion_chip_type_t companionChip)
        {
            // Numeric values cast into the enum without a named member are rejected here, rather
            // than falling through to the default auto-detect branch.
            if (!Enum.IsDefined(typeof(fpc_companion_chip_type_t), companionChip))
            {
                throw new ArgumentOutOfRangeException(nameof(companionChip));
            }

            switch (companionChip) {
            case fpc_companion_chip_type_t.FPC_COMPANION_CHIP_CS40:
            case fpc_companion_chip_type_t.FPC_COMPANION_CHIP_CS50:
                return FpcSwingDetection.FPC_FORCE_SWING;
            case fpc_companion_chip_type_t.FPC_COMPANION_CHIP_FTR:
                return FpcSwingDetection.FPC_FORCE_TX;
            // Any other defined chip falls back to automatic swing detection.
            default:
                return FpcSwingDetection.FPC_AUTO_DETECT_SWING;
            }
        }
    }
}
