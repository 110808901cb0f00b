/*
 * Persists a location record in Realm. The record holds facility identity and contact details, a
 * parent location id and a supply-chain level, two date ranges for assessment and record, maximum
 * and minimum ambient values kept as text, and two target counts. Each property follows one
 * pattern. Before the object is added to a Realm, it reads and writes a private backing field and
 * raises PropertyChanged. Afterwards it reads and writes the Realm store under the property's own
 * name. RealmHelper links the two states by copying the backing fields into the store, and it
 * reports that the type has no primary key.
 */
using System;
using Realms;
using Realms.Weaving;


namespace BRADAVEL.App.Model
{
    [Preserve(true, false)]
    [Woven(typeof(Location.RealmHelper))]
    public class Location : RealmObject
    {
        /// <summary>
        /// These fields hold values only while the object is unmanaged; once it is managed they go
        /// stale, because the getters stop reading them. Their defaults (null, 0 and 0L) are what
        /// CopyToRealm treats as unset when skipDefaults is true.
        /// </summary>
        private string _code;
        private string _unitId;
        private string _parentLocationId;
        private int _supplyChainLevel;
        private string _facilityName;
        private string _uniqueFacilityCode;
        private string _primaryContact;
        private string _telephone;
        private string _fax;
        private string _email;
        private DateTimeOffset? _assessmentStartDate;
        private DateTimeOffset? _assessmentEndDate;
        private DateTimeOffset? _recordStartDate;
        private DateTimeOffset? _recordEndDate;
        private string _maxAmbientAtSite;
        private string _minAmbientAtSite;
        private long _targetEligibles;
        private long _targetPopulation;

