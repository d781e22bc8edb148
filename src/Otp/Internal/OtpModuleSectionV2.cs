/*
 * Managed view of a version 2 module section. It has the version 1 fields plus a product variant
 * and an external sensor flag, with tighter ranges. Setters check each value before writing it to
 * Native, which OtpApi passes by ref to the version 2 native writer.
 */
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpModuleSectionV2 : OtpSection, IOtpModuleSectionV2
    {
        internal OtpModuleSectionNativeV2 Native;


        public OtpModuleSectionV2() { }

        internal OtpModuleSectionV2(OtpModuleSectionNativeV2 native)
        {
            Native = native;
        }

        public int Vendor
        {
            get { return Native.Vendor; }
            set
            {
                VerifyField(value, 0, 127);
                Native.Vendor = (byte) value;
            }
        }

        public bool TestResult
        {
            get { return Native.TestResult; }
            set { Native.TestResult = value; }
        }

        public int FpcProductVariant
        {
            get { return Native.FpcProductVariant; }
            set
            {
                // Range is 0 to 31.
                VerifyField(value, 0, 31);
                Native.FpcProductVariant = (byte) value;
            }
        }

        public int FpcDesignVersionNumber
        {
            get { return Native.FpcDesignVersionNumber; }
            set
            {
                // Only 0 to 31 is allowed here, whereas version 1 and the package sections allow
                // up to 255.
                VerifyField(value, 0, 31);
                Native.FpcDesignVersionNumber = (byte) value;
            }
        }

        public bool ExternalSensorAvailable
        {
            get { return Native.ExternalSensorAvailable; }
            set { Native.ExternalSensorAvailable = value; }
        }

        public int DateYear
        {
            get { return Native.DateYear; }
            set
            {
                // VerifyYear accepts 0; any other year must be 2016 to 2031, so 2015 throws
                // InvalidFieldException.
                VerifyYear(value, 2016, 2031);
                Native.DateYear = (ushort)value;
            }
        }

        public int DateMonth
        {
            get { return Native.DateMonth; }
            set
            {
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
