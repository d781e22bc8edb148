/*
 * Parsed view of OTP memory: the raw bytes, bit error counts, a layout flag and a descriptor for
 * each of the wafer, package, module and vendor sections. The decode methods turn a section into
 * its typed fields, and the string methods render the raw data as hex or binary text.
 */
using SensorApiNet.Otp.Internal;

namespace SensorApiNet.Otp.Interface
{
    public interface IOtpInfo
    {
        byte[] Data { get; }
        OtpBitErrorInfo BitErrorInfo { get; }
        bool IsOldLayout { get; }
        IOtpSectionInfo<OtpWaferVersion> Wafer { get; }
        IOtpSectionInfo<OtpPackageVersion> Package { get; }
        IOtpSectionInfo<OtpModuleVersion> Module { get; }
        IOtpSectionInfo<byte> Vendor { get; }
        bool IsEmpty { get; }
        bool IsVendorEmpty { get; }
        IOtpWaferSection DecodeWaferSection();
        IOtpPackageSection DecodePackageSection();
        IOtpModuleSection DecodeModuleSection();
        string ToHexString();
        string ToBinaryString();
    }
}
