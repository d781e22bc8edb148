// Stand-in for the FpcCCore library, which is not in the repository: the sensor, companion chip,
// coating and product types of its root namespace that SensorApiNet uses. The structs cross into
// native code and are mirrored field for field in stubs/sensor_api/sensor_api.c.
using System;
using System.Runtime.InteropServices;
using FpcCCore.Interface;

namespace FpcCCore
{
    /// <summary>
    /// Sensor models; the models a sensor reports may be unnamed values.
    /// </summary>
    public enum sensor_type_t
    {
        UNKNOWN = 0,
        INVALID = 1
    }

    public enum fpc_companion_chip_type_t
    {
        FPC_COMPANION_TYPE_UNKNOWN = 0,
        FPC_COMPANION_CHIP_CS40 = 1,
        FPC_COMPANION_CHIP_CS50 = 2,
        FPC_COMPANION_CHIP_FTR = 3
    }

    /// <summary>
    /// Coatings; the coatings a sensor reports may be unnamed values.
    /// </summary>
    public enum fpc_coating_t
    {
        COATING_UNKNOWN = 0
    }

    /// <summary>
    /// Products; the native library's products are unnamed values.
    /// </summary>
    public enum fpc_product_type_t
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct fpc_sensor_info_t
    {
        public fpc_product_type_t product_type;
        public sensor_type_t sensor_type;
        public uint image_width;
        public uint image_height;
    }

    /// <summary>
    /// An 8-bit image of Width x Height pixels, allocated by the native library.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct FpcImage
    {
        public uint Width;
        public uint Height;
        public byte* Pixels;
    }

    /// <summary>
    /// Pins an array of blittable values for as long as the pin is not disposed.
    /// </summary>
    public sealed class GcPin : IGcPin
    {
        private GCHandle _handle;

        private GcPin(object array)
        {
            _handle = GCHandle.Alloc(array, GCHandleType.Pinned);
        }

        public static IGcPin Create<T>(T[] array) where T : struct
        {
            return new GcPin(array);
        }

        public IntPtr UnsafePointer => _handle.AddrOfPinnedObject();

        public void Dispose()
        {
            _handle.Free();
        }
    }
}

namespace FpcCCore.Interface
{
    public interface IGcPin : IDisposable
    {
        /// <summary>
        /// The address of the first element, valid until the pin is disposed.
        /// </summary>
        IntPtr UnsafePointer { get; }
    }
}
