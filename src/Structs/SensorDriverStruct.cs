/*
 * Top-level driver state that embeds the full HAL device handle and swing detection by value.
 */
using SensorApiNet.Enums;
using System;

namespace SensorApiNet.Structs
{
  public struct SensorDriverStruct
  {
    public FpcHalDeviceHandle_t device_handle;
    public FpcSwingDetection swing_detection;
    public IntPtr connected_sensor; // Null if no sensor connected
  };
}
