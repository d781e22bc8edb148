/*
 * Shared count constant; three matches the three direction/level pairs in FpcGpioCtrl_t.
 */
namespace SensorApiNet.Structs
{
  static class Constants
  {
    public const int GPIO_COUNT = 3;
  }
}
