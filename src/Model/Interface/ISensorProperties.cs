/*
 * Read-only view of a sensor's swing detection mode and its coating.
 */
using FpcCCore;
using SensorApiNet.Enums;

namespace SensorApiNet.Model.Interface
{
    public interface ISensorProperties
    {
        FpcSwingDetection SwingDetection { get; }
        fpc_coating_t Coating { get; }
    }
}
