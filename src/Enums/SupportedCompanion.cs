/*
 * Companion support values, each a distinct single bit: 1, 2 and 4.
 */
namespace SensorApiNet.Enums
{
    public enum SupportedCompanion
    {
        SUPPORTED_COMPANION_STANDALONE = 0x01,
        SUPPORTED_COMPANION_2050 = 0x02,
        SUPPORTED_COMPANION_2060 = 0x04
    }
}
