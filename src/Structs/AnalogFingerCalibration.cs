/*
 * Four per-plate byte values, ordered from plate 3 down to 0.
 */
namespace SensorApiNet.Structs
{
  public struct AnalogFingerCalibration
  {
    public byte Plate3;
    public byte Plate2;
    public byte Plate1;
    public byte Plate0;
  }
}
