/*
 * Sequential product configuration: name and register-setting pointers, threshold and control
 * features, an embedded image capture config, pointers to image-type and vector data, and a flags
 * word. The embedded struct is copied by value, so its size shifts every later field.
 */
using System;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  [StructLayout(LayoutKind.Sequential)]
  internal struct ProductConfiguration
  {
    public IntPtr friendly_name;
    public IntPtr recommended_register_setting;
    public SimpleFeature finger_detect_threshold;
    public SimpleFeature finger_detect_control;
    public FpcImageCaptureConfig image_capture_config;
    public IntPtr image_type_common_config;
    public IntPtr image_type_rev2_config;
    public IntPtr image_type_rev2_adc_config;
    public IntPtr image_type_voltage_booster_setting;
    public IntPtr inverted_checkerboard_vectors;
    public IntPtr checkerboard_vectors;
    public IntPtr pixel_calibration_vectors;
    public UInt32 product_flags;
  }
}
