// Stand-in for Plugin.Media.Abstractions (Xam.Plugin.Media's camera and gallery API), which NuGet does
// not serve here. Written from the app's calls (QuestionResourcesPageViewModel).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// The size a photo is scaled to, as a share of the camera's full frame.
    /// </summary>
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>
        /// Sub-folder of the pictures folder.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// File name of the photo.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Also keeps a copy in the device's album.
        /// </summary>
        public bool SaveToAlbum { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile
    {
        readonly Func<Stream> _streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            _streamGetter = streamGetter;
        }

        public string Path { get; }

        /// <summary>
        /// A new stream over the photo on each call; the caller disposes it.
        /// </summary>
        public Stream GetStream()
        {
            return _streamGetter();
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
    }
}
