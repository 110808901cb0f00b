using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BRADAVEL.App.Data;
using Xamarin.Essentials;

namespace BRADAVEL.App.Infrastructure.Services.Resources
{
    /// <summary>
    /// Keeps downloaded resources in the app's data folder, one folder per resource id, and records
    /// the download on the stored resource.
    /// </summary>
    public class ResourcesService : IResourcesService
    {
        private const string ResourcesFolder = "Resources";
        private static readonly HttpClient Client = new HttpClient();
        private readonly IResourcesRepository _resourcesRepository;

        public ResourcesService(IResourcesRepository resourcesRepository)
        {
            _resourcesRepository = resourcesRepository;
        }

        /// <summary>
        /// Returns (true, local path) once the file is stored, or (false, message to show) when it
        /// could not be fetched. A download also makes the resource a favourite.
        /// </summary>
        public async Task<(bool success, string message)> DownloadResourceAsync(string id)
        {
            var resource = _resourcesRepository.Get().FirstOrDefault(r => r.Id == id);
            if (resource == null || string.IsNullOrWhiteSpace(resource.Link))
            {
                return (false, "The resource has no file to download.");
            }

            try
            {
                using (var response = await Client.GetAsync(resource.Link))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return (false, $"The resource could not be downloaded ({(int)response.StatusCode} {response.ReasonPhrase}).");
                    }

                    var folder = Path.Combine(FileSystem.AppDataDirectory, ResourcesFolder, id);
                    Directory.CreateDirectory(folder);
                    var path = Path.Combine(folder, GetFileName(resource.Link, resource.Format, id));
                    using (var file = File.Create(path))
                    {
                        await response.Content.CopyToAsync(file);
                    }

                    resource.Realm.Write(() =>
                    {
                        resource.Path = path;
                        resource.IsDownloaded = true;
                        resource.IsFavorite = true;
                    });
                    return (true, path);
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        public Task OpenFileAsync(string path)
        {
            return Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(path) });
        }

        /// <summary>
        /// Deletes the stored file and clears the download mark; the favourite mark stays.
        /// </summary>
        public Task RemoveFileAsync(string id)
        {
            var resource = _resourcesRepository.Get().FirstOrDefault(r => r.Id == id);
            if (resource == null)
            {
                return Task.CompletedTask;
            }

            if (!string.IsNullOrEmpty(resource.Path) && File.Exists(resource.Path))
            {
                File.Delete(resource.Path);
            }

            resource.Realm.Write(() =>
            {
                resource.Path = null;
                resource.IsDownloaded = false;
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// The link's last segment, else the id with the resource's format as extension.
        /// </summary>
        private static string GetFileName(string link, string format, string id)
        {
            string name = null;
            if (Uri.TryCreate(link, UriKind.Absolute, out var uri))
            {
                name = Uri.UnescapeDataString(Path.GetFileName(uri.AbsolutePath));
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                name = string.IsNullOrWhiteSpace(format) ? id : id + "." + format.Trim('.').ToLowerInvariant();
            }
            return string.Concat(name.Split(Path.GetInvalidFileNameChars()));
        }
    }
}
