/*
 * Versioned feature entry: a revision, a value length and a pointer to the value.
 */
using SensorApiNet.Enums;
using System;
using System.Runtime.InteropServices;

namespace SensorApiNet.Structs
{
  [StructLayout(LayoutKind.Sequential)]
  public struct SimpleFeature
  {
    public Revision version;
    public UInt16 value_length;
    public IntPtr value;
  }
}
