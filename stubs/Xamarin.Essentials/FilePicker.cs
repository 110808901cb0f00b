// Stand-in for Xamarin.Essentials files and FilePicker: the picker asks the host (Host.HostPrompt)
// for the path of a file on the host machine.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath)
            : base(fullPath)
        {
        }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath)
            : base(fullPath)
        {
        }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath)
            : base(fullPath)
        {
        }
    }

    public static class FilePicker
    {
        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        public static async Task<FileResult> PickAsync()
        {
            var path = await Host.AskForFileAsync("Pick a file: enter its path (empty to cancel)");
            return path == null ? null : new FileResult(path);
        }
    }
}
