namespace SensorApiNet.Enums
{
    /** This defines the GPIO directions */
    public enum SapiGpioDirection
    {
        /// <summary>
        /// Output is 0 and input is 1, the same numbering as HalGpioDirection.
        /// </summary>
        SAPI_GPIO_OUT = 0x00, /**< GPIO as output.  */
        SAPI_GPIO_IN = 0x01 /**< GPIO as input.  */
    } 
}
