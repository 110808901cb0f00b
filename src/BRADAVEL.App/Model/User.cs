/*
 * Persists an app user in Realm, keyed by UserID, with a user name and a culture name. The
 * properties keep their values in private fields until the object is managed, and after that they
 * read and write the store. RealmHelper copies the two non-key fields and hands Realm the key
 * value separately.
 */
using Realms;
using Realms.Weaving;

namespace BRADAVEL.App.Model
{
    [Preserve(true, false)]
    [Woven(typeof(User.RealmHelper))]
    public class User: RealmObject
    {
        private string _userName;
        private string _cultureName;
        private string _userId;

        /// <summary>
        /// UserID is marked as the primary key, and its managed setter uses the unique-value
        /// accessor meant for key columns instead of SetStringValue.
        /// </summary>
        [Preserve]
        [WovenProperty]
        [PrimaryKey]
        public string UserID
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("UserID");
                return this._userId;
            }
            set
            {
                if (!IsManaged)
                {
                    this._userId = value;
                    RaisePropertyChanged(nameof(UserID));
                }
                else
                    SetStringValueUnique("UserID", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public string Username 
        { 
            get
            {
                if (IsManaged)
                    return GetStringValue("Username");
                return this._userName;
            }
            set
            {
                if (!IsManaged)
                {
                    this._userName = value;
                    RaisePropertyChanged(nameof(Username));
                }
                else
                    SetStringValue("Username", value);
            }
        }

        /// <summary>
        /// The culture name is free text; nothing here checks that it names a known culture.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string CultureName
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("CultureName");
                return this._cultureName;
            }
            set
            {
                if (!IsManaged)
                {
                    this._cultureName = value;
                    RaisePropertyChanged(nameof(CultureName));
                }
                else
                    SetStringValue("CultureName", value);
            }
        }

        [Preserve]
        public User()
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
                return new User();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // UserID is left out of this copy because Realm takes the key from
                // TryGetPrimaryKeyValue instead. Only Username and CultureName follow the
                // skipDefaults rule, so a null name is skipped when defaults are skipped.
                var user = (User)instance;
                if (!skipDefaults || user._userName != null)
                    user.Username = user._userName;
                if (!skipDefaults || user._cultureName != null)
                    user.CultureName = user._cultureName;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                // If this runs before the object is managed, UserID reads _userId. Returning true,
                // even when the id is null, reports that this type has a key.
                var user = (User)instance;
                value = user.UserID;
                return true;
            }
        }
    }
}
