/*
 * GPIO pin directions for the hardware layer, with output as zero.
 */
namespace SensorApiNet.Enums
{
    public enum HalGpioDirection
    {
        HAL_GPIO_OUT = 0,
        HAL_GPIO_IN = 1,
    }
}
