/*
 * Bit flags that select extra image metadata; Default is zero, and the capture settings flag is
 * bit 0.
 */
using System;

namespace SensorApiNet.MetaData
{
    [Flags]
    public enum ImageMetaDataOption
    {
        Default = 0,
        ImageCaptureSettings = 1 << 0
    }
}
