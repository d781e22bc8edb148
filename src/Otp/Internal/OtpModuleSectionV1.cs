/*
 * Managed, range-checked view of a version 1 module section; OtpApi passes its Native struct to
 * the native writer. Each setter validates before storing, so a rejected value leaves Native
 * unchanged and the narrowing casts cannot wrap.
 */
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpModuleSectionV1 : OtpSection, IOtpModuleSectionV1
    {
        internal OtpModuleSectionNativeV1 Native;

        public OtpModuleSectionV1() { }

        internal OtpModuleSectionV1(OtpModuleSectionNativeV1 native)
        {
            Native = native;
        }

        public int Vendor
        {
            get { return Native.Vendor; }
            set
            {
                // Range is 0 to 127, and VerifyField names this property in its exception.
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
                Native.FpcDesignVersionNumber = (byte) value;
            }
        }

        public int DateYear
        {
            get { return Native.DateYear; }
            set
            {
                // A year of 0 passes unchecked through VerifyYear; any other year must be 2000 to
                // 2127.
                VerifyYear(value, 2000, 2127);
                Native.DateYear = (ushort)value;
            }
        }

        public int DateMonth
        {
            get { return Native.DateMonth; }
            set
            {
                // Month and day allow 0 as well as real calendar values, and no check ties the day
                // to the month.
                VerifyField(value, 0, 12);
                Native.DateMonth = (byte) value;
            }
        }

        public int DateDay
        {
            get { return Native.DateDay; }
            set
            {
                VerifyField(value, 0, 31);
                Native.DateDay = (byte) value;
            }
        }
    }
}
