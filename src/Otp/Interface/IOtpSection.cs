namespace SensorApiNet.Otp.Interface
{
    /// <summary>
    /// A section that IOtpApi.Write can write.
    /// </summary>
    public interface IOtpSection
    {
    }
}
