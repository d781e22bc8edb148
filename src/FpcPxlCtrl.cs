/*
 * Struct of four byte fields holding pixel control settings; sequential layout keeps the declared
 * field order when it is marshalled.
 */
using System.Runtime.InteropServices;

namespace SensorApiNet
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct FpcPxlCtrl
    {
        public byte enable_dac_offset;
        public byte dac_offset;
        public byte pxl_gain;
        public byte enable_dac_offset_range_compression;
    }
}
