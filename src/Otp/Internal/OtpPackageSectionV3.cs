/*
 * Managed view of a version 3 package section: the version 2 fields plus a manufacturing date.
 * Each setter validates before writing to Native, which OtpApi passes by ref to the version 3
 * native writer.
 */
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpPackageSectionV3 : OtpSection, IOtpPackageSectionV3
    {
        internal OtpPackageSectionNativeV3 Native;

        public OtpPackageSectionV3() { }

        internal OtpPackageSectionV3(OtpPackageSectionNativeV3 native)
        {
            Native = native;
        }

        public int Vendor
        {
            get { return Native.Vendor; }
            set
            {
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
                VerifyField(value, 0, 255);
                Native.FpcDesignVersionNumber = (byte)value;
            }
        }

        public int DateYear
        {
            get { return Native.DateYear; }
            set
            {
                // A year of 0 skips the range check; any other value must lie in 2000 to 2127, so
                // 1999 throws.
                VerifyYear(value, 2000, 2127);
                Native.DateYear = (ushort)value;
            }
        }

        public int DateMonth
        {
            get { return Native.DateMonth; }
            set
            {
                // Allows 0 as well as 1 to 12.
                VerifyField(value, 0, 12);
                Native.DateMonth = (byte)value;
            }
        }

        public int DateDay
        {
            get { return Native.DateDay; }
            set
            {
                // Allows 0 to 31 regardless of month, since the day is not checked against
                // DateMonth.
                VerifyField(value, 0, 31);
                Native.DateDay = (byte)value;
            }
        }
    }
}
