/*
 * Holds one resource shown for a requirement as bindable display state. Most fields are plain
 * properties with no change notification; only IsDownloaded and IsFavorite notify. IsDownloaded
 * also notifies the two properties derived from it, so a bound status text refreshes when the
 * download flag flips. The three status texts are fixed at construction, and DownloadStatus picks
 * one of them.
 */
using Prism.Mvvm;

namespace BRADAVEL.App.ViewModels
{
    public class RequirementResourceViewModel : BindableBase
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public int PublishYear { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }

        private bool _isDownloaded;
        public bool IsDownloaded
        {
            get
            {
                return _isDownloaded;
            }
            set
            {
                // Both dependent notifications are raised on every set, even when SetProperty
                // finds the value unchanged.
                SetProperty(ref _isDownloaded, value);
                RaisePropertyChanged(nameof(IsNotDownloaded));
                RaisePropertyChanged(nameof(DownloadStatus));
            }
        }

        public bool IsNotDownloaded { get { return !IsDownloaded; } }

        private bool _isFavorite;
        public bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                SetProperty(ref _isFavorite, value);
            }
        }

        public string Path { get; set; }
        public int Priority { get; set; }
        public string DownloadedLabel { get; }
        public string NotDownloadedLabel { get; }
        public string NotDownloadableLabel { get; }

        public string DownloadStatus
        {
            get
            {
                // Not-downloadable wins over the download flag: with IsDownloadable false the
                // result is NotDownloadableLabel whatever IsDownloaded holds. Changing
                // IsDownloadable raises no notification, so bindings re-read this only when
                // IsDownloaded changes.
                if (IsDownloadable)
                    return IsDownloaded ? DownloadedLabel : NotDownloadedLabel;
                else
                    return NotDownloadableLabel;
            }
        }

        public bool IsDownloadable { get; set; }
        public string SectionReference { get; set; }

        /// <summary>
        /// publishDate is stored as PublishYear; SectionReference is not set here and stays null.
        /// </summary>
        public RequirementResourceViewModel(string title, string link, int publishDate,
            string author, string description, bool isDownloaded, bool isFavorite,
            string id, string path, string type, string downloadedStatus, string notDownloadedStatus, string notDownloadableLabel, bool isDownloadable, int priority)
        {
            Title = title;
            Link = link;
            PublishYear = publishDate;
            Author = author;
            Description = description;
            IsDownloaded = isDownloaded;
            IsFavorite = isFavorite;
            Id = id;
            Path = path;
            Type = type;
            Priority = priority;
            DownloadedLabel = downloadedStatus;
            NotDownloadedLabel = notDownloadedStatus;
            NotDownloadableLabel = notDownloadableLabel;
            IsDownloadable = isDownloadable;
        }
    }
}
