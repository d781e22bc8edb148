/*
 * Checks that SensorProperties, made from a swing detection mode and a coating, works as a
 * dictionary key by value.
 */
using System.Collections.Generic;
using FpcCCore;
using SensorApiNet.Enums;
using SensorApiNet.Model;
using Xunit;

namespace SensorApiNet.Tests
{
    public class SensorPropertiesTests
    {
        [Fact]
        public void EqualPropertiesFindTheSameDictionaryEntry()
        {
            var settings = new Dictionary<SensorProperties, string>
            {
                { new SensorProperties(FpcSwingDetection.FPC_FORCE_TX, (fpc_coating_t)1), "tx" },
                { new SensorProperties(FpcSwingDetection.FPC_FORCE_TX, (fpc_coating_t)2), "tx, other coating" },
                { new SensorProperties(FpcSwingDetection.FPC_FORCE_SWING, (fpc_coating_t)1), "swing" }
            };

            // A separately built instance with the same two values finds the entry. Equality and
            // hashing therefore depend on both fields, since the coating alone separates the first
            // two keys.
            Assert.Equal("tx, other coating", settings[new SensorProperties(FpcSwingDetection.FPC_FORCE_TX, (fpc_coating_t)2)]);
            // Matching the coating is not enough when the swing mode differs.
            Assert.False(settings.ContainsKey(new SensorProperties(FpcSwingDetection.FPC_AUTO_DETECT_SWING, (fpc_coating_t)1)));
            // Comparing with an object of another type gives false.
            Assert.False(new SensorProperties(FpcSwingDetection.FPC_FORCE_TX, (fpc_coating_t)1).Equals("tx"));
        }
    }
}
