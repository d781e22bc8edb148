/*
 * Device listing entry: raw serial number and description pointers, device type, location id.
 */
using SensorApiNet.Enums;
using System;

namespace SensorApiNet.Structs
{
  public struct FpcDevice
  {
    public IntPtr SerialNumber;
    public IntPtr Description;
    public FpcDeviceType Type;
    public uint LocationId;
  }
}
