/*
 * Editable fields of a version 1 module section: vendor, test result, design version and a day,
 * month and year date.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpModuleSectionV1 : IOtpModuleSection, IOtpSection
    {
        int DateDay { get; set; }
        int DateMonth { get; set; }
        int DateYear { get; set; }
        int FpcDesignVersionNumber { get; set; }
        bool TestResult { get; set; }
        int Vendor { get; set; }
    }
}
