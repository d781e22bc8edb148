/*
 * Editable fields of a wafer section shared by versions 1 and 2: wafer ID, lot ID, X and Y
 * coordinates, high and low clock trim and a date, with a read-only version.
 */
namespace SensorApiNet.Otp.Interface
{
    public interface IOtpWaferSectionV1V2 : IOtpWaferSection, IOtpSection
    {
        int ClockTrimOscHigh { get; set; }
        int ClockTrimOscLow { get; set; }
        int DateDay { get; set; }
        int DateMonth { get; set; }
        int DateYear { get; set; }
        int Id { get; set; }
        string LotId { get; set; }
        OtpWaferVersion Version { get; }
        int XCoordinate { get; set; }
        int YCoordinate { get; set; }
    }
}
