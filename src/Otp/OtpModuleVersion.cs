/*
 * Module section layout versions 1 to 3, with zero meaning none.
 */
namespace SensorApiNet.Otp
{
    public enum OtpModuleVersion
    {
        None = 0,
        Version1 = 1,
        Version2 = 2,
        Version3 = 3,
    }
}
