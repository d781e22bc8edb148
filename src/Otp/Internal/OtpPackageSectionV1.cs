/*
 * Managed view of a version 1 package section whose Native struct OtpApi writes through the
 * version 1 package writer.
 */
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpPackageSectionV1 : OtpSection, IOtpPackageSectionV1
    {
        internal OtpPackageSectionNativeV1 Native;

        public OtpPackageSectionV1() { }

        internal OtpPackageSectionV1(OtpPackageSectionNativeV1 native)
        {
            Native = native;
        }

        public string LotIdCompanionChipTsmc
        {
            get { return Native.LotIdCompanionChipTsmc; }
            // The lot ID string is stored as given, with no length or content check here.
            set { Native.LotIdCompanionChipTsmc = value; }
        }

        public int ClockTrimOscCompanionChip
        {
            get { return Native.ClockTrimOscCompanionChip; }
            set
            {
                // Signed range is -8 to 7, so the sbyte cast keeps the value; 8 throws instead of
                // being stored.
                VerifyField(value, -8, 7);
                Native.ClockTrimOscCompanionChip = (sbyte) value;
            }
        }

        public int DesignVersionNumber
        {
            get { return Native.DesignVersionNumber; }
            set
            {
                VerifyField(value, 0, 255);
                Native.DesignVersionNumber = (byte) value;
            }
        }
    }
}