        /// <summary>
        /// The IsManaged test picks the storage: an unmanaged read returns the field, while a
        /// managed read fetches the column named "Code". That string must stay equal to the
        /// persisted property name, because it is the lookup key into the store.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string Code
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("Code");
                return this._code;
            }
            // Only the unmanaged branch raises PropertyChanged itself; a managed write goes
            // through SetStringValue and has to run inside a Realm write transaction.
            set
            {
                if (!IsManaged)
                {
                    this._code = value;
                    RaisePropertyChanged(nameof(Code));
                }
                else
                    SetStringValue("Code", value);
            }
        }

        /// <summary>
        /// A plain string id: the class enforces no link to any unit object, so a wrong or missing
        /// id is stored exactly as given.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string UnitId
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("UnitId");
                return this._unitId;
            }
            set
            {
                if (!IsManaged)
                {
                    this._unitId = value;
                    RaisePropertyChanged(nameof(UnitId));
                }
                else
                    SetStringValue("UnitId", value);
            }
        }

        /// <summary>
        /// Refers to another location only by id text, not by a Realm relationship, so nothing here
        /// checks that the parent exists or stops a location from naming itself.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string ParentLocationId
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("ParentLocationId");
                return this._parentLocationId;
            }
            set
            {
                if (!IsManaged)
                {
                    this._parentLocationId = value;
                    RaisePropertyChanged(nameof(ParentLocationId));
                }
                else
                    SetStringValue("ParentLocationId", value);
            }
        }

        /// <summary>
        /// Stored through the Realm integer accessor as an int. An unset level reads as 0, which
        /// CopyToRealm cannot tell apart from an explicit 0 when defaults are skipped.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public int SupplyChainLevel 
        { 
            get
            {
                if (IsManaged)
                    return GetRealmIntegerValue<int>("SupplyChainLevel");
                return this._supplyChainLevel;
            }
            set
            {
                if (!IsManaged)
                {
                    this._supplyChainLevel = value;
                    RaisePropertyChanged(nameof(SupplyChainLevel));
                }
                else
                    SetRealmIntegerValue<int>("SupplyChainLevel", value);
            }
        }

        /// <summary>
        /// The display name of the facility, which stays null until it is set because no default is
        /// assigned.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string FacilityName
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("FacilityName");
                return this._facilityName;
            }
            set
            {
                if (!IsManaged)
                {
                    this._facilityName = value;
                    RaisePropertyChanged(nameof(FacilityName));
                }
                else
                    SetStringValue("FacilityName", value);
            }
        }

        /// <summary>
        /// Nothing here enforces uniqueness: the property is not a primary key, and its managed
        /// setter uses SetStringValue rather than the unique accessor.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string UniqueFacilityCode
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("UniqueFacilityCode");
                return this._uniqueFacilityCode;
            }
            set
            {
                if (!IsManaged)
                {
                    this._uniqueFacilityCode = value;
                    RaisePropertyChanged(nameof(UniqueFacilityCode));
                }
                else
                    SetStringValue("UniqueFacilityCode", value);
            }
        }

        /// <summary>
        /// The contact fields, from here through Email, are free text; neither path checks their
        /// format, so any string is stored, including null or empty.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string PrimaryContact
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("PrimaryContact");
                return this._primaryContact;
            }
            set
            {
                if (!IsManaged)
                {
                    this._primaryContact = value;
                    RaisePropertyChanged(nameof(PrimaryContact));
                }
                else
                    SetStringValue("PrimaryContact", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public string Telephone
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("Telephone");
                return this._telephone;
            }
            set
            {
                if (!IsManaged)
                {
                    this._telephone = value;
                    RaisePropertyChanged(nameof(Telephone));
                }
                else
                    SetStringValue("Telephone", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public string Fax
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("Fax");
                return this._fax;
            }
            set
            {
                if (!IsManaged)
                {
                    this._fax = value;
                    RaisePropertyChanged(nameof(Fax));
                }
                else
                    SetStringValue("Fax", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public string Email
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("Email");
                return this._email;
            }
            set
            {
                if (!IsManaged)
                {
                    this._email = value;
                    RaisePropertyChanged(nameof(Email));
                }
                else
                    SetStringValue("Email", value);
            }
        }

        /// <summary>
        /// A nullable date and time with offset, where null means no date. Nothing here keeps the
        /// start at or before AssessmentEndDate.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public DateTimeOffset? AssessmentStartDate
        {
            get
            {
                if (IsManaged)
                    return GetNullableDateTimeOffsetValue("AssessmentStartDate");
                return this._assessmentStartDate;
            }
            set
            {
                if (!IsManaged)
                {
                    this._assessmentStartDate = value;
                    RaisePropertyChanged(nameof(AssessmentStartDate));
                }
                else
                    SetNullableDateTimeOffsetValue("AssessmentStartDate", value);
            }
        }

        /// <summary>
        /// The end of the assessment range, which may be set while the start is still null.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public DateTimeOffset? AssessmentEndDate
        {
            get
            {
                if (IsManaged)
                    return GetNullableDateTimeOffsetValue("AssessmentEndDate");
                return this._assessmentEndDate;
            }
            set
            {
                if (!IsManaged)
                {
                    this._assessmentEndDate = value;
                    RaisePropertyChanged(nameof(AssessmentEndDate));
                }
                else
                    SetNullableDateTimeOffsetValue("AssessmentEndDate", value);
            }
        }

        /// <summary>
        /// A second start/end pair, independent of the assessment range; each of the four dates is
        /// read and stored on its own.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public DateTimeOffset? RecordStartDate
        {
            get
            {
                if (IsManaged)
                    return GetNullableDateTimeOffsetValue("RecordStartDate");
                return this._recordStartDate;
            }
            set
            {
                if (!IsManaged)
                {
                    this._recordStartDate = value;
                    RaisePropertyChanged(nameof(RecordStartDate));
                }
                else
                    SetNullableDateTimeOffsetValue("RecordStartDate", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public DateTimeOffset? RecordEndDate
        {
            get
            {
                if (IsManaged)
                    return GetNullableDateTimeOffsetValue("RecordEndDate");
                return this._recordEndDate;
            }
            set
            {
                if (!IsManaged)
                {
                    this._recordEndDate = value;
                    RaisePropertyChanged(nameof(RecordEndDate));
                }
                else
                    SetNullableDateTimeOffsetValue("RecordEndDate", value);
            }
        }

        /// <summary>
        /// Held as text rather than a number, so any comparison with MinAmbientAtSite needs parsing
        /// by the caller, and nothing checks that the maximum is not below the minimum.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string MaxAmbientAtSite
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("MaxAmbientAtSite");
                return this._maxAmbientAtSite;
            }
            set
            {
                if (!IsManaged)
                {
                    this._maxAmbientAtSite = value;
                    RaisePropertyChanged(nameof(MaxAmbientAtSite));
                }
                else
                    SetStringValue("MaxAmbientAtSite", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public string MinAmbientAtSite
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("MinAmbientAtSite");
                return this._minAmbientAtSite;
            }
            set
            {
                if (!IsManaged)
                {
                    this._minAmbientAtSite = value;
                    RaisePropertyChanged(nameof(MinAmbientAtSite));
                }
                else
                    SetStringValue("MinAmbientAtSite", value);
            }
        }

        /// <summary>
        /// A 64-bit count read and written through the Realm integer accessor as a long; there is
        /// no sign or range check, so a negative value is kept.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public long TargetEligibles
        {
            get
            {
                if (IsManaged)
                    return GetRealmIntegerValue<long>("TargetEligibles");
                return this._targetEligibles;
            }
            set
            {
                if (!IsManaged)
                {
                    this._targetEligibles = value;
                    RaisePropertyChanged(nameof(TargetEligibles));
                }
                else
                    SetRealmIntegerValue<long>("TargetEligibles", value);
            }
        }

        /// <summary>
        /// Stored the same way as TargetEligibles; nothing ties the two counts together, so
        /// eligibles may exceed population.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public long TargetPopulation
        {
            get
            {
                if (IsManaged)
                    return GetRealmIntegerValue<long>("TargetPopulation");
                return this._targetPopulation;
            }
            set
            {
                if (!IsManaged)
                {
                    this._targetPopulation = value;
                    RaisePropertyChanged(nameof(TargetPopulation));
                }
                else
                    SetRealmIntegerValue<long>("TargetPopulation", value);
            }
        }

        /// <summary>
        /// This parameterless constructor, kept by Preserve, lets the helper create instances, and
        /// it leaves every field at its default.
        /// </summary>
        [Preserve]
        public Location()
        {
        }

        /// <summary>
        /// Realm's per-type helper for Location: it creates blank instances, copies the unmanaged
        /// field values into the store and reports that there is no primary key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public RealmObject CreateInstance()
            {
                return new Location();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // The copy reads the private fields, not the properties, because the getters
                // switch to the store once the object is managed; each setter call then writes
                // into the store. With skipDefaults false every field is written, and with it true
                // only non-default fields are. For example, Code null with SupplyChainLevel 3
                // writes just the level.
                var location = (Location)instance;
                if (!skipDefaults || location._code != null)
                    location.Code = location._code;
                if (!skipDefaults || location._unitId != null)
                    location.UnitId = location._unitId;
                if (!skipDefaults || location._parentLocationId != null)
                    location.ParentLocationId = location._parentLocationId;
                // Zero counts as the default here, so a real level of 0 is skipped when
                // skipDefaults is true and the store keeps its own value.
                if (!skipDefaults || location._supplyChainLevel != 0)
                    location.SupplyChainLevel = location._supplyChainLevel;
                if (!skipDefaults || location._facilityName != null)
                    location.FacilityName = location._facilityName;
                if (!skipDefaults || location._uniqueFacilityCode != null)
                    location.UniqueFacilityCode = location._uniqueFacilityCode;
                if (!skipDefaults || location._primaryContact != null)
                    location.PrimaryContact = location._primaryContact;
                if (!skipDefaults || location._telephone != null)
                    location.Telephone = location._telephone;
                if (!skipDefaults || location._fax != null)
                    location.Fax = location._fax;
                if (!skipDefaults || location._email != null)
                    location.Email = location._email;

                // The four dates are written without the skipDefaults test, so a null date
                // replaces the stored one even when defaults are skipped.
                location.AssessmentStartDate = location._assessmentStartDate;
                location.AssessmentEndDate = location._assessmentEndDate;
                location.RecordStartDate = location._recordStartDate;
                location.RecordEndDate = location._recordEndDate;

                if (!skipDefaults || location._maxAmbientAtSite != null)
                    location.MaxAmbientAtSite = location._maxAmbientAtSite;
                if (!skipDefaults || location._minAmbientAtSite != null)
                    location.MinAmbientAtSite = location._minAmbientAtSite;
                // A target of 0 is treated as unset and is skipped when skipDefaults is true, the
                // same as a zero supply-chain level.
                if (!skipDefaults || location._targetEligibles != 0L)
                    location.TargetEligibles = location._targetEligibles;
                if (!skipDefaults || location._targetPopulation != 0L)
                    location.TargetPopulation = location._targetPopulation;
            }

            /// <summary>
            /// Returning false with a null value tells Realm that Location has no primary key value
            /// to look up.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                value = null;
                return false;
            }
        }
    }
}
