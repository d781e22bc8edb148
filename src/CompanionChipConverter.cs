using System;
using DravolixCCore;
using SensorApiNet.Enums;
using SensorApiNet.Interface;

namespace SensorApiNet
{
    public class CompanionChipConverter : ICompanionChipConverter
    {
        public DravolixSwingDetection Convert(dravolix_companion_chip_type_t companionChip)
        {
            // Undefined values are rejected here so that only declared chip types can fall through
            // to auto-detect below.
            if (!Enum.IsDefined(typeof(dravolix_companion_chip_type_t), companionChip))
            {
                throw new ArgumentOutOfRangeException(nameof(companionChip));
            }

            // CS40 and CS50 force swing, FTR forces TX, and every other defined chip auto-detects.
            switch (companionChip) {
            case dravolix_companion_chip_type_t.DRAVOLIX_COMPANION_CHIP_CS40:
            case dravolix_companion_chip_type_t.DRAVOLIX_COMPANION_CHIP_CS50:
                return DravolixSwingDetection.DRAVOLIX_FORCE_SWING;
            case dravolix_companion_chip_type_t.DRAVOLIX_COMPANION_CHIP_FTR:
                return DravolixSwingDetection.DRAVOLIX_FORCE_TX;
            default:
                return DravolixSwingDetection.DRAVOLIX_AUTO_DETECT_SWING;
            }
        }
    }
}
