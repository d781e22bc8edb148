/*
 * Byte-packed native layout of a wafer section record holding lot text, signed X/Y coordinates, an
 * id, two clock trim values and a year, month and day date. Pack = 1 leaves no padding, so the
 * record is 18 bytes.
 */
using System;
using System.Runtime.InteropServices;


namespace SensorApiNet.Otp.Internal
{
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  internal struct OtpWaferSectionNative
  {
    /// <summary>
    /// Inline 7-character ANSI buffer; ByValTStr uses one slot for the terminator.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
    public string LotId;
    [MarshalAs(UnmanagedType.I2)]
    public Int16 XCoordinate;
    [MarshalAs(UnmanagedType.I2)]
    public Int16 YCoordinate;
    [MarshalAs(UnmanagedType.U1)]
    public Byte Id;
    [MarshalAs(UnmanagedType.U1)]
    public SByte ClockTrimOscHi;
    [MarshalAs(UnmanagedType.U1)]
    public SByte ClockTrimOscLo;
    [MarshalAs(UnmanagedType.U2)]
    public UInt16 DateYear;
    [MarshalAs(UnmanagedType.U1)]
    public Byte DateMonth;
    [MarshalAs(UnmanagedType.U1)]
    public Byte DateDay;
  }
}
