/*
 * Sequential native mirror of the OTP information: a fixed 32-byte data array, the bit error
 * counts and a one-byte old-layout flag, followed by four section descriptors in wafer, package,
 * module and vendor order.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct OtpInfoNative
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Data;

        public OtpBitErrorInfoNative BitErrorInfo;

        [MarshalAs(UnmanagedType.U1)]
        public bool IsOldLayout;

        public OtpSectionInfoNative Wafer;
        public OtpSectionInfoNative Package;
        public OtpSectionInfoNative Module;
        public OtpSectionInfoNative Vendor;
    }
}
