namespace SensorApiNet.Otp.Interface
{
    /// <summary>
    /// A decoded module section; cast it to the interface of its version.
    /// </summary>
    public interface IOtpModuleSection
    {
    }
}
