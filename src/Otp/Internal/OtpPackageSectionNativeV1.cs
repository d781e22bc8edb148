/*
 * Native mirror of a version 1 package section.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpPackageSectionNativeV1
    {
        /// <summary>
        /// Fixed inline character buffer of size 7 inside the struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string LotIdCompanionChipTsmc;

        /// <summary>
        /// Signed, so the clock trim value can be negative.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public sbyte ClockTrimOscCompanionChip;

        [MarshalAs(UnmanagedType.U1)]
        public byte DesignVersionNumber;
    }
}
