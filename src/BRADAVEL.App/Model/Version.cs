/*
 * Realm-stored version record keyed by VersionId. It holds major and minor numbers, author, status
 * id and a timestamp, and Preserve attributes keep the linker from stripping these members.
 */
using System;
using Newtonsoft.Json;
using Prism.Mvvm;
using Realms;

namespace BRADAVEL.App.Model
{
    public class Version : RealmObject
    {
        [PrimaryKey]
        [Preserve]
        public string VersionId { get; set; }

        [Preserve]
        public int Major { get; set; }

        [Preserve]
        public int Minor { get; set; }

        /// <summary>
        /// Stored in Realm but left out of JSON.
        /// </summary>
        [JsonIgnore]
        [Preserve]
        public DateTimeOffset Timestamp { get; set; }

        [Preserve]
        public string Author { get; set; }

        [Preserve]
        public string VersionCalculated { get; set; }

        [Preserve]
        public string VersionStatusId { get; set; }

        [Preserve]
        public Version() { }
    }
}
