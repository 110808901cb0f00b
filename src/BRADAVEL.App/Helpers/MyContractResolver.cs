using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Serialises a model's own properties only. The members that RealmObject itself declares
    /// (IsManaged, IsValid, Realm and the like) describe the database handle, not the data, so
    /// they are left out; the same object therefore gives the same JSON whether it is stored or
    /// not. [JsonIgnore] is honoured as usual.
    /// </summary>
    public class MyContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Shared, so the contracts are worked out once per type.
        /// </summary>
        public static readonly MyContractResolver Instance = new MyContractResolver();

        private MyContractResolver()
        {
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
                .Where(p => !IsDeclaredByRealmObject(p.DeclaringType))
                .ToList();
        }

        /// <summary>
        /// True for RealmObject and the types it derives from.
        /// </summary>
        private static bool IsDeclaredByRealmObject(Type declaringType)
        {
            return declaringType != null && declaringType.IsAssignableFrom(typeof(RealmObject));
        }
    }
}
