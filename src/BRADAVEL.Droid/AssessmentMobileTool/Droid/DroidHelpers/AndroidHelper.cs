/*
 * Implements the platform helper interface for Android with three independent operations that
 * share no state: ending the app's own process, shrinking an image stream to fit a width and
 * height box and re-encoding it as PNG bytes, and writing a byte array to a named file under the
 * app data folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Util;
using BRADAVEL.App.Helpers;
using Xamarin.Essentials;

namespace BRADAVEL.AssessmentMobileTool.Droid.DroidHelpers
{
    public class AndroidHelper : IPlatformHelper
    {
        public void CloseApp()
        {
            // Kills the current process by its own pid, so the app ends at once.
            Process.KillProcess(Process.MyPid());
        }

        public async Task<byte[]> ResizeImage(Stream imageData, float width, float height)
        {
            // Load the bitmap
            Bitmap profilePhoto = await BitmapFactory.DecodeStreamAsync(imageData);

            int heightToFit;
            int widthToFit;
            // The longer side is set to its bound and the other side is divided by the same ratio,
            // keeping the aspect; e.g. 4000x3000 into 800x800 takes the else branch, ratio 5,
            // giving 800x600, and square images also go there.
            if (profilePhoto.Height > profilePhoto.Width)
            {
                heightToFit = (int)height;
                float ratio = profilePhoto.Height / height;
                widthToFit = (int)((float)profilePhoto.Width / ratio);
            }
            else
            {
                widthToFit = (int)width;
                float ratio = profilePhoto.Width / width;
                heightToFit = (int)((float)profilePhoto.Height / ratio);
            }

            Bitmap profilePhotoResized = Bitmap.CreateScaledBitmap(profilePhoto, widthToFit, heightToFit, true);
            // Frees the original's pixel memory once the scaled copy exists.
            profilePhoto.Recycle();

            using (MemoryStream stream = new MemoryStream())
            {
                // PNG is lossless, so the quality value of 100 has no effect on the output.
                profilePhotoResized.Compress(Bitmap.CompressFormat.Png, 100, stream);
                profilePhotoResized.Recycle();
                return stream.ToArray();
            }
        }

        public Task<string> SaveDocumentFile(string fileName, byte[] data)
        {
            // Files go into an EvmFiles subfolder, created on first use.
            var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, "EvmFiles");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var filePath = System.IO.Path.Combine(path, fileName);
            // An existing file with the same name is overwritten.
            File.WriteAllBytes(filePath, data);
            // The write runs synchronously; the path is returned in an already completed task.
            return Task.FromResult<string>(filePath);
        }
    }
}
