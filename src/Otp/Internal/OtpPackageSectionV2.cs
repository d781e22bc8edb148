/*
 * Managed view of a version 2 package section with vendor, test result and design version fields,
 * each range-checked before it reaches Native.
 */
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpPackageSectionV2 : OtpSection, IOtpPackageSectionV2
    {
        internal OtpPackageSectionNativeV2 Native;

        public OtpPackageSectionV2() { }

        internal OtpPackageSectionV2(OtpPackageSectionNativeV2 native)
        {
            Native = native;
        }

        public int Vendor
        {
            get { return Native.Vendor; }
            set
            {
                // Range is 0 to 127, checked before the byte cast.
                VerifyField(value, 0, 127);
                Native.Vendor = (byte)value;
            }
        }

        public bool TestResult
        {
            get { return Native.TestResult; }
            set { Native.TestResult = value; }
        }

        public int FpcDesignVersionNumber
        {
            get { return Native.FpcDesignVersionNumber; }
            set
            {
                // Allows the full byte range 0 to 255; negative values throw.
                VerifyField(value, 0, 255);
                Native.FpcDesignVersionNumber = (byte)value;
            }
        }
    }
}
