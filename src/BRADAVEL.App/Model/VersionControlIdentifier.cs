/*
 * Realm-stored key that pairs an id with major and minor version numbers. Unlike Version, it
 * declares no primary key.
 */
using Newtonsoft.Json;
using Realms;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Model
{
    [JsonObject(Description = "Key")]
    public class VersionControlIdentifier : RealmObject
    {
        [Preserve]
        public string Id { get; set; }

        [Preserve]
        public int Major { get; set; }

        [Preserve]
        public int Minor { get; set; }

        [Preserve]
        public VersionControlIdentifier() { }
    }
}
