/*
 * Names five pixel calibration profiles by index 0 to 4, with 0xFF standing for no profile.
 */
namespace SensorApiNet.Enums
{
    public enum FpcPixelCalibrationProfile
    {
        PIXEL_CALIBRATION_PROFILE_A = 0x00,
        PIXEL_CALIBRATION_PROFILE_B = 0x01,
        PIXEL_CALIBRATION_PROFILE_C = 0x02,
        PIXEL_CALIBRATION_PROFILE_D = 0x03,
        PIXEL_CALIBRATION_PROFILE_E = 0x04,
        PIXEL_CALIBRATION_PROFILE_NONE = 0xFF
    }
}
