/*
 * Bit flags for an OTP section's status; several can be set at once, so 3 means supported and
 * marked as written.
 */
using System;

namespace SensorApiNet.Otp
{
    [Flags]
    public enum OtpSectionFlag
    {
        None = 0,
        SupportedVersion = 1 << 0,
        MarkedAsWritten = 1 << 1,
        VendorReserved = 1 << 2,
        OldLayoutEmpty = 1 << 3,
    }
}
