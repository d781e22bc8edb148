/*
 * Reads the whole OTP content as parsed information and writes one section at a time.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpApi
    {
        IOtpInfo Read();
        void Write(IOtpSection section);
    }
}
