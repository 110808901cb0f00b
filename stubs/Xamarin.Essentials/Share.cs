// Stand-in for Xamarin.Essentials.Share: there is no share sheet, so what would be shared is reported
// on the console and kept in Shared, where the host or a test can read it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFileRequest
    {
        public ShareFile File { get; set; }

        public Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// Every file path shared, in order; the last one is the latest.
        /// </summary>
        public static List<string> Shared { get; } = new List<string>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            var path = request.File.FullPath;
            if (!System.IO.File.Exists(path))
            {
                throw new FileNotFoundException("The file to share does not exist.", path);
            }
            lock (Shared)
            {
                Shared.Add(path);
            }
            Console.WriteLine("Shared: " + path);
            return Task.CompletedTask;
        }
    }
}
