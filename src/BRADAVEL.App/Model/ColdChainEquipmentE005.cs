using Realms;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// ColdChainEquipmentE005, to extend the ColdChainEquipment Dimension for Realm
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ColdChainEquipmentE005 : RealmObject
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
        /// ExternalVolume. 
        /// </summary>
        [Preserve]
        public string ExternalVolume { get; set; }

        /// <summary>
        /// NominalCapacity. 
        /// </summary>
        [Preserve]
        public string NominalCapacity { get; set; }
    }
}
