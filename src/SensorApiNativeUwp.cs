/*
 * Supplies the fixed UWP HAL library file name through the same interface as the desktop variant.
 */
using SensorApiNet.Interface;

namespace SensorApiNet
{
    public class SensorApiNativeUwp : ISensorApiNative
    {
        public SensorApiNativeUwp()
        {
            HalInterfaceName = HalInterfaceDllName;
        }

        public string HalInterfaceName { get; }
        private const string HalInterfaceDllName = "hal_uwp.dll";
    }
}
