/*
 * Describes one OTP section's offset, size and version, with status checks; T is the section's
 * version type.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpSectionInfo<out T> where T : struct
    {
        byte Offset { get; }
        byte Size { get; }
        T Version { get; }
        bool IsMarkedAsWritten();
        bool IsOldLayoutEmpty();
        bool IsVendorReserved();
        bool IsVersionSupported();
    }
}
