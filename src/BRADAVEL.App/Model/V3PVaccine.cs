/*
 * Realm-persisted vaccine product record. Every descriptive field, including counts, volumes,
 * temperatures and flags, is held as text, so callers must parse values before doing arithmetic or
 * comparisons.
 */
using Realms;

namespace BRADAVEL.App.Model
{
    public class V3PVaccine : RealmObject
    { 
  
        public string Id { get; set; }
        /// <summary>
        /// Nullable, so a record may carry no PQSVaccineId at all, and readers must handle null
        /// before using it as a number.
        /// </summary>
        public int? PQSVaccineId { get; set; }
        public string  VaccineType { get; set; }
        public string VaccineTypeName { get; set; }
        public string  Manufacturer { get; set; }
        public string  CommercialName { get; set; }
        public string  PharmaceuticalForm { get; set; }
        public string  Presentation { get; set; }
        /// <summary>
        /// Text rather than a number, so a dose count must be parsed and the parse can fail if the
        /// stored value is not numeric.
        /// </summary>
        public string  DosesCount { get; set; }
        public string  ShelfLife { get; set; }
        public string  VaccinePreservative { get; set; }
        public string  AdministrationRoute { get; set; }
        public string  VaccineStorageTemperature { get; set; }
        public string  PrequalificationStatus { get; set; }
        public string  VaccineVialMonitor { get; set; }
        public string  MultidoseVialPolicy { get; set; }
        public string  VaccineSecondaryVolume { get; set; }
        public string  VaccineTertiaryVolume { get; set; }
        public string  DiluentSecondaryVolume { get; set; }
        public string  DiluentTertiaryVolume { get; set; }
        public string  FreezeSensitive { get; set; }
        public string  DiluentStorageTemperature { get; set; }
        public string  DiluentBundled { get; set; }
        public string AlAdjuvant { get; set; }  
  
    } 
} 
