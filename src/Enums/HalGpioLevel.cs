/*
 * GPIO pin levels low and high, plus a third unknown value.
 */
namespace SensorApiNet.Enums
{
    public enum HalGpioLevel
    {
        HAL_GPIO_LEVEL_LOW = 0x00,
        HAL_GPIO_LEVEL_HIGH = 0x01,
        HAL_GPIO_LEVEL_UNKNOWN = 0x02
    }
}
