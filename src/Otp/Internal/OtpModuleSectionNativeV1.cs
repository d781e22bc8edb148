/*
 * Native mirror of a version 1 module section, with one-byte fields and a two-byte year. Structs
 * are laid out sequentially by default, so the field order below is the marshalled order.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpModuleSectionNativeV1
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
