/*
 * Editable fields of a version 2 package section: design version, test result and vendor.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpPackageSectionV2 : IOtpPackageSection, IOtpSection
    {
        int FpcDesignVersionNumber { get; set; }
        bool TestResult { get; set; }
        int Vendor { get; set; }
    }
}
