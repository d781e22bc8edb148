/*
 * Read-only wrapper over a native OTP bit-error record; AnyErrors is true whenever the total error
 * count is nonzero.
 */
namespace SensorApiNet.Otp.Internal
{
    public struct OtpBitErrorInfo
    {
        public uint Total { get { return _native.Total; } }
        public uint MaxBitErrorsInOneByte { get { return _native.MaxBitErrorsInOneByte; } }
        public bool AnyErrors { get { return Total != 0; } }

        internal OtpBitErrorInfo(OtpBitErrorInfoNative native)
        {
            _native = native;
        }

        private OtpBitErrorInfoNative _native;
    }
}
