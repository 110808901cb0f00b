/*
 * Persists one questionnaire as a Realm object and exposes some of its string properties as named
 * global variables. SetGlobalVariable takes an enum member name and writes the value into a
 * private property. GetGlobalVariables reads the supply chain level prefix plus the tracer and
 * volume properties back as strings. GetCapacities turns the twelve volume properties into numbers
 * through ParseDouble. These three methods are the only members that touch the private tracer and
 * volume properties, and Realm supplies the sections and requirements lists rather than having
 * them assigned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Realms;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Because it derives from RealmObject, once it is added to a realm its setters write to the
    /// database and must run inside a write transaction; before that it behaves as an ordinary
    /// in-memory object.
    /// </summary>
    public class Questionnaire : RealmObject
    {
        /// <summary>
        /// As the primary key, Id cannot be shared by two questionnaires in the same realm;
        /// Preserve keeps the linker from removing members that only Realm uses.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string Id { get; set; }

        [Preserve]
        public string VersionId { get; set; }

        [Preserve]
        public string CountryName { get; set; }

        [Preserve]
        public string AssessmentName { get; set; }

        [Preserve]
        public string LocationId { get; set; }

        [Preserve]
        public string LocationName { get; set; }

        /// <summary>
        /// Unlike DownloadDate and LastModified, this is not nullable, so an unset creation date
        /// holds the default DateTimeOffset value rather than null.
        /// </summary>
        [Preserve]
        public DateTimeOffset CreationDate { get; set; }

        [Preserve]
        public DateTimeOffset? DownloadDate { get; set; }

        [Preserve]
        public DateTimeOffset? LastModified { get; set; }

        [Preserve]
        public string SupplyChainLevel { get; set; }

        [Preserve]
        public string SupplyChainLevelName { get; set; }

        [Preserve]
        public string SupplyChainGroupId { get; set; }

        [Preserve]
        public string SupplyChainLevelId { get; set; }

        [Preserve]
        public int StatusCode { get; set; }

        [Preserve]
        public string GpsLocation { get; set; }

        [Preserve]
        public int? ReachablePopulation { get; set; }

        [Preserve]
        public double CompletionPercentage { get; set; }

        /// <summary>
        /// Get-only, as Realm requires for to-many lists: Realm provides the list, and callers add
        /// items to it rather than assign a new list.
        /// </summary>
        [Preserve]
        public IList<QuestionnaireSection> Sections { get; }

        [Preserve]
        public string AuthorName { get; set; }

        [Preserve]
        public string Description { get; set; }

        [Preserve]
        public bool IsOrphan { get; set; }

        [Preserve]
        public bool IsImported { get; set; }

        [Preserve]
        public bool IsProgrammeQuestionnaire { get; set; }

        [Preserve]
        public string CountryId { get; set; }

        [Preserve]
        public string OrphanQuestionnaireStructureId { get; set; }

        [Preserve]
        public string OrphanQuestionnaireStructureVersionId { get; set; }

        /// <summary>
        /// Also get-only for the same reason as Sections; items are added to the Realm-provided
        /// list.
        /// </summary>
        [Preserve]
        public IList< Requirement> Requirements { get; }

        [Preserve]
        public bool IsConflicts { get; set; }

        [Preserve]
        public bool HasUnsolvedConflicts { get; set; }

        [Preserve]
        public bool MustBeMergedManually { get; set; }

        /// <summary>
        /// Tracer values are kept as raw strings; SetGlobalVariable writes them and
        /// GetGlobalVariables returns them unchanged.
        /// </summary>
        [Preserve]
        string AAATracer { get; set; }

        [Preserve]
        string VVM2Tracer { get; set; }

        [Preserve]
        string VVMTracer { get; set; }

        [Preserve]
        string FreezeSensitiveTracer { get; set; }

        [Preserve]
        string FreezeDriedTracer { get; set; }

        [Preserve]
        string NoMDVPTracer { get; set; }

        [Preserve]
        string MDVPTracer { get; set; }

        [Preserve]
        string ShakeTestTracer { get; set; }

        /// <summary>
        /// Volume figures stay as the text they were set with; GetCapacities parses them to numbers
        /// while GetGlobalVariables returns the text as is.
        /// </summary>
        [Preserve]
        string RequiredStorageVolumePositive { get; set; }

        [Preserve]
        string RequiredStorageVolumeNegative { get; set; }

        [Preserve]
        string RequiredStorageVolumeDry { get; set; }

        [Preserve]
        string RequiredTransportVolumeRefrigerated { get; set; }

        [Preserve]
        string RequiredTransportVolumeNonRefrigerated { get; set; }

        [Preserve]
        string RequiredTransportVolumeCoolantPack { get; set; }

        [Preserve]
        string CurrentStorageVolumePositive { get; set; }

        [Preserve]
        string CurrentStorageVolumeNegative { get; set; }

        [Preserve]
        string CurrentStorageVolumeDry { get; set; }

        [Preserve]
        string CurrentTransportVolumeRefrigerated { get; set; }

        [Preserve]
        string CurrentTransportVolumeNonRefrigerated { get; set; }

        [Preserve]
        string CurrentTransportVolumeCoolantPack { get; set; }

        /// <summary>
        /// Returns 21 entries keyed by enum value, each holding a property's current string, which
        /// may be null. The collection initializer calls Add, so listing a key twice would throw
        /// ArgumentException. No_Freeze_sensitive_tracer has no entry, so indexing the result with
        /// it throws KeyNotFoundException.
        /// </summary>
        public Dictionary<QuestionnaireGlobalVariable, string> GetGlobalVariables()
        {
            // Substring(0, 2) keeps only the first two characters, so "ABC" gives "AB". A null
            // SupplyChainLevel throws NullReferenceException, and one shorter than two characters
            // throws ArgumentOutOfRangeException, so the whole dictionary fails to build.
            return new Dictionary<QuestionnaireGlobalVariable, string>
            {
                { QuestionnaireGlobalVariable.Supply_chain_level, SupplyChainLevel.Substring(0, 2) },
                { QuestionnaireGlobalVariable.AAA_tracer, AAATracer },
                { QuestionnaireGlobalVariable.VVM2_tracer, VVM2Tracer },
                { QuestionnaireGlobalVariable.Freeze_sensitive_tracer, FreezeSensitiveTracer },
                { QuestionnaireGlobalVariable.Freeze_dried_tracer, FreezeDriedTracer },
                { QuestionnaireGlobalVariable.No_MDVP_tracer, NoMDVPTracer },
                { QuestionnaireGlobalVariable.MDVP_tracer, MDVPTracer },
                { QuestionnaireGlobalVariable.Shake_test_tracer, ShakeTestTracer },
                { QuestionnaireGlobalVariable.VVM_tracer, VVMTracer },
                { QuestionnaireGlobalVariable.RequiredStorageVolumePositive, RequiredStorageVolumePositive },
                { QuestionnaireGlobalVariable.RequiredStorageVolumeNegative, RequiredStorageVolumeNegative },
                { QuestionnaireGlobalVariable.RequiredStorageVolumeDry, RequiredStorageVolumeDry },
                { QuestionnaireGlobalVariable.RequiredTransportVolumeRefrigerated, RequiredTransportVolumeRefrigerated},
                { QuestionnaireGlobalVariable.RequiredTransportVolumeNonRefrigerated, RequiredTransportVolumeNonRefrigerated},
                { QuestionnaireGlobalVariable.RequiredStorageVolumeCoolantPack, RequiredTransportVolumeCoolantPack },
                { QuestionnaireGlobalVariable.CurrentStorageVolumePositive, CurrentStorageVolumePositive},
                { QuestionnaireGlobalVariable.CurrentStorageVolumeNegative, CurrentStorageVolumeNegative},
                { QuestionnaireGlobalVariable.CurrentStorageVolumeDry, CurrentStorageVolumeDry},
                { QuestionnaireGlobalVariable.CurrentTransportVolumeRefrigerated, CurrentTransportVolumeRefrigerated},
                { QuestionnaireGlobalVariable.CurrentTransportVolumeNonRefrigerated, CurrentTransportVolumeNonRefrigerated},
                { QuestionnaireGlobalVariable.CurrentStorageVolumeCoolantPack, CurrentTransportVolumeCoolantPack }
            };
        }

        /// <summary>
        /// Covers only the twelve volume variables, each passed through ParseDouble, so an unset or
        /// unreadable volume comes back as 0 rather than being left out.
        /// </summary>
        public Dictionary<QuestionnaireGlobalVariable, double> GetCapacities()
        {
            return new Dictionary<QuestionnaireGlobalVariable, double>
            {
                { QuestionnaireGlobalVariable.RequiredStorageVolumePositive, ParseDouble(RequiredStorageVolumePositive) },
                { QuestionnaireGlobalVariable.RequiredStorageVolumeNegative, ParseDouble(RequiredStorageVolumeNegative) },
                { QuestionnaireGlobalVariable.RequiredStorageVolumeDry, ParseDouble(RequiredStorageVolumeDry) },
                { QuestionnaireGlobalVariable.RequiredTransportVolumeRefrigerated, ParseDouble(RequiredTransportVolumeRefrigerated)},
                { QuestionnaireGlobalVariable.RequiredTransportVolumeNonRefrigerated, ParseDouble(RequiredTransportVolumeNonRefrigerated)},
                { QuestionnaireGlobalVariable.RequiredStorageVolumeCoolantPack, ParseDouble(RequiredTransportVolumeCoolantPack) },
                { QuestionnaireGlobalVariable.CurrentStorageVolumePositive, ParseDouble(CurrentStorageVolumePositive)},
                { QuestionnaireGlobalVariable.CurrentStorageVolumeNegative, ParseDouble(CurrentStorageVolumeNegative)},
                { QuestionnaireGlobalVariable.CurrentStorageVolumeDry, ParseDouble(CurrentStorageVolumeDry)},
                { QuestionnaireGlobalVariable.CurrentTransportVolumeRefrigerated, ParseDouble(CurrentTransportVolumeRefrigerated)},
                { QuestionnaireGlobalVariable.CurrentTransportVolumeNonRefrigerated, ParseDouble(CurrentTransportVolumeNonRefrigerated)},
                { QuestionnaireGlobalVariable.CurrentStorageVolumeCoolantPack, ParseDouble(CurrentTransportVolumeCoolantPack) }
            };
        }

        /// <summary>
        /// Turns a stored volume string into a number rounded to two decimals. Null, empty or
        /// whitespace-only input skips parsing and yields 0. NumberStyles.Float also admits a sign
        /// and an exponent, so "2e3" gives 2000.
        /// </summary>
        private double ParseDouble(string val)
        {
            var res = 0.0;
            // The comma is swapped for a dot so both separators are accepted. TryParse uses the
            // invariant culture, so the dot is always the decimal separator. On failure, TryParse
            // writes 0 into res, so the initial value is not kept.
            if (!string.IsNullOrWhiteSpace(val))
                double.TryParse(val.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res);
            // Math.Round with no mode rounds exact midpoints to even. For example, "3,14159"
            // becomes "3.14159", parses to 3.14159 and returns 3.14. Since every comma becomes a
            // dot first, a comma never acts as a thousands separator: "1,000" reads as 1.
            return Math.Round(res, 2);
        }

        /// <summary>
        /// Stores value in the property matching the enum member named by variable. A name that
        /// does not parse is ignored without error. On a managed instance this must run inside a
        /// Realm write transaction, or the setter throws.
        /// </summary>
        public void SetGlobalVariable(string variable, string value)
        {
            // Without ignoreCase, Enum.TryParse is case-sensitive. It also accepts a numeric
            // string such as "1", which maps to the member with that value; a number with no
            // matching case below changes nothing.
            if (Enum.TryParse(variable, out QuestionnaireGlobalVariable result))
            {
                switch (result)
                {
                    // Supply_chain_level has no private backing here; GetGlobalVariables derives
                    // it from SupplyChainLevel, so a value sent under this name is dropped.
                    case QuestionnaireGlobalVariable.Supply_chain_level:
                        break;
                    case QuestionnaireGlobalVariable.AAA_tracer:
                        AAATracer = value;
                        break;
                    case QuestionnaireGlobalVariable.VVM2_tracer:
                        VVM2Tracer = value;
                        break;
                    case QuestionnaireGlobalVariable.VVM_tracer:
                        VVMTracer = value;
                        break;
                    case QuestionnaireGlobalVariable.Freeze_sensitive_tracer:
                        FreezeSensitiveTracer = value;
                        break;
                    // No_Freeze_sensitive_tracer has no backing property, so its value is dropped;
                    // this matches its absence from GetGlobalVariables.
                    case QuestionnaireGlobalVariable.No_Freeze_sensitive_tracer:
                        break;
                    case QuestionnaireGlobalVariable.Freeze_dried_tracer:
                        FreezeDriedTracer = value;
                        break;
                    case QuestionnaireGlobalVariable.No_MDVP_tracer:
                        NoMDVPTracer = value;
                        break;
                    case QuestionnaireGlobalVariable.MDVP_tracer:
                        MDVPTracer = value;
                        break;
                    case QuestionnaireGlobalVariable.Shake_test_tracer:
                        ShakeTestTracer = value;
                        break;
                    case QuestionnaireGlobalVariable.RequiredStorageVolumePositive:
                        RequiredStorageVolumePositive = value;
                        break;
                    case QuestionnaireGlobalVariable.RequiredStorageVolumeNegative:
                        RequiredStorageVolumeNegative = value;
                        break;
                    case QuestionnaireGlobalVariable.RequiredStorageVolumeDry:
                        RequiredStorageVolumeDry = value;
                        break;
                    case QuestionnaireGlobalVariable.RequiredTransportVolumeRefrigerated:
                        RequiredTransportVolumeRefrigerated = value;
                        break;
                    case QuestionnaireGlobalVariable.RequiredTransportVolumeNonRefrigerated:
                        RequiredTransportVolumeNonRefrigerated = value;
                        break;
                    // This key-to-property pairing is the same one GetGlobalVariables and
                    // GetCapacities use, so a value set here comes back under the same key from
                    // both.
                    case QuestionnaireGlobalVariable.RequiredStorageVolumeCoolantPack:
                        RequiredTransportVolumeCoolantPack = value;
                        break;
                    case QuestionnaireGlobalVariable.CurrentStorageVolumePositive:
                        CurrentStorageVolumePositive = value;
                        break;
                    case QuestionnaireGlobalVariable.CurrentStorageVolumeNegative:
                        CurrentStorageVolumeNegative = value;
                        break;
                    case QuestionnaireGlobalVariable.CurrentStorageVolumeDry:
                        CurrentStorageVolumeDry = value;
                        break;
                    case QuestionnaireGlobalVariable.CurrentTransportVolumeRefrigerated:
                        CurrentTransportVolumeRefrigerated = value;
                        break;
                    case QuestionnaireGlobalVariable.CurrentTransportVolumeNonRefrigerated:
                        CurrentTransportVolumeNonRefrigerated = value;
                        break;
                    // Paired the same way in all three methods, so the current coolant-pack figure
                    // set here is what GetCapacities parses under this key.
                    case QuestionnaireGlobalVariable.CurrentStorageVolumeCoolantPack:
                        CurrentTransportVolumeCoolantPack = value;
                        break;
                }
            }

        }
    }
}
