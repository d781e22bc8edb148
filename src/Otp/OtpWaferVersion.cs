/*
 * Wafer section layout versions 1, 2 and 63, with zero meaning none.
 */
namespace SensorApiNet.Otp
{
    public enum OtpWaferVersion
    {
        None = 0,
        Version1 = 1,
        Version2 = 2,
        Version63 = 63,
    }
}
