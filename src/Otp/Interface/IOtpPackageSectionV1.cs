/*
 * Editable fields of a version 1 package section: companion chip lot ID, clock trim and design
 * version.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpPackageSectionV1 : IOtpPackageSection, IOtpSection
    {
        int ClockTrimOscCompanionChip { get; set; }
        int DesignVersionNumber { get; set; }
        string LotIdCompanionChipTsmc { get; set; }
    }
}
