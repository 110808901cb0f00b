/*
 * Persists a questionnaire structure in Realm: an id, a version id, Major and Minor numbers, and
 * two to-many lists of sections and requirements. The scalar properties switch on IsManaged
 * between a private field and the Realm store. The list properties lazily create and cache either
 * a plain List or the Realm-backed list. RealmHelper moves the unmanaged values into the store,
 * adding each listed object to the Realm before linking it, and reports that there is no primary
 * key.
 */
using Realms;
using Realms.Weaving;
using System.Collections.Generic;

namespace BRADAVEL.App.Model
{

    [Preserve(true, false)]
    [Woven(typeof(OrphanQuestionnaireStructure.RealmHelper))]
    public class OrphanQuestionnaireStructure: RealmObject
    {
        private string _id;
        private string _versionId;
        private int _major;
        private int _minor;
        /// <summary>
        /// Caches for the list getters: they hold a plain List until CopyToRealm clears them, and
        /// after that they cache the Realm-backed list.
        /// </summary>
        IList<QuestionnaireSection> _sections;
        private IList< Requirement> _requirements;

        [Preserve]
        [WovenProperty]
        public string Id 
        { 
            get
            {
                if (IsManaged)
                    return GetStringValue("Id");
                return this._id;
            }
            set
            {
                if (!IsManaged)
                {
                    this._id = value;
                    RaisePropertyChanged(nameof(Id));
                }
                else
                    SetStringValue("Id", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public string VersionId 
        { 
            get
            {
                if (IsManaged)
                    return GetStringValue("VersionId");
                return this._versionId;
            }
            set
            {
                if (!IsManaged)
                {
                    this._versionId = value;
                    RaisePropertyChanged(nameof(VersionId));
                }
                else
                    SetStringValue("VersionId", value);
            }
        }

        /// <summary>
        /// Major and Minor are two separate ints with no combined check; when skipDefaults is set,
        /// a 0 in either one is not copied.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public int Major
        {
            get
            {
                if (IsManaged)
                    return GetRealmIntegerValue<int>("Major");
                return this._major;
            }
            set
            {
                if (!IsManaged)
                {
                    this._major = value;
                    RaisePropertyChanged(nameof(Major));
                }
                else
                    SetRealmIntegerValue<int>("Major", value);
            }
        }
        [Preserve]
        [WovenProperty]
        public int Minor
        {
            get
            {
                if (IsManaged)
                    return GetRealmIntegerValue<int>("Minor");
                return this._minor;
            }
            set
            {
                if (!IsManaged)
                {
                    this._minor = value;
                    RaisePropertyChanged(nameof(Minor));
                }
                else
                    SetRealmIntegerValue<int>("Minor", value);
            }
        }

        /// <summary>
        /// There is no setter, so callers change sections by editing the returned list. The first
        /// read fixes the cached list: a read before the object is managed caches a plain List,
        /// which keeps being returned until CopyToRealm resets the field.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public IList<QuestionnaireSection> Sections
        {
            get
            {
                if (_sections == null)
                {
                    if (IsManaged)
                        this._sections = GetListValue<QuestionnaireSection>("Sections");
                    else
                        this._sections = new List<QuestionnaireSection>();
                }
                return _sections;
            }
        }

        /// <summary>
        /// Uses the same lazy, cached pattern as Sections, applied to requirement objects.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public IList< Requirement> Requirements
        {
            get
            {
                if (_requirements == null)
                {
                    if (IsManaged)
                        this._requirements = GetListValue< Requirement>("Requirements");
                    else
                        this._requirements = new List< Requirement>();
                }
                return _requirements;
            }
        }

        [Preserve]
        public OrphanQuestionnaireStructure()
        {
        }

        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public RealmObject CreateInstance()
            {
                return new OrphanQuestionnaireStructure();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var structure = (OrphanQuestionnaireStructure)instance;
                if (!skipDefaults || structure._id != null)
                    structure.Id = structure._id;
                if (!skipDefaults || structure._versionId != null)
                    structure.VersionId = structure._versionId;
                if (!skipDefaults || structure._major != 0)
                    structure.Major = structure._major;
                if (!skipDefaults || structure._minor != 0)
                    structure.Minor = structure._minor;

                // This block runs when defaults are not skipped or when a section list was ever
                // built; with skipDefaults true and Sections never read, the managed list is left
                // alone.
                if (!skipDefaults || structure._sections != null)
                {
                    var sections = structure._sections;
                    // Clearing the cache before touching Sections makes the getter, which now sees
                    // IsManaged, fetch the Realm-backed list instead of returning the plain one.
                    // Without this step, the sections would be added back into the same unmanaged
                    // list.
                    structure._sections = null;
                    // Only a full copy empties the stored list first; with skipDefaults the
                    // sections are appended to whatever the list already holds.
                    if (!skipDefaults)
                        structure.Sections.Clear();
                    if (sections != null)
                    {
                        foreach (var section in sections)
                        {
                            // Each section is added to the Realm, with update passed through,
                            // before it is linked. For example, two unmanaged sections become two
                            // managed objects, in the same order, in the stored list.
                            structure.Realm.Add(section, update);
                            structure.Sections.Add(section);
                        }
                    }
                }

                if (!skipDefaults || structure._requirements != null)
                {
                    var requirements = structure._requirements;
                    // The same reset and copy as for sections, applied to requirements.
                    structure._requirements = null;
                    if (!skipDefaults)
                        structure.Requirements.Clear();
                    if (requirements != null)
                    {
                        foreach (var requirement in requirements)
                        {
                            structure.Realm.Add(requirement, update);
                            structure.Requirements.Add(requirement);
                        }
                    }
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                // Returning false reports that this type has no primary key to look up.
                value = null;
                return false;
            }
        }
    }
}
