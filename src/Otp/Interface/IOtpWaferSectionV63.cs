namespace SensorApiNet.Otp.Interface
{
    /// <summary>
    /// Wafer section version 63, which carries no fields.
    /// </summary>
    public interface IOtpWaferSectionV63 : IOtpWaferSection, IOtpSection
    {
    }
}
