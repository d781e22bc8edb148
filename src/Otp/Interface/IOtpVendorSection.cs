/*
 * Vendor OTP section that exposes its content as raw bytes.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpVendorSection : IOtpSection
    {
        byte[] Data { get; }
    }
}
