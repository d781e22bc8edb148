/*
 * Native mirror of a version 2 package section: vendor, a one-byte test result and design version,
 * in that order.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpPackageSectionNativeV2
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte Vendor;

        [MarshalAs(UnmanagedType.U1)]
        public bool TestResult;

        [MarshalAs(UnmanagedType.U1)]
        public byte FpcDesignVersionNumber;
    }
}
