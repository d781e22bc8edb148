/*
 * Editable fields of a version 2 module section: the same fields as the version 1 interface, plus
 * a product variant and an external sensor flag.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpModuleSectionV2 : IOtpModuleSection, IOtpSection
    {
        int DateDay { get; set; }
        int DateMonth { get; set; }
        int DateYear { get; set; }
        bool ExternalSensorAvailable { get; set; }
        int FpcDesignVersionNumber { get; set; }
        int FpcProductVariant { get; set; }
        bool TestResult { get; set; }
        int Vendor { get; set; }
    }
}
