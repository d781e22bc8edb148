/*
 * Returns the connected devices as a list of managed device objects.
 */
using System.Collections.Generic;

namespace SensorApiNet.Interface
{
    public interface IConnectedDeviceList
    {
        List<DravolixDeviceManaged> GetConnectedDevices();
    }
}
