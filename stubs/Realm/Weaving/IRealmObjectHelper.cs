// Stand-in for Realms.Weaving.IRealmObjectHelper (Realm .NET SDK): the per-class helper a woven
// model names through [Woven]. The stand-in store calls it when it adds an object.
namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        RealmObject CreateInstance();

        /// <summary>Called once the instance is managed, to push its unmanaged values into the
        /// store. skipDefaults is true when the stored object is new (nothing to overwrite).</summary>
        void CopyToRealm(RealmObject instance, bool update, bool skipDefaults);

        /// <summary>Called before the instance is managed; false when the class has no primary key.</summary>
        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}
