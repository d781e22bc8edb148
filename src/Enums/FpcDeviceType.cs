/*
 * Lists the recognised device kinds with their numeric codes and maps each one to a short display
 * label through an extension method.
 */
namespace SensorApiNet.Enums
{
    public enum FpcDeviceType
    {
        FtDeviceUnknownOrUnsupported = 3,
        FtDevice4232H = 7,
        FtDevice232H = 8,
    }

    public static class FpcDeviceTypeExtension
    {
        public static string Description(this FpcDeviceType fpcDeviceType)
        {
            switch (fpcDeviceType)
            {
                case FpcDeviceType.FtDeviceUnknownOrUnsupported:
                    return "Not found";
                case FpcDeviceType.FtDevice232H:
                    return "FT232H";
                case FpcDeviceType.FtDevice4232H:
                    return "FT4232H";
                // Any other value, such as a cast integer, falls back to its enum name or number
                // text; for example (FpcDeviceType)5 gives "5".
                default:
                    return fpcDeviceType.ToString();
            }
        }
    }
}
