/*
 * Holds one OTP image read from the sensor and decodes it on demand. The constructor keeps the raw
 * native struct and builds per-section info objects plus bit-error info from it. Each decode
 * method reads the version from the matching section info and calls the native decoder for that
 * version against the stored raw struct. It wraps the result in the managed section class that
 * OtpApi.Write accepts back. The hex, binary and emptiness helpers work over the raw Data bytes.
 */
using System;
using System.Linq;
using Logger;
using SensorApiNet.Enums;
using SensorApiNet.Otp.Interface;
using System.Runtime.InteropServices;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpInfo : SensorApiBase, IOtpInfo
    {
        private const string SensorApiDllName = "sensor_api.dll";

        #region Imports

        [DllImport(SensorApiDllName, EntryPoint = "DecodeOtpWaferSection", CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus DecodeOtpWaferSection(ref OtpInfoNative info, out OtpWaferSectionNative wafer);
        
        /// <summary>
        /// These three imports share the managed name DecodeOtpPackageSection and differ only in
        /// their out type. C# overload resolution picks the native entry point from the type of the
        /// out variable, so changing a local's declared type changes which version is decoded.
        /// </summary>
        [DllImport(SensorApiDllName, EntryPoint = "DecodeOtpPackageSectionV1", CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus DecodeOtpPackageSection(ref OtpInfoNative info, out OtpPackageSectionNativeV1 package);

        [DllImport(SensorApiDllName, EntryPoint = "DecodeOtpPackageSectionV2", CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus DecodeOtpPackageSection(ref OtpInfoNative info, out OtpPackageSectionNativeV2 package);

        [DllImport(SensorApiDllName, EntryPoint = "DecodeOtpPackageSectionV3", CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus DecodeOtpPackageSection(ref OtpInfoNative info, out OtpPackageSectionNativeV3 package);
        
        /// <summary>
        /// The same overload scheme applies here: the out type selects the V1 or V2 module entry
        /// point.
        /// </summary>
        [DllImport(SensorApiDllName, EntryPoint = "DecodeOtpModuleSectionV1", CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus DecodeOtpModuleSection(ref OtpInfoNative info, out OtpModuleSectionNativeV1 module);

        [DllImport(SensorApiDllName, EntryPoint = "DecodeOtpModuleSectionV2", CallingConvention = CallingConvention.Cdecl)]
        private static extern FpcStatus DecodeOtpModuleSection(ref OtpInfoNative info, out OtpModuleSectionNativeV2 module);


        #endregion

        /// <summary>
        /// Kept as a mutable field rather than readonly because the decoders pass it by ref to
        /// native code, which a readonly field would not allow outside the constructor.
        /// </summary>
        private OtpInfoNative _native;

        internal OtpInfo(OtpInfoNative native, ILog log) : base(log)
        {
            _native = native;

            // Each section info wraps its own native sub-struct. Vendor uses byte because its
            // version has no enum, and OtpSectionInfo returns the raw number for a non-enum type.
            Wafer = new OtpSectionInfo<OtpWaferVersion>(_native.Wafer);
            Package = new OtpSectionInfo<OtpPackageVersion>(_native.Package);
            Module = new OtpSectionInfo<OtpModuleVersion>(_native.Module);
            Vendor = new OtpSectionInfo<byte>(_native.Vendor);
            BitErrorInfo = new OtpBitErrorInfo(_native.BitErrorInfo);
        }

        public IOtpSectionInfo<OtpWaferVersion> Wafer { get; }

        public IOtpSectionInfo<OtpPackageVersion> Package { get; }

        public IOtpSectionInfo<OtpModuleVersion> Module { get; }

        public IOtpSectionInfo<byte> Vendor { get; }

        public Byte[] Data => _native.Data;

        public OtpBitErrorInfo BitErrorInfo { get; }

        public Boolean IsOldLayout => _native.IsOldLayout;

        /// <summary>
        /// True when every byte is zero. An empty Data array also counts as empty, since All
        /// returns true for no elements.
        /// </summary>
        public Boolean IsEmpty => Data.All(b => (b == 0));

        /// <summary>
        /// Checks only the vendor slice given by Vendor.Offset and Vendor.Size. Skip and Take clamp
        /// at the array end, so a slice lying past the data yields no bytes and reports empty.
        /// </summary>
        public Boolean IsVendorEmpty => Data.Skip(Vendor.Offset).Take(Vendor.Size).All(b => (b == 0));

        public String ToHexString()
        {
            // BitConverter produces text like 0A-FF, and replacing the dashes gives 0A FF.
            return BitConverter.ToString(Data).Replace("-", " ");
        }

        public String ToBinaryString()
        {
            // Each byte is padded to eight binary digits and the results are joined by spaces, so
            // 5 becomes 00000101.
            return String.Join(" ", Data.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
        }

        public IOtpWaferSection DecodeWaferSection()
        {
            LogMethodEntry("DecodeWaferSection");
            // Versions 1 and 2 share one native decoder. The version is passed to the section so
            // that later coordinate checks use the right range.
            if (Wafer.Version == OtpWaferVersion.Version1 || Wafer.Version == OtpWaferVersion.Version2)
            {
                OtpWaferSectionNative native;
                ThrowIfFailed(DecodeOtpWaferSection(ref _native, out native), "DecodeWaferSection");
                return new OtpWaferSectionV1V2(native, Wafer.Version);
            }
            if (Wafer.Version == OtpWaferVersion.Version63)
            {
                // Version 63 needs no native decode, and the returned section has no fields.
                return new OtpWaferSectionV63();
            }

            // Any other version ends here, including an undefined enum value produced from an
            // unknown raw number.
            throw new NotSupportedException($"wafer section version {Wafer.Version} not supported");
        }

        public IOtpPackageSection DecodePackageSection()
        {
            LogMethodEntry("DecodePackageSection");
            if (Package.Version == OtpPackageVersion.Version1)
            {
                return DecodePackageSectionV1();
            }
            if (Package.Version == OtpPackageVersion.Version2)
            {
                return DecodePackageSectionV2();
            }
            else if (Package.Version == OtpPackageVersion.Version3)
            {
                return DecodePackageSectionV3();
            }
            // Reached for any version other than 1, 2 or 3, before any native call is made.
            throw new NotSupportedException($"package section version {Package.Version} not supported");
        }

        public IOtpModuleSection DecodeModuleSection()
        {
            LogMethodEntry("DecodeModuleSection");
            if (Module.Version == OtpModuleVersion.Version1)
            {
                return DecodeModuleSectionV1();
            }
            else if (Module.Version == OtpModuleVersion.Version2)
            {
                return DecodeModuleSectionV2();
            }

            throw new NotSupportedException($"module section version {Module.Version} not supported");
        }

        private IOtpPackageSection DecodePackageSectionV1()
        {
            LogMethodEntry("DecodePackageSectionV1");
            OtpPackageSectionNativeV1 native;
            // The declared type of the local selects the V1 native entry point.
            ThrowIfFailed(DecodeOtpPackageSection(ref _native, out native), "DecodePackageSectionV1");

            return new OtpPackageSectionV1(native);
        }

        private IOtpPackageSectionV2 DecodePackageSectionV2()
        {
            LogMethodEntry("DecodePackageSectionV2");
            OtpPackageSectionNativeV2 native;
            ThrowIfFailed(DecodeOtpPackageSection(ref _native, out native), "DecodePackageSectionV2");

            return new OtpPackageSectionV2(native);
        }

        private IOtpPackageSectionV3 DecodePackageSectionV3()
        {
            LogMethodEntry("DecodePackageSectionV3");
            OtpPackageSectionNativeV3 native;
            ThrowIfFailed(DecodeOtpPackageSection(ref _native, out native), "DecodePackageSectionV3");

            return new OtpPackageSectionV3(native);
        }

        private IOtpModuleSectionV1 DecodeModuleSectionV1()
        {
            LogMethodEntry("DecodeModuleSectionV1");
            OtpModuleSectionNativeV1 native;
            ThrowIfFailed(DecodeOtpModuleSection(ref _native, out native), "DecodeModuleSectionV1");
            
            return new OtpModuleSectionV1(native);
        }

        private IOtpModuleSectionV2 DecodeModuleSectionV2()
        {
            LogMethodEntry("DecodeModuleSectionV2");
            OtpModuleSectionNativeV2 native;
            ThrowIfFailed(DecodeOtpModuleSection(ref _native, out native), "DecodeModuleSectionV2");
            
            return new OtpModuleSectionV2(native);
        }
    }
}
