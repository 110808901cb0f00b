/*
 * Defines a Realm-persisted resource record that holds descriptive metadata, a link and a local
 * path, and flags for deletion, download and favorite state. A copy constructor duplicates every
 * stored field into a new instance.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace BRADAVEL.App.Domain.Entities
{
    [Preserve(AllMembers = true)]
    public class Resource : RealmObject
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public int PublishDate { get; set; }
        public string Description { get; set; }
        public string Format { get; set; }
        public string Link { get; set; }
        public bool IsDeleted { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsDownloadable { get; set; }
        public string LastUpdate { get; set; }

        /// <summary>
        /// Realm needs a parameterless constructor to create instances when it reads stored
        /// objects.
        /// </summary>
        public Resource()
        {
        }

        /// <summary>
        /// Copies all fifteen properties one by one. A null argument throws NullReferenceException,
        /// and the new object stays unmanaged until it is added to a realm.
        /// </summary>
        public Resource(Resource resource)
        {
            Id = resource.Id;
            Code = resource.Code;
            Title = resource.Title;
            Author = resource.Author;
            PublishDate = resource.PublishDate;
            Description = resource.Description;
            Format = resource.Format;
            Link = resource.Link;
            IsDeleted = resource.IsDeleted;
            Type = resource.Type;
            Path = resource.Path;
            IsDownloaded = resource.IsDownloaded;
            IsFavorite = resource.IsFavorite;
            IsDownloadable = resource.IsDownloadable;
            LastUpdate = resource.LastUpdate;
        }
    }
}
