namespace SensorApiNet.Otp.Interface
{
    /// <summary>
    /// A decoded wafer section; cast it to the interface of its version.
    /// </summary>
    public interface IOtpWaferSection
    {
    }
}
