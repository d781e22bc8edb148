/*
 * Native mirror of a version 3 package section: the version 2 fields followed by a date. The year
 * takes two bytes and the month and day one byte each, stored in year, month, day order.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpPackageSectionNativeV3
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte Vendor;

        [MarshalAs(UnmanagedType.U1)]
        public bool TestResult;

        [MarshalAs(UnmanagedType.U1)]
        public byte FpcDesignVersionNumber;

        [MarshalAs(UnmanagedType.U2)]
        public ushort DateYear;

        [MarshalAs(UnmanagedType.U1)]
        public byte DateMonth;

        [MarshalAs(UnmanagedType.U1)]
        public byte DateDay;
    }
}
