// Stand-in for Xamarin.Essentials (device APIs): the link to the host that plays the device.
// Not part of the real library. The host (stubs/Droid) sets HostPrompt; the pickers (FilePicker here,
// and Plugin.Media's PickPhotoAsync) ask it for a path with a prompt text.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Host
    {
        /// <summary>
        /// Asked with a prompt text; answers a file path, or null/empty when the user cancels.
        /// </summary>
        public static Func<string, Task<string>> HostPrompt { get; set; }

        /// <summary>
        /// Asks the host for a file. Null when there is no host, the answer is empty, or it names no file
        /// (a real picker can only return files that exist).
        /// </summary>
        internal static async Task<string> AskForFileAsync(string prompt)
        {
            var prompter = HostPrompt;
            if (prompter == null)
            {
                return null;
            }

            var answer = (await prompter(prompt))?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }

            var fullPath = Path.GetFullPath(answer);
            if (!File.Exists(fullPath))
            {
                Console.WriteLine("No such file: " + fullPath);
                return null;
            }
            return fullPath;
        }
    }
}
