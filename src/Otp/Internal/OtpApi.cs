/*
 * Wraps the native sensor library's OTP read and write calls for one sensor driver handle. Read
 * fetches the raw OTP image through P/Invoke and wraps it in OtpInfo for later decoding. Write
 * takes any IOtpSection and picks a private overload by the section's runtime type. Each overload
 * calls the matching versioned native writer, passing the section's Native struct by reference.
 * Status codes from public methods go through ThrowIfFailed, and each step logs its entry through
 * the base class.
 */
using System;
using Logger;
using SensorApiNet.Enums;
using SensorApiNet.Structs;
using SensorApiNet.Otp.Interface;
using System.Runtime.InteropServices;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpApi : SensorApiBase, IOtpApi
    {
        /// <summary>
        /// Every import below resolves against this library name and uses Cdecl, so the native
        /// exports must use that calling convention.
        /// </summary>
        private const string SensorApiDllName = "sensor_api.dll";

        /// <summary>
        /// Upper bound on vendor data length, and also the size of the buffer the vendor Write
        /// allocates for the native call.
        /// </summary>
        internal const int MaxSizeVendorSection = 31;

        /// <summary>
        /// Exported as ReadOtp but bound to the managed name Read; the public Read() below is a
        /// separate overload that calls it.
        /// </summary>
        [DllImport(SensorApiDllName, EntryPoint = "ReadOtp", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus Read(SensorDriverStruct* sensor, out OtpInfoNative info);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpWaferSectionV1(SensorDriverStruct* sensor, ref OtpWaferSectionNative section);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpWaferSectionV2(SensorDriverStruct* sensor, ref OtpWaferSectionNative section);

        /// <summary>
        /// The V63 writer takes only the sensor pointer, so no section contents cross to native
        /// code.
        /// </summary>
        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpWaferSectionV63(SensorDriverStruct* sensor);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpPackageSectionV1(SensorDriverStruct* sensor, ref OtpPackageSectionNativeV1 section);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpPackageSectionV2(SensorDriverStruct* sensor, ref OtpPackageSectionNativeV2 section);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpPackageSectionV3(SensorDriverStruct* sensor, ref OtpPackageSectionNativeV3 section);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpModuleSectionV1(SensorDriverStruct* sensor, ref OtpModuleSectionNativeV1 section);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpModuleSectionV2(SensorDriverStruct* sensor, ref OtpModuleSectionNativeV2 section);

        [DllImport(SensorApiDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus WriteOtpVendorSection(SensorDriverStruct* sensor, ref OtpVendorSectionNative section);

        /// <summary>
        /// Stored as given and never checked or freed here, so the pointed-to driver struct must
        /// stay valid for as long as this object makes native calls.
        /// </summary>
        private readonly unsafe SensorDriverStruct* _sensorDriverStruct;

        public unsafe OtpApi(ILog log, SensorDriverStruct* sensorDriverStruct) : base(log)
        {
            _sensorDriverStruct = sensorDriverStruct;
        }

        /// <summary>
        /// Reads the full OTP image into a native struct, checks the status, and hands the struct
        /// to OtpInfo. OtpInfo later decodes sections from its own copy without using the sensor
        /// pointer.
        /// </summary>
        public unsafe IOtpInfo Read()
        {
            LogMethodEntry("Read");
            OtpInfoNative native;
            ThrowIfFailed(Read(_sensorDriverStruct, out native), "Read");
            return new OtpInfo(native, Log);
        }

        /// <summary>
        /// Dispatches on runtime type. The overloads return the raw status, so the single
        /// ThrowIfFailed at the end covers all of them. A type not listed reaches the
        /// NotSupportedException branch without touching the sensor. A null section matches no
        /// branch and fails at section.GetType() with NullReferenceException.
        /// </summary>
        public void Write(IOtpSection section)
        {
            LogMethodEntry("Write");
            FpcStatus res;

            if (section is OtpWaferSectionV1V2)
            {
                res = Write((OtpWaferSectionV1V2)section);
            }
            else if (section is OtpWaferSectionV63)
            {
                res = Write((OtpWaferSectionV63)section);
            }
            else if (section is OtpPackageSectionV1)
            {
                res = Write((OtpPackageSectionV1)section);
            }
            else if (section is OtpPackageSectionV2)
            {
                res = Write((OtpPackageSectionV2)section);
            }
            else if (section is OtpPackageSectionV3)
            {
                res = Write((OtpPackageSectionV3)section);
            }
            else if (section is OtpModuleSectionV1)
            {
                res = Write((OtpModuleSectionV1)section);
            }
            else if (section is OtpModuleSectionV2)
            {
                res = Write((OtpModuleSectionV2)section);
            }
            else if (section is OtpVendorSection)
            {
                res = Write((OtpVendorSection)section);
            }
            else
            {
                throw new NotSupportedException($"unsupported section type: {section.GetType().Name}");
            }

            ThrowIfFailed(res, "Write");
        }

        /// <summary>
        /// Chooses the native writer from the Version fixed at construction, so the V1 and V2
        /// layouts share one native struct type. Any other version throws before a native call is
        /// made.
        /// </summary>
        private unsafe FpcStatus Write(OtpWaferSectionV1V2 section)
        {
            LogMethodEntry("Write");
            switch (section.Version)
            {
                case OtpWaferVersion.Version1:
                    // Passing Native by ref hands the native side the field itself, not a copy.
                    return WriteOtpWaferSectionV1(_sensorDriverStruct, ref section.Native);
                case OtpWaferVersion.Version2:
                    return WriteOtpWaferSectionV2(_sensorDriverStruct, ref section.Native);
                default:
                    throw new NotSupportedException($"wafer version {section.Version} not supported");
            }
        }

        private unsafe FpcStatus Write(OtpWaferSectionV63 section)
        {
            LogMethodEntry("Write");
            return WriteOtpWaferSectionV63(_sensorDriverStruct);
        }

        private unsafe FpcStatus Write(OtpPackageSectionV1 section)
        {
            LogMethodEntry("Write");
            return WriteOtpPackageSectionV1(_sensorDriverStruct, ref section.Native);
        }

        private unsafe FpcStatus Write(OtpPackageSectionV2 section)
        {
            LogMethodEntry("Write");
            return WriteOtpPackageSectionV2(_sensorDriverStruct, ref section.Native);
        }

        private unsafe FpcStatus Write(OtpPackageSectionV3 section)
        {
            LogMethodEntry("Write");
            return WriteOtpPackageSectionV3(_sensorDriverStruct, ref section.Native);
        }

        private unsafe FpcStatus Write(OtpModuleSectionV1 section)
        {
            LogMethodEntry("Write");
            return WriteOtpModuleSectionV1(_sensorDriverStruct, ref section.Native);
        }

        private unsafe FpcStatus Write(OtpModuleSectionV2 section)
        {
            LogMethodEntry("Write");
            return WriteOtpModuleSectionV2(_sensorDriverStruct, ref section.Native);
        }

        private unsafe FpcStatus Write(OtpVendorSection section)
        {
            LogMethodEntry("Write");

            // Rejects data longer than 31 bytes before anything is written. A null Data array
            // fails here on the Length access.
            if (section.Data.Length > MaxSizeVendorSection)
            {
                throw new ArgumentOutOfRangeException($"Vendor section maximum size is {MaxSizeVendorSection} bytes");
            }

            OtpVendorSectionNative native;
            // The buffer is always the full 31 bytes, and Length tells the native side how many of
            // them count. For example, 5 input bytes give Length 5, with bytes 5 to 30 left zero.
            // The byte cast cannot overflow because the check above caps the length at 31.
            native.Data = new byte[MaxSizeVendorSection];
            native.Length = (byte)section.Data.Length;
            Buffer.BlockCopy(section.Data, 0, native.Data, 0, section.Data.Length);

            return WriteOtpVendorSection(_sensorDriverStruct, ref native);
        }
    }
}
