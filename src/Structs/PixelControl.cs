/*
 * Managed pixel control settings: gain, two DAC offset flags, DAC offset.
 */
namespace SensorApiNet.Structs
{
  public struct PixelControl
  {
    public byte PixelGain;
    public bool EnableDacOffset;
    public bool EnableDacOffsetRangeCompression;
    public byte DacOffset;
  }
}
