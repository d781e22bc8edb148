/*
 * Native descriptor of one OTP section: status flags as a 4-byte integer, then a one-byte version,
 * size and offset.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpSectionInfoNative
    {
        [MarshalAs(UnmanagedType.I4)]
        public OtpSectionFlag Flags;

        [MarshalAs(UnmanagedType.U1)]
        public byte Version;

        [MarshalAs(UnmanagedType.U1)]
        public byte Size;

        [MarshalAs(UnmanagedType.U1)]
        public byte Offset;
    }
}
