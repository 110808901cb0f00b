/*
 * Holds a locale id, culture string and name as a Realm-persisted record.
 */
using Realms;


namespace BRADAVEL.App.Services
{
    public class SupportedCulture :  RealmObject
    {
        public string LocaleId { get; set; }
        public string Culture { get; set; }
        public string Name { get; set; }

    }
}
