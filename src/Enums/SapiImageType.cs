/*
 * Image kinds to capture: a normal image or one of four test patterns, numbered from 1.
 */
namespace SensorApiNet.Enums
{
    public enum SapiImageType
    {
        SAPI_IMAGE_NORMAL = 0x01,
        SAPI_IMAGE_TEST_CHESS = 0x02,
        SAPI_IMAGE_TEST_CHESS_INV = 0x03,
        SAPI_IMAGE_TEST_WHITE = 0x04,
        SAPI_IMAGE_TEST_BLACK = 0x05
    }
}
