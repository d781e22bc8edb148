/*
 * A wafer section with no fields; writing it sends only the sensor pointer.
 */
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpWaferSectionV63 : OtpSection, IOtpWaferSectionV63
    {
        public OtpWaferSectionV63() { }
    }
}
