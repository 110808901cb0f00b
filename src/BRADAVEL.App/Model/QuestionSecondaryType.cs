/*
 * Lists the kinds of question the app knows. The StringEnumConverter makes Newtonsoft.Json write
 * and read each value as its member name rather than its number. Members group by name prefix:
 * vaccine attributes, supply chain parameters, syringe and safety box stock levels, facility
 * details, equipment and storage capacity, and stock status figures. Because JSON holds the names,
 * renaming a member breaks files already saved. Adding a member leaves the JSON text of existing
 * values unchanged, even though it shifts the numbers of the members after it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Describes what type is the question on the app.<br/>
    /// This list is modifiable with new elements, but their serialization
    /// values should never change as this might break the system while
    /// trying to load an old file.<br/>
    /// When this list is modified, questionnaire xml must be updated
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum QuestionSecondaryType
    {
        /// <summary>
        /// Attributes of a vaccine product, running from its type through storage and diluent
        /// volumes to whether the diluent is bundled.
        /// </summary>
        VaccineType,
        VaccineTypeName,
        VaccineManufacturer,
        VaccineCommercialName,
        VaccineDosesPrimaryContainer,
        VaccinePharmaceuticalForm,
        VaccinePresentation,
        VaccineMDVPDiscardTime,
        VaccineDosesPerRecipient,
        VaccineTargetGroup,
        VaccineIntroYear,
        VaccineCoverageRate,
        VaccineWastageRate,
        VaccineAdministrationRoute,
        VaccineStorageTemperature,
        VaccineSecondaryVolume,
        VaccineTertiaryVolume,
        VaccineDiluentStorageTemperature,
        VaccineDiluentSecondaryVolume,
        VaccineDiluentTertiaryVolume,
        VaccineDiluentBundled,
        /// <summary>
        /// The first three supply chain members mirror vaccine type, manufacturer and commercial
        /// name; the rest cover target group, rates and stock levels.
        /// </summary>
        SupplyChainParametersVaccineType,
        SupplyChainParametersVaccineManufacturer,
        SupplyChainParametersVaccineCommercialName,
        SupplyChainVaccineTargetGroup,
        SupplyChainVaccineCoverageRate,
        SupplyChainVaccineWastageRate,
        SupplyChainSupplyInterval,
        SupplyChainSafetyStock,
        SupplyChainMaximumStock,
        SupplyChainParameters,
        VaccinationSchedule,
        /// <summary>
        /// Supply interval, safety stock and maximum stock, each with its own member for each of
        /// the three supply items.
        /// </summary>
        ADSyringesSupplyInterval,
        DilutionSyringesSupplyInterval,
        SafetyBoxesSupplyInterval,
        ADSyringesSafetyStock,
        DilutionSyringesSafetyStock,
        SafetyBoxesSafetyStock,
        ADSyringesMaximumStock,
        DilutionSyringesMaximumStock,
        SafetyBoxesMaximumStock,
        FacilityName,
        FacilityCode,
        FacilityAdminUnit,
        FacilityTelephoneNumber,
        FacilityPrimaryContact,
        FacilityEmail,
        FacilityTarget,
        EquipmentType,
        EquipmentManufacturer,
        EquipmentModel,
        PQSCode,
        /// <summary>
        /// Gross and net storage come in pairs per storage category, followed by a single overall
        /// NetStorageCapacity.
        /// </summary>
        GrossStorageColdRoom,
        NetStorageColdRoom,
        GrossStorageFreezerRoom,
        NetStorageFreezerRoom,
        GrossStorageFreezer,
        NetStorageFreezer,
        GrossStorageRefrigerator,
        NetStorageRefrigerator,
        EquipmentEnergyConsumption,
        FreezeProtection,
        NetStorageCapacity,
        StockStatus,
        StockStatusVaccineType,
        /// <summary>
        /// The name itself is the serialized string, so it cannot be altered without breaking JSON
        /// already written.
        /// </summary>
        StockStatuForecastPreviousYear,
        StockStatusStartBalancePreviousYear,
        StockStatusReceivedPreviousYear,
        StockStatusEndBalancePreviousYear,
        StockStatusEndBalanceCurrent,
        StockStatusTransportWastage,
        StockStatusTransportWastageReasons,
        StockStatusStorageWastage,
        StockStatusStorageWastageReasons,
        StockStatusCurrent,
        StockStatusSupplyAdequacy,
        StockStatusForecastAccuracy,
        StockStatusClosedVialWastage
    }
}
