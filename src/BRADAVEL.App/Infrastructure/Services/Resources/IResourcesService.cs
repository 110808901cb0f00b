/*
 * Declares asynchronous resource operations: download by id with a success flag and message, open
 * by path, remove by id.
 */
using System.Threading.Tasks;

namespace BRADAVEL.App.Infrastructure.Services.Resources
{
    public interface IResourcesService
    {
        Task<(bool success, string message)> DownloadResourceAsync(string id);
        Task OpenFileAsync(string path);
        Task RemoveFileAsync(string id);
    }
}
