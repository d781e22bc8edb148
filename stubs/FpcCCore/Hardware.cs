// Stand-in for the FpcCCore library, which is not in the repository: the hardware description
// types that SensorApiNet uses. HardwareDescriptor and fpc_hw_details_t are mirrored field for
// field in stubs/sensor_api/sensor_api.c.
using System;
using System.Runtime.InteropServices;
using FpcCCore.Hardware.Internal;

namespace FpcCCore.Hardware
{
    /// <summary>
    /// One hardware variant. It is blittable, so arrays of it can be pinned; a field that is zero
    /// holds no value, and its property gives null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HardwareDescriptor
    {
        public sensor_type_t sensor_type;
        public fpc_companion_chip_type_t companion_type;
        public fpc_coating_t coating;
        public ushort sensor_hardware_id;
        public byte sensor_revision;

        public sensor_type_t? SensorType => sensor_type == 0 ? (sensor_type_t?)null : sensor_type;

        public fpc_companion_chip_type_t? CompanionType => companion_type == 0 ? (fpc_companion_chip_type_t?)null : companion_type;

        public fpc_coating_t? Coating => coating == 0 ? (fpc_coating_t?)null : coating;

        public byte? SensorRevision => sensor_revision == 0 ? (byte?)null : sensor_revision;

        public SensorHardwareId SensorHardwareId => sensor_hardware_id == 0 ? null : new SensorHardwareId(sensor_hardware_id);
    }

    public class SensorHardwareId
    {
        public SensorHardwareId(ushort hardwareId)
        {
            HardwareId = hardwareId;
        }

        public ushort HardwareId { get; }
    }

    public class SensorDetails
    {
        public SensorDetails(uint imageWidth, uint imageHeight)
        {
            ImageWidth = imageWidth;
            ImageHeight = imageHeight;
        }

        public uint ImageWidth { get; }
        public uint ImageHeight { get; }
    }

    /// <summary>
    /// The managed copy of a variant's native details.
    /// </summary>
    public class HardwareDetails
    {
        public HardwareDetails(fpc_hw_details_t details)
        {
            Name = Marshal.PtrToStringAnsi(details.name);
            Sensor = new SensorDetails(details.image_width, details.image_height);
        }

        public string Name { get; }
        public SensorDetails Sensor { get; }
    }

    public class FindHardwareResult
    {
        public FindHardwareResult(HardwareDescriptor descriptor, HardwareDetails details)
        {
            Descriptor = descriptor;
            Details = details;
        }

        public HardwareDescriptor Descriptor { get; }
        public HardwareDetails Details { get; }
    }
}

namespace FpcCCore.Hardware.Internal
{
    /// <summary>
    /// The name points to static native text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fpc_hw_details_t
    {
        public IntPtr name;
        public uint image_width;
        public uint image_height;
    }
}
