/*
 * Native vendor section: a byte buffer sized by OtpApi.MaxSizeVendorSection, followed by a
 * one-byte length.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpVendorSectionNative
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = OtpApi.MaxSizeVendorSection)]
        public byte[] Data;

        [MarshalAs(UnmanagedType.U1)]
        public byte Length;
    }
}
