// Stand-in for the Android head's AndroidHelper (IPlatformHelper): files go to the data folder, images are
// scaled with SkiaSharp instead of Android's Bitmap, and closing the app ends the host's session.
using System;
using System.IO;
using System.Threading.Tasks;
using BRADAVEL.App.Helpers;
using SkiaSharp;
using Xamarin.Essentials;

namespace BRADAVEL.Droid
{
    public sealed class PlatformHelper : IPlatformHelper
    {
        /// <summary>
        /// Ends the app at once, as Android's KillProcess does: the host stops, or the program exits when
        /// there is no host.
        /// </summary>
        public void CloseApp()
        {
            if (Host.Current != null)
            {
                Host.Current.Close();
            }
            else
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Writes an exported questionnaire into the data folder as Base64 text (the form the import
        /// reads back) and tells the user where it is.
        /// </summary>
        public Task<string> GetExportFile(string fileName, byte[] compressedData)
        {
            var filePath = Path.Combine(FileSystem.AppDataDirectory, fileName);
            File.WriteAllText(filePath, Convert.ToBase64String(compressedData));
            Host.Current?.Report("(file written: " + filePath + ")");
            return Task.FromResult(filePath);
        }

        /// <summary>
        /// Fits the longer side to its target and scales the other side by the same ratio; square
        /// images take the width. The result is a PNG.
        /// </summary>
        public Task<byte[]> ResizeImage(Stream imageData, float width, float height)
        {
            using (var photo = SKBitmap.Decode(imageData))
            {
                int heightToFit;
                int widthToFit;
                if (photo.Height > photo.Width)
                {
                    heightToFit = (int)height;
                    var ratio = photo.Height / height;
                    widthToFit = (int)(photo.Width / ratio);
                }
                else
                {
                    widthToFit = (int)width;
                    var ratio = photo.Width / width;
                    heightToFit = (int)(photo.Height / ratio);
                }

                using (var resized = photo.Resize(new SKImageInfo(widthToFit, heightToFit), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                using (var image = SKImage.FromBitmap(resized))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult(data.ToArray());
                }
            }
        }

        public Task<string> SaveDocumentFile(string fileName, byte[] data)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, "EvmFiles");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var filePath = Path.Combine(path, fileName);
            File.WriteAllBytes(filePath, data);
            return Task.FromResult(filePath);
        }
    }
}
