/*
 * Native bit error counts: the total and the largest count within one byte, each marshalled as an
 * unsigned 32-bit value.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpBitErrorInfoNative
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint Total;

        [MarshalAs(UnmanagedType.U4)]
        public uint MaxBitErrorsInOneByte;
    }
}
