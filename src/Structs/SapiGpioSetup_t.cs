/*
 * Direction for each of the red, yellow and green GPIO lines, each marshaled as a 4-byte integer.
 */
using SensorApiNet.Enums;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  public struct SapiGpioSetup_t
  {
    [MarshalAs(UnmanagedType.I4)]
    public SapiGpioDirection red_dir;
    [MarshalAs(UnmanagedType.I4)]
    public SapiGpioDirection yellow_dir;
    [MarshalAs(UnmanagedType.I4)]
    public SapiGpioDirection green_dir;
  }
}
