/*
 * Supplies the HAL library name for desktop use, either as the bare file name or joined to a
 * caller-given directory with Path.Combine.
 */
using SensorApiNet.Interface;
using System.IO;

namespace SensorApiNet
{
    public class SensorApiNativeDesktop : ISensorApiNative
    {
        public SensorApiNativeDesktop()
        {
            HalInterfaceName = HalInterfaceDllName;
        }

        public SensorApiNativeDesktop(string pathToDll)
        {
            HalInterfaceName = Path.Combine(pathToDll, HalInterfaceDllName);
        }

        public string HalInterfaceName { get; }
        private const string HalInterfaceDllName = "hal_ftdi.dll";
    }
}
