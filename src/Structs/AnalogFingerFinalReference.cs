/*
 * Per-plate enable flag and byte threshold, ordered from plate 3 down to 0. Each bool marshals as
 * a single byte, so each plate is a flag byte followed by a threshold byte.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  public struct AnalogFingerFinalReference
  {
    [MarshalAs(UnmanagedType.U1)]
    public bool Plate3Enabled;
    public byte Plate3Threshold;
    [MarshalAs(UnmanagedType.U1)]
    public bool Plate2Enabled;
    public byte Plate2Threshold;
    [MarshalAs(UnmanagedType.U1)]
    public bool Plate1Enabled;
    public byte Plate1Threshold;
    [MarshalAs(UnmanagedType.U1)]
    public bool Plate0Enabled;
    public byte Plate0Threshold;
  }
}
