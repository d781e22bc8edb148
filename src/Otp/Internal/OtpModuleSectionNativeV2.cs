/*
 * Native mirror of a version 2 module section; structs are laid out sequentially by default, so
 * the field order here is the marshalled order. Both booleans are marshalled as single bytes.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Otp.Internal
{
    internal struct OtpModuleSectionNativeV2
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte Vendor;

        [MarshalAs(UnmanagedType.U1)]
        public bool TestResult;

        [MarshalAs(UnmanagedType.U1)]
        public byte FpcProductVariant;

        [MarshalAs(UnmanagedType.U1)]
        public byte FpcDesignVersionNumber;

        [MarshalAs(UnmanagedType.U1)]
        public bool ExternalSensorAvailable;

        /// <summary>
        /// The year takes two bytes, while every other field takes one.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public ushort DateYear;

        [MarshalAs(UnmanagedType.U1)]
        public byte DateMonth;

        [MarshalAs(UnmanagedType.U1)]
        public byte DateDay;
    }
}
