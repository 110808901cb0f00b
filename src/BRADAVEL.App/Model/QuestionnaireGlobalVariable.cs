/*
 * Names questionnaire-wide variables, serialized by Newtonsoft.Json as member names: tracer
 * entries, the supply chain level, and required and current volumes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BRADAVEL.App.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum QuestionnaireGlobalVariable
    {
        Supply_chain_level,
        Freeze_dried_tracer,
        No_Freeze_sensitive_tracer,
        VVM_tracer,
        VVM2_tracer,
        Freeze_sensitive_tracer,
        Shake_test_tracer,
        No_MDVP_tracer,
        MDVP_tracer,
        AAA_tracer,
        /// <summary>
        /// The required and current groups each follow the six-member order of CapacityDataType,
        /// from StorageVolumePositive to StorageVolumeCoolantPack.
        /// </summary>
        RequiredStorageVolumePositive,
        RequiredStorageVolumeNegative,
        RequiredStorageVolumeDry,
        RequiredTransportVolumeRefrigerated,
        RequiredTransportVolumeNonRefrigerated,
        RequiredStorageVolumeCoolantPack,
        CurrentStorageVolumePositive,
        CurrentStorageVolumeNegative,
        CurrentStorageVolumeDry,
        CurrentTransportVolumeRefrigerated,
        CurrentTransportVolumeNonRefrigerated,
        CurrentStorageVolumeCoolantPack,
    }
}
