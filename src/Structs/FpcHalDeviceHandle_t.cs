/*
 * Sequential HAL device handle; the private readonly device type and log callback keep their
 * slots, so later fields stay at their native offsets.
 */
using SensorApiNet.Enums;
using System;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  [StructLayout(LayoutKind.Sequential)]
  public struct FpcHalDeviceHandle_t
  {
    public IntPtr comm_handle;
    private readonly FpcDeviceType device_type;
    private readonly IntPtr log_callback;
    public FpcGpioCtrl_t gpio_ctrl;
    public IntPtr hal_func;
    public IntPtr hal_func_handle;
  }
}
