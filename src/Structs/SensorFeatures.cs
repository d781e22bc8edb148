/*
 * Byte-packed pair of revision values for capture mode and OTP support.
 */
using SensorApiNet.Enums;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SensorFeatures
  {
    public Revision capture_mode;
    public Revision otp_support;
  };
}
