/*
 * Immutable managed copy of one connected device, whose equality depends only on its location and
 * serial number.
 */
using System;
using SensorApiNet.Enums;

namespace SensorApiNet
{
    public class DravolixDeviceManaged : IEquatable<DravolixDeviceManaged>
    {
        public DravolixDeviceManaged(string serialNumber, string description, FpcDeviceType type, uint locationId)
        {
            SerialNumber = serialNumber;
            Description = description;
            Type = type;
            LocationId = locationId;
        }

        public string SerialNumber { get; }
        public string Description { get; }
        public FpcDeviceType Type { get; }
        public uint LocationId { get; }

        /// <summary>
        /// Description and Type are ignored, so two entries at the same location with the same
        /// serial number compare equal even if their descriptions differ.
        /// </summary>
        public bool Equals(DravolixDeviceManaged other)
        {
            return other != null && LocationId == other.LocationId && SerialNumber == other.SerialNumber;
        }

        public override bool Equals(object obj)
        {
            // A null or differently typed argument gives false.
            return obj is DravolixDeviceManaged && Equals((DravolixDeviceManaged) obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing. A null SerialNumber hashes as 0, as Equals accepts
            // it.
            unchecked
            {
                // The hash uses only the two fields that Equals compares, so equal objects always
                // get equal hashes.
                return ((SerialNumber?.GetHashCode() ?? 0) * 7) + LocationId.GetHashCode();
            }
        }
    }
}
