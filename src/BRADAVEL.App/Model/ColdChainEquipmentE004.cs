using Realms;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// ColdChainEquipmentE004, to extend the ColdChainEquipment Dimension for Realm
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ColdChainEquipmentE004 : RealmObject
    {
        /// <summary>
        /// Unique id. 
        /// </summary>
        [Preserve]
        public string Id { get; set; }

        /// <summary>
        /// Manufacturer. 
        /// </summary>
        [Preserve]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Model.
        /// </summary>
        [Preserve]
        public string Model { get; set; }

        /// <summary>
        /// PQSNumber. 
        /// </summary>
        [Preserve]
        public string PQSNumber { get; set; }

        /// <summary>
        /// PQSStatus. 
        /// </summary>
        [Preserve]
        public string PQSStatus { get; set; }

        /// <summary>
        /// VaccineNetStorageCapacity. 
        /// </summary>
        [Preserve]
        public string VaccineNetStorageCapacity { get; set; }

        /// <summary>
        /// CoolantPackNominalCapacity. 
        /// </summary>
        [Preserve]
        public string CoolantPackNominalCapacity { get; set; }

        /// <summary>
        /// NumberCoolantPacks. 
        /// </summary>
        [Preserve]
        public string NumberCoolantPacks { get; set; }

        /// <summary>
        /// ExternalVolume. 
        /// </summary>
        [Preserve]
        public string ExternalVolume { get; set; }
    }
}
