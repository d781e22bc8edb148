namespace SensorApiNet.Otp.Interface
{
    /// <summary>
    /// A decoded package section; cast it to the interface of its version.
    /// </summary>
    public interface IOtpPackageSection
    {
    }
}
