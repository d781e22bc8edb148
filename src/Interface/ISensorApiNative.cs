/*
 * Exposes the HAL interface name as a string.
 */
namespace SensorApiNet.Interface
{
    public interface ISensorApiNative
    {
        string HalInterfaceName { get; }

    }
}
