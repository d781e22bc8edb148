/*
 * Image capture settings: a finger subarea byte, then finger detect, default capture and analog
 * sample groups, each with pixel control, shift and gain. There is no Pack setting, so default
 * alignment padding applies.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  [StructLayout(LayoutKind.Sequential)]
  struct FpcImageCaptureConfig
  {
    public byte finger_subarea;
    public FpcPxlCtrl finger_detect_pxl_ctrl;
    public byte finger_detect_shift;
    public byte finger_detect_gain;
    public FpcPxlCtrl default_capture_pxl_ctrl;
    public byte default_capture_shift;
    public byte default_capture_gain;
    public FpcPxlCtrl analog_sample_pxl_ctrl;
    public byte analog_sample_shift;
    public byte analog_sample_gain;
  }
}
