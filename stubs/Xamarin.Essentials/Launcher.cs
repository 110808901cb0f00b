// Stand-in for Xamarin.Essentials.Launcher: there is no other app to open things in, so what would be
// opened is reported on the console and kept in Opened, where the host or a test can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>
        /// Every file path or URI opened, in order; the last one is the latest.
        /// </summary>
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>
        /// True for an existing file (as a path or a file URI) and for any other absolute URI.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            if (File.Exists(uri))
            {
                return Task.FromResult(true);
            }
            if (Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            {
                return Task.FromResult(parsed.IsFile ? File.Exists(parsed.LocalPath) : true);
            }
            return Task.FromResult(false);
        }

        public static Task OpenAsync(string uri)
        {
            Report(uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            var path = request.File.FullPath;
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The file to open does not exist.", path);
            }
            Report(path);
            return Task.CompletedTask;
        }

        static void Report(string item)
        {
            lock (Opened)
            {
                Opened.Add(item);
            }
            Console.WriteLine("Opened: " + item);
        }
    }
}
