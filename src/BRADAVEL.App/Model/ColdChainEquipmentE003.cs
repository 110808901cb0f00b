/*
 * Persists one cold chain equipment record in Realm, with its identity, PQS and physical
 * attributes all stored as plain strings.
 */
using Realms;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Preserve with AllMembers keeps every property from being stripped by the linker, because
    /// Realm reaches them in ways the linker cannot see.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ColdChainEquipmentE003 : RealmObject
    {
        public string Id { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string PQSNumber { get; set; }
        public string PQSStatus { get; set; }
        public string Type { get; set; }
        public string EnergySource { get; set; }
        public string Chest { get; set; }
        public string Lining { get; set; }
        public string ClimateZone { get; set; }
        /// <summary>
        /// Capacities are kept as strings, so any numeric comparison needs parsing first.
        /// </summary>
        public string RefrigeratorNetStorageCapacity { get; set; }
        public string RefrigeratorGrossStorageCapacity { get; set; }
        public string FreezerNetStorageCapacity { get; set; }
        public string FreezerGrossStorageCapacity { get; set; }
        public string OzoneFriendlyRefrigerant { get; set; }
        public string VoltageRegulator { get; set; }
        public string FreezeProtection { get; set; }
        public string AutomaticDefrosting { get; set; }
        public string DoorAlarm { get; set; }
        public string EnergyConsumption { get; set; }
    }
}
