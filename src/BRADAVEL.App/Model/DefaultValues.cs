/*
 * A Realm-persisted object holding one string, Default, with no primary key. While the object is
 * unmanaged, the value lives in _default and each change raises PropertyChanged. Once the object
 * is managed, reads and writes go to the Realm store under the name "Default". RealmHelper copies
 * the field into the store when the object is added.
 */
using Realms;
using Realms.Weaving;

namespace BRADAVEL.App.Model
{
    [Preserve(true, false)]
    [Woven(typeof(DefaultValues.RealmHelper))]
    public class DefaultValues: RealmObject
    {
        private string _default;

        [Preserve]
        [WovenProperty]
        public string Default
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("Default");
                return this._default;
            }
            set
            {
                if (!IsManaged)
                {
                    this._default = value;
                    RaisePropertyChanged(nameof(Default));
                }
                else
                    SetStringValue("Default", value);
            }
        }

        [Preserve]
        public DefaultValues()
        {
        }

        /// <summary>
        /// Realm's per-type helper, which creates blank instances, moves the unmanaged field into
        /// the store and reports that the type has no key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public RealmObject CreateInstance()
            {
                return new DefaultValues();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var defaultValues = (DefaultValues)instance;
                // With skipDefaults set, a null value is not written, so the store keeps whatever
                // it already holds.
                if (!skipDefaults || defaultValues._default != null)
                    defaultValues.Default = defaultValues._default;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                value = null;
                return false;
            }
        }
    }
}
