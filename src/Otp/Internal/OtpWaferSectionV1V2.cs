/*
 * Managed view of a wafer section shared by layouts 1 and 2, with Version fixed at construction.
 * The version decides which native writer OtpApi calls and which coordinate range the setters
 * accept. Other fields are checked against fixed ranges before being stored in Native.
 */
using System;
using SensorApiNet.Otp.Interface;


namespace SensorApiNet.Otp.Internal
{
    internal class OtpWaferSectionV1V2 : OtpSection, IOtpWaferSectionV1V2
    {
        internal OtpWaferSectionNative Native;

        /// <summary>
        /// Unlike the internal constructor, this one does not check the version. An unsupported
        /// value only fails later, in the coordinate setters or in OtpApi.Write.
        /// </summary>
        public OtpWaferSectionV1V2(OtpWaferVersion version)
        {
            Native = new OtpWaferSectionNative();
            Version = version;
        }

        internal OtpWaferSectionV1V2(OtpWaferSectionNative native, OtpWaferVersion version)
        {
            // Decoded data is accepted only for layouts 1 and 2.
            if (version != OtpWaferVersion.Version1 && version != OtpWaferVersion.Version2)
            {
                throw new NotSupportedException($"Unsupported Wafer Version: {version}");
            }

            Native = native;
            Version = version;
        }

        public OtpWaferVersion Version { get; }

        public String LotId
        {
            get { return Native.LotId; }
            set { Native.LotId = value; }
        }

        public Int32 XCoordinate
        {
            get { return Native.XCoordinate; }
            set
            {
                // The allowed range depends on Version, as set out in VerifyCoordinate.
                VerifyCoordinate(value);
                Native.XCoordinate = (short)value;
            }
        }

        public Int32 YCoordinate
        {
            get { return Native.YCoordinate; }
            set
            {
                VerifyCoordinate(value);
                Native.YCoordinate = (short)value;
            }
        }

        public Int32 Id
        {
            get { return Native.Id; }
            set
            {
                // Range is 0 to 25.
                VerifyField(value, 0, 25);
                Native.Id = (byte)value;
            }
        }

        public Int32 ClockTrimOscHigh
        {
            get { return Native.ClockTrimOscHi; }
            set
            {
                // The signed range -16 to 15 keeps the sbyte cast exact.
                VerifyField(value, -16, 15);
                Native.ClockTrimOscHi = (sbyte)value;
            }
        }

        public Int32 ClockTrimOscLow
        {
            get { return Native.ClockTrimOscLo; }
            set
            {
                VerifyField(value, -16, 15);
                Native.ClockTrimOscLo = (sbyte)value;
            }
        }

        public Int32 DateYear
        {
            get { return Native.DateYear; }
            set
            {
                // Uses VerifyField rather than VerifyYear, so 0 is rejected here even though the
                // module and package sections accept it.
                VerifyField(value, 2000, 2127);
                Native.DateYear = (ushort)value;
            }
        }

        public Int32 DateMonth
        {
            get { return Native.DateMonth; }
            set
            {
                VerifyField(value, 0, 12);
                Native.DateMonth = (byte) value;
            }
        }

        public Int32 DateDay
        {
            get { return Native.DateDay; }
            set
            {
                VerifyField(value, 0, 31);
                Native.DateDay = (byte) value;
            }
        }

        private void VerifyCoordinate(int value)
        {
            // Version 1 allows 0 to 255 and version 2 allows -128 to 128, both inclusive. So -5
            // passes only for version 2, and 200 only for version 1. Any other version throws
            // NotSupportedException with no message.
            switch (Version)
            {
                case OtpWaferVersion.Version1:
                    VerifyField(value, 0, 255);
                    return;
                case OtpWaferVersion.Version2:
                    VerifyField(value, -128, 128);
                    return;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
