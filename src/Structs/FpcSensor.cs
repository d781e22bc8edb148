/*
 * Sequential native sensor description, in this field order: identity info, sensor and companion
 * hardware ids, width and height, revision and fab, embedded feature and product configuration
 * structs, SPI maximum frequency, then inline arrays. Any change in field order or array size
 * moves every later offset.
 */
using FpcCCore;
using FpcCCore.Hardware;
using System;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  [StructLayout(LayoutKind.Sequential)]
  internal struct FpcSensor
  {
    public fpc_sensor_info_t sensor_info;
    public UInt16 sensor_hardware_id;
    public UInt16 companion_hardware_id;
    public UInt32 sensor_width;
    public UInt32 sensor_height;
    public Byte revision;
    public Byte fab;
    public SensorFeatures sensor_features;
    public ProductConfiguration product_configuration;
    public UInt32 spi_max_freq;
    /// <summary>
    /// Stored inline as 128 bytes inside the struct, not behind a pointer.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public Byte[] register_revisions;
    public HardwareDescriptor selected_hardware;
    /// <summary>
    /// Inline array of eight descriptors placed directly after the single selected descriptor.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public HardwareDescriptor[] possible_hardware;
  };
}
