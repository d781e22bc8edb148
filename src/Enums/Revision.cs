/*
 * Revision codes one to three stored as 0 to 2, with 0xFF marking an unsupported revision.
 */
namespace SensorApiNet.Enums
{
    public enum Revision
    {
        REVISION_1 = 0x00,
        REVISION_2 = 0x01,
        REVISION_3 = 0x02,
        REVISION_NOT_SUPPORTED = 0xFF
    }
}
