/*
 * Sequential block of four native handles: a sensor handle, then channel B, C and D handles.
 */
using System;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  [StructLayout(LayoutKind.Sequential)]
  public struct FpcChannelDevice_t
  {
    public IntPtr sensor_handle;
    public IntPtr channel_b_handle;
    public IntPtr channel_c_handle;
    public IntPtr channel_d_handle;
  }
}
