/*
 * Lists attached sensor devices through the native sensor API and returns them as managed objects.
 * GetConnectedDevices asks the native library for a device array and its count, passing the HAL
 * interface name from the injected ISensorApiNative. It copies each entry's fields into a
 * DravolixDeviceManaged, then passes the same array, count and name back to the native destroy
 * call.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Logger;
using SensorApiNet.Enums;
using SensorApiNet.Exception;
using SensorApiNet.Interface;
using SensorApiNet.Structs;

namespace SensorApiNet
{
    public class ConnectedDeviceList : IConnectedDeviceList
    {
        private const string SensorApiDllName = "sensor_api.dll";
        private readonly ISensorApiNative _sensorApiNative;
        private readonly ILog _log;

        public ConnectedDeviceList(ILog log, ISensorApiNative sensorApiNative)
        {
            _log = log;
            _sensorApiNative = sensorApiNative;
        }

        /// <summary>
        /// Native call that writes a device array pointer and its length through the pointer and
        /// out parameters.
        /// </summary>
        [DllImport(
            SensorApiDllName,
            CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus CreateConnectedDeviceList(
            FpcDevice** deviceList, out uint numDevices, string halLibraryName);

        [DllImport(
            SensorApiDllName,
            CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe FpcStatus DestroyConnectedDeviceList(
            FpcDevice* deviceList, uint numDevices, string halLibraryName);

        public unsafe List<DravolixDeviceManaged> GetConnectedDevices()
        {
            _log.Debug("GetConnectedDevices (SensorApiNet)", nameof(GetConnectedDevices));

            var connectedDevices = new List<DravolixDeviceManaged>();
            FpcDevice* rawDeviceList = null;

            var status = CreateConnectedDeviceList(
                &rawDeviceList,
                out var numDevices,
                _sensorApiNative.HalInterfaceName);
            // A failing status throws before the pointer is read, so in that case no list is
            // walked or released.
            if (status != FpcStatus.FPC_SUCCESS)
            {
                throw new SensorApiException(status, nameof(GetConnectedDevices));
            }

            // A null array yields an empty list, and the destroy call is skipped.
            if (rawDeviceList != null)
            {
                for (var i = 0; i < numDevices; i++)
                {
                    // The ANSI strings are copied into managed strings here, so the returned
                    // objects stay valid after the native list is released below.
                    var serialNumber = Marshal.PtrToStringAnsi(rawDeviceList[i].SerialNumber);
                    var description = Marshal.PtrToStringAnsi(rawDeviceList[i].Description);
                    var deviceType = rawDeviceList[i].Type;
                    var locationId = rawDeviceList[i].LocationId;

                    connectedDevices.Add(new DravolixDeviceManaged(serialNumber, description, deviceType, locationId));
                }

                DestroyConnectedDeviceList(
                    rawDeviceList, numDevices, _sensorApiNative.HalInterfaceName);
            }

            return connectedDevices;
        }
    }
}
