/*
 * Maps a companion chip type to a swing detection setting.
 */
using FpcCCore;
using SensorApiNet.Enums;

namespace SensorApiNet.Interface
{
    public interface ICompanionChipConverter
    {
        FpcSwingDetection Convert(fpc_companion_chip_type_t companionChip);
    }
}
