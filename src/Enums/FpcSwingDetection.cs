/*
 * Swing detection choices: detect automatically, or force TX or swing mode.
 */
namespace SensorApiNet.Enums
{
    public enum FpcSwingDetection
    {
        FPC_AUTO_DETECT_SWING = 0x00,
        FPC_FORCE_TX = 0x01,
        FPC_FORCE_SWING = 0x02
    }
}
