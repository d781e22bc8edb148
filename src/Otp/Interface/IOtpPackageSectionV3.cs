/*
 * Editable fields of a version 3 package section: the version 2 fields plus a day, month and year
 * date.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpPackageSectionV3 : IOtpPackageSection, IOtpSection
    {
        int DateDay { get; set; }
        int DateMonth { get; set; }
        int DateYear { get; set; }
        int FpcDesignVersionNumber { get; set; }
        bool TestResult { get; set; }
        int Vendor { get; set; }
    }
}
