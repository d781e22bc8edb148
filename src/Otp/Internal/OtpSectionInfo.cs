using System;
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    /// <summary>
    /// Read only view of one section's version, position and flags as reported by the driver.
    /// </summary>
    internal class OtpSectionInfo<T> : IOtpSectionInfo<T> where T : struct
    {
        private OtpSectionInfoNative _native;

        internal OtpSectionInfo(OtpSectionInfoNative native)
        {
            _native = native;
        }

        private OtpSectionFlag Flags => _native.Flags;

        /// <summary>
        /// Converts the raw version number to T even when T has no matching member, so callers may
        /// see an undefined enum value. A T that is no enum, as the vendor section's byte, gets the
        /// raw number.
        /// </summary>
        public T Version => typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), _native.Version) : (T)(object)_native.Version;

        /// <summary>
        /// Offset and Size are bytes, so a section can start and span at most 255 bytes.
        /// </summary>
        public Byte Offset => _native.Offset;

        public Byte Size => _native.Size;

        /// <summary>
        /// Each check tests one bit, so several flags can be true at once.
        /// </summary>
        public Boolean IsVersionSupported() => ((Flags & OtpSectionFlag.SupportedVersion) != 0);

        public Boolean IsMarkedAsWritten() => ((Flags & OtpSectionFlag.MarkedAsWritten) != 0);

        public Boolean IsVendorReserved() => ((Flags & OtpSectionFlag.VendorReserved) != 0);

        public Boolean IsOldLayoutEmpty() => ((Flags & OtpSectionFlag.OldLayoutEmpty) != 0);
    }
}
