using SensorApiNet.Enums;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  /// <summary>
  /// Pack = 1 removes padding between the override byte and the enum fields.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct FpcGpioCtrl_t
  {
    public byte led_override;
    /// <summary>
    /// The directions for all pins come first, then all levels, not direction and level per pin.
    /// </summary>
    public HalGpioDirection direction0;
    public HalGpioDirection direction1;
    public HalGpioDirection direction2;
    public HalGpioLevel level0;
    public HalGpioLevel level1;
    public HalGpioLevel level2;
  }
}
