/*
 * Static factory that hands out OTP section objects through their interfaces, one method per
 * section kind and version, so callers never name the internal classes. Wafer versions 1 and 2
 * share one class chosen by the version argument, while version 63 and each package and module
 * version get their own. The vendor section wraps raw bytes supplied by the caller.
 */
using SensorApiNet.Otp.Interface;
using SensorApiNet.Otp.Internal;

namespace SensorApiNet.Otp
{
    public class OtpSectionFactory
    {
        public static IOtpWaferSectionV1V2 CreateWaferSection(OtpWaferVersion version)
        {
            return new OtpWaferSectionV1V2(version);
        }

        public static IOtpWaferSectionV63 CreateWaferSectionV63()
        {
            return new OtpWaferSectionV63();
        }

        public static IOtpPackageSectionV1 CreatePackageSectionV1()
        {
            return new OtpPackageSectionV1();
        }

        public static IOtpPackageSectionV2 CreatePackageSectionV2()
        {
            return new OtpPackageSectionV2();
        }

        public static IOtpPackageSectionV3 CreatePackageSectionV3()
        {
            return new OtpPackageSectionV3();
        }

        public static IOtpModuleSectionV1 CreateModuleSectionV1()
        {
            return new OtpModuleSectionV1();
        }

        public static IOtpModuleSectionV2 CreateModuleSectionV2()
        {
            return new OtpModuleSectionV2();
        }

        public static IOtpVendorSection CreateVendorSection(byte[] data)
        {
            return new OtpVendorSection(data);
        }
    }
}
