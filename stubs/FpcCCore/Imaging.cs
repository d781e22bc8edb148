// Stand-in for the FpcCCore library, which is not in the repository: the bitmap and image
// metadata types that SensorApiNet uses.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FpcCCore.Imaging.Interface;
using FpcCCore.Imaging.MetaData;
using FpcCCore.Imaging.MetaData.Interface;

namespace FpcCCore.Imaging
{
    /// <summary>
    /// A managed copy of a native image, so it outlives the image it was made from.
    /// </summary>
    public class FpcBitmap : IFpcBitmap, IImageMetaData
    {
        public unsafe FpcBitmap(FpcImage* image)
        {
            Width = image->Width;
            Height = image->Height;
            Pixels = new byte[Width * Height];
            Marshal.Copy((System.IntPtr)image->Pixels, Pixels, 0, Pixels.Length);
        }

        public uint Width { get; }
        public uint Height { get; }
        public byte[] Pixels { get; }
        public IDictionary<ImageMetaDataProperties, object> Properties { get; } = new Dictionary<ImageMetaDataProperties, object>();
    }
}

namespace FpcCCore.Imaging.Interface
{
    public interface IFpcBitmap
    {
        uint Width { get; }
        uint Height { get; }

        /// <summary>
        /// 8-bit pixels, row by row.
        /// </summary>
        byte[] Pixels { get; }
    }
}

namespace FpcCCore.Imaging.MetaData
{
    public enum ImageMetaDataProperties
    {
        SensorInfo,
        ImageCaptureSettings
    }

    public class SensorInfo
    {
        public ushort HardwareId { get; set; }
        public fpc_coating_t Coating { get; set; }
        public fpc_companion_chip_type_t Companion { get; set; }
        public byte Revision { get; set; }
        public sensor_type_t SensorType { get; set; }
    }

    public class ImageCaptureSettings
    {
        public byte AdcShift { get; set; }
        public byte AdcGain { get; set; }
        public PixelControl PixelControl { get; set; }
    }

    public class PixelControl
    {
        public byte PixelGain { get; set; }
        public byte DacOffset { get; set; }
        public bool EnableDacOffset { get; set; }
        public bool EnableDacOffsetRangeCompression { get; set; }
    }
}

namespace FpcCCore.Imaging.MetaData.Interface
{
    public interface IImageMetaData
    {
        IDictionary<ImageMetaDataProperties, object> Properties { get; }
    }
}
