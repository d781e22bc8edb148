/*
 * Holds the vendor bytes as given; their 31-byte limit is enforced only when OtpApi writes them.
 */
using System;
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpVendorSection : OtpSection, IOtpVendorSection
    {
        public OtpVendorSection(Byte[] data)
        {
            Data = data;
        }

        public Byte[] Data { get; }
    }
}
