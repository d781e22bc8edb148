/*
 * Holds swing-detection and coating settings as an immutable pair with value equality. Equals
 * accepts any ISensorProperties, comparing swing detection first and coating second. GetHashCode
 * mixes the same two fields with the 17/23 multiply-add pattern, so two equal SensorProperties
 * hash alike.
 */
using SensorApiNet.Enums;
using SensorApiNet.Model.Interface;

namespace SensorApiNet.Model
{
    public class SensorProperties : ISensorProperties
    {
        public FpcSwingDetection SwingDetection { get; private set; }
        public FpcCCore.fpc_coating_t Coating { get; private set; }

        public SensorProperties(FpcSwingDetection swingDetection, FpcCCore.fpc_coating_t coating)
        {
            SwingDetection = swingDetection;
            Coating = coating;
        }

        public override bool Equals(object obj)
        {
            // A null argument, or one that is not an ISensorProperties, casts to null and compares
            // unequal.
            var sensorProperties = obj as ISensorProperties;

            if (sensorProperties == null)
            {
                return false;
            }

            if (!SwingDetection.Equals(sensorProperties.SwingDetection))
            {
                return false;
            }

            return Coating.Equals(sensorProperties.Coating);
        }

        public override int GetHashCode()
        {
            var hash = 17;
            hash = hash*23 + SwingDetection.GetHashCode();
            return hash*23 + Coating.GetHashCode();
        }
    }
}
