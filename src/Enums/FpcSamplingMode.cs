/*
 * Sampling mode codes; the S4 and S8 names map to codes 3 and 4, not to their suffix numbers.
 */
namespace SensorApiNet.Enums
{
    public enum FpcSamplingMode
    {
        SAPI_SAMPLING_MODE_S0 = 0x00,
        SAPI_SAMPLING_MODE_S1 = 0x01,
        SAPI_SAMPLING_MODE_S2 = 0x02,
        SAPI_SAMPLING_MODE_S4 = 0x03,
        SAPI_SAMPLING_MODE_S8 = 0x04
    }
}
