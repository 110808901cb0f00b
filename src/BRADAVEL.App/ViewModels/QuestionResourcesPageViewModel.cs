/*
 * Manages the attachments of one questionnaire question. It loads them when the page is opened,
 * lets the user add a camera photo, a gallery photo or any file, and can open or delete each one.
 * OnNavigatedTo must run first, because it sets Question and every other handler reads it.
 * TakePhoto, PickPhoto and PickFile each build a QuestionResource and pass it to AddResource.
 * AddResource writes it into the question's Realm list and then into the bound Resources
 * collection, and deletion removes it from both in the same order. The constructor translates the
 * display strings, and OnAddResource compares the action-sheet result against those same
 * translated strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Plugin.Media;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Prism.Services;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using Plugin.Media.Abstractions;

namespace BRADAVEL.App.ViewModels
{
    /// <summary>
    /// The repository, navigation service and the questionnaire, section and question ids are not
    /// declared here, so they come from the base class; this class only assigns them.
    /// </summary>
    public class QuestionResourcesPageViewModel : BaseQuestionnaireComponentViewModel
    {
        public ICommand ReturnToQuestionnaire { get; private set; }
        public ICommand AddResourceCommand { get; private set; }
        public ICommand OpenFileCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }

        /// <summary>
        /// The constructor sets this to an ObservableCollection, so the page is told about each Add
        /// and Remove. It mirrors Question.Resources only because every change goes through
        /// AddResource or OnDelete.
        /// </summary>
        public IList<QuestionResourceViewModel> Resources { get; set; }
        private readonly IPageDialogService _dialogService;
        private readonly TranslateExtension _translate;

        /// <summary>
        /// Stays null until OnNavigatedTo runs in a mode other than Back. GoBack, OpenFile,
        /// AddResource and OnDelete all dereference it.
        /// </summary>
        private Question Question { get; set; }

        /// <summary>
        /// These are English defaults. The constructor replaces each one with its translation and
        /// passes the default as the fallback text; readonly fields may still be assigned there.
        /// </summary>
        private readonly string _cancel = "Cancel";
        private readonly string _takePhoto = "Take photo";
        private readonly string _pickPhoto = "Pick photo from gallery";
        private readonly string _pickFile = "Pick file";
        private readonly string _noCamera = "No Camera";
        private readonly string _noCameraAvailable = "No camera available";
        private readonly string _ok = "Ok";
        private readonly string _warning = "Warning";
        private readonly string _remove = "Remove resource? ";

        public QuestionResourcesPageViewModel(IQuestionnaireRepository repo,
                                              INavigationService navigationService,
                                              IPageDialogService dialogService) : base()
        {
            _questionnaireRepo = repo;
            _navigationService = navigationService;

            Resources = new ObservableCollection<QuestionResourceViewModel>();

            ReturnToQuestionnaire = new Command(GoBack);

            AddResourceCommand = new Command(OnAddResource);
            OpenFileCommand = new Command<QuestionResourceViewModel>(OpenFile);
            DeleteCommand = new Command<QuestionResourceViewModel>(OnDelete);

            _dialogService = dialogService;

            _translate = new TranslateExtension();

            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _ok = _translate.GetTranslation("OK", _ok);
            _warning = _translate.GetTranslation("Warning", _warning);
            _takePhoto = _translate.GetTranslation("TakePhoto", _takePhoto);
            _pickPhoto = _translate.GetTranslation("PickPhoto", _pickPhoto);
            _pickFile = _translate.GetTranslation("PickFile", _pickFile);
            _noCamera = _translate.GetTranslation("NoCamera", _noCamera);
            _noCameraAvailable = _translate.GetTranslation("NoCameraAvailable", _noCameraAvailable);
            _remove = _translate.GetTranslation("RemoveResourceMessage", _remove);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning from a page pushed on top keeps the loaded Question and Resources. Running
            // the load again would append every resource to Resources a second time, because that
            // list is only ever added to.
            if (parameters.GetNavigationMode() == NavigationMode.Back) return;

            QuestionnaireId = parameters["qid"].ToString();
            QuestionnaireVersionId = parameters["qvid"].ToString();
            SectionId = parameters["sid"].ToString();
            SectionVersionId = parameters["svid"].ToString();
            QuestionId = parameters["qtnid"].ToString();
            QuestionVersionId = parameters["qtnvid"].ToString();
            // A cast is used instead of ToString so that a null repeatable-section id passes
            // through as null.
            RepeatableSectionChildId = (string)parameters["rscId"];

            var questionnaire = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);
            // Single throws unless exactly one section matches. A section matches on Id and
            // VersionId when the parameter is blank and the section's child id is null, or when
            // both child ids are equal. For example, rscId "" matches only the null-child section,
            // and rscId "a1" matches only the section whose child id is "a1".
            var section = questionnaire.Sections.Single(s => s.Id.Equals(SectionId) && s.VersionId.Equals(SectionVersionId) && 
                                                            ((string.IsNullOrWhiteSpace(RepeatableSectionChildId) && s.RepeatableSectionChildId == null)
                                                            || s.RepeatableSectionChildId == RepeatableSectionChildId));

            Question = section.Questions.Single(q => q.Id == QuestionId && q.VersionId == QuestionVersionId);
            // With the default format, section "Site" and question "Roof" give "Resources for
            // question Site - Roof".
            PageTitle = String.Format(_translate.GetTranslation("QuestionResourcesPageTitle", "Resources for question {0} - {1}"), section.Title, Question.Title);
            Question.Resources.ForEach(c =>
            {
                Resources.Add(new QuestionResourceViewModel(c));
            });
        }

        protected async override void GoBack()
        {
            // The question is sent under the message "HasResources" before navigating back, so any
            // subscriber receives it before the previous page reappears.
            MessagingCenter.Send(Question, "HasResources");
            await _navigationService.GoBackAsync();
        }

        private async void OnAddResource()
        {
            // The sheet has no title and no destructive button. A cancel or dismiss returns
            // something that matches none of the three labels, so nothing happens.
            var actionSheetResult = await _dialogService.DisplayActionSheetAsync("", _cancel, null, _takePhoto, _pickPhoto, _pickFile);

            if (actionSheetResult == _takePhoto)
            {
                await TakePhoto();
            }
            else if (actionSheetResult == _pickPhoto)
            {
                await PickPhoto();
            }
            else if (actionSheetResult == _pickFile)
            {
                await PickFile();
            }
        }

        private async Task TakePhoto()
        {
            // The plugin is initialised before its camera flags are read, so the availability
            // check sees real values.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await _dialogService.DisplayAlertAsync(_noCamera, _noCameraAvailable, _ok);
                return;
            }

            // StorageRead is requested only once Camera is granted. If either is refused, the
            // method returns without a message.
            var hasCameraAccess = await Utils.CheckPermissions(new Xamarin.Essentials.Permissions.Camera());

            if(hasCameraAccess)
            {
                hasCameraAccess = await Utils.CheckPermissions(new Xamarin.Essentials.Permissions.StorageRead());
            }

            if (!hasCameraAccess)
            {
                return;
            }

            // The format gives year-month-day followed by a 12-hour hour, minutes and seconds,
            // with no AM/PM marker, plus ".jpg".
            var fileName = string.Format("{0:yyyy-MM-dd-hhmmss}.jpg", DateTime.Now);

            var foto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Evm",
                Name = fileName,
                SaveToAlbum = true,
                PhotoSize = PhotoSize.Small
            });

            // The result is null when the user leaves the camera without taking a photo.
            if (foto == null)
            {
                return;
            }

            string path;
            // The Base64 string is kept on the resource, and the bytes written to disk are
            // converted back from that same string. The saved file and the stored data therefore
            // come from one source. SaveDocumentFile returns the path that is stored.
            string base64file = Utils.ReadCompressAndConvertToBase64(foto.GetStream());

            path = await DependencyService.Get<IPlatformHelper>().SaveDocumentFile(fileName, Utils.ConvertToByteArrayAndDecompress(base64file));

            // The new GUID is the key OpenFile and OnDelete use to find this model again.
            // RepeatableSectionChildId ties it to the same section instance the page was opened
            // for.
            var res = new QuestionResource
            {
                Date = DateTimeOffset.Now,
                Path = path,
                Filename = fileName,
                MimeType = Utils.GetMimeType(fileName),
                Base64file = base64file,
                Id = Guid.NewGuid().ToString(),
                RepeatableSectionChildId = RepeatableSectionChildId
        };

            AddResource(res);
        }

        private async Task PickPhoto()
        {
            // This path asks for StorageWrite, whereas PickFile and OpenFile ask for StorageRead.
            var hasStorageWriteAccess = await Utils.CheckPermissions(new Xamarin.Essentials.Permissions.StorageWrite());

            if (!hasStorageWriteAccess)
            {
                return;
            }

            await CrossMedia.Current.Initialize();

            var foto = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Small
            });

            if (foto == null) return;

            Stream fileStream = foto.GetStream();
                        
            // Only on UWP is a picked photo checked and resized through the platform helper, to an
            // 800 by 600 bound. On other platforms the picker's stream is used as it is.
            if(Device.RuntimePlatform == Device.UWP)
            {
                if(IsImage(fileStream))
                {
                    // IsImage leaves the stream after the bytes it read; the image is decoded from the start.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream = new MemoryStream(await DependencyService.Get<IPlatformHelper>().ResizeImage(fileStream, 800f, 600f));
                }
            }

            // The stored name comes from the picked photo's path, not from a timestamp.
            string fileName = System.IO.Path.GetFileName(foto.Path);

            string base64file = Utils.ReadCompressAndConvertToBase64(fileStream);
            var path = await DependencyService.Get<IPlatformHelper>().SaveDocumentFile(fileName, Utils.ConvertToByteArrayAndDecompress(base64file));

            var res = new QuestionResource
            {
                Date = DateTimeOffset.Now,
                Path = path,
                Filename = fileName,
                MimeType = Utils.GetMimeType(fileName),
                Base64file = base64file,
                Id = Guid.NewGuid().ToString(),
                RepeatableSectionChildId = RepeatableSectionChildId
            };

            AddResource(res);
        }

        private async Task PickFile()
        {
            var hasAccess = await Utils.CheckPermissions(new Xamarin.Essentials.Permissions.StorageRead());

            if (!hasAccess)
            {
                return;
            }

            Xamarin.Essentials.FileResult foto = null;

            // PickAsync uses default options, so any file type may be chosen. It returns null when
            // the picker is cancelled.
            foto = await Xamarin.Essentials.FilePicker.PickAsync();

            if (foto == null)
            {
                return;
            }

            string fileName = System.IO.Path.GetFileName(foto.FullPath);
            Stream fileStream = await foto.OpenReadAsync();

            // Every picked file is checked here on all platforms. Images are resized the same way
            // as on the UWP photo path, and other files keep their original stream.
            if (IsImage(fileStream))
            {
                // IsImage leaves the stream after the bytes it read; the image is decoded from the start.
                fileStream.Seek(0, SeekOrigin.Begin);
                fileStream = new MemoryStream(await DependencyService.Get<IPlatformHelper>().ResizeImage(fileStream, 800f, 600f));
            }

            string base64file = Utils.ReadCompressAndConvertToBase64(fileStream);
            var path = await DependencyService.Get<IPlatformHelper>().SaveDocumentFile(fileName, Utils.ConvertToByteArrayAndDecompress(base64file));

            var res = new QuestionResource
            {
                Date = DateTimeOffset.Now,
                Path = path,
                Filename = fileName,
                MimeType = Utils.GetMimeType(fileName),
                Base64file = base64file,
                Id = Guid.NewGuid().ToString(),
                RepeatableSectionChildId = RepeatableSectionChildId
            };

            AddResource(res);
        }

        private async void OpenFile(QuestionResourceViewModel vm)
        {
            var hasAccess = await Utils.CheckPermissions(new Xamarin.Essentials.Permissions.StorageRead());

            if (!hasAccess)
            {
                return;
            }

            // The model is looked up by the Id copied into the row view model, so the row and the
            // Realm object must share that Id.
            var res = Question.Resources.FirstOrDefault(rs => rs.Id == vm.Id);

            var fileParams = new OpenFileRequest()
            {
                File = new ReadOnlyFile(res.Path)
            };

            bool canOpen = false;

            // Any exception from CanOpenAsync is swallowed and treated as "cannot open", which
            // sends control to the fallback branch.
            try
            {
                canOpen = await Launcher.CanOpenAsync(fileParams.File.FullPath);
            }
            catch
            {
            }

            // The stored path is opened directly when the launcher accepts it. Otherwise
            // Utils.CreateAndStoreFile builds a file from the resource and the path it returns is
            // opened.
            if (canOpen)
            {
                await Launcher.OpenAsync(fileParams);
            }
            else
            {
                //Try to create a temp file
                string path = await Utils.CreateAndStoreFile(res);
                await Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(path) });
            }            
        }

        /// <summary>
        /// Question is a Realm object, so its list can only be changed inside a write transaction.
        /// The Realm is updated first; if that write throws, the bound list is left unchanged.
        /// </summary>
        private void AddResource(QuestionResource res)
        {
            Question.Realm.Write(() =>
            {
                Question.Resources.Add(res);
            });

            Resources.Add(new QuestionResourceViewModel(res));
        }

        private async void OnDelete(QuestionResourceViewModel vm) 
        {
            // Permission is checked before the confirmation dialog, so a refused permission ends
            // the action without any prompt.
            var hasAccess = await Utils.CheckPermissions(new Xamarin.Essentials.Permissions.StorageWrite());
            if (!hasAccess)
            {
                return;
            }

            var res = Question.Resources.FirstOrDefault(rs => rs.Id == vm.Id);

            var result = await _dialogService.DisplayAlertAsync(_warning, _remove, _ok, _cancel);

            // Cancelling leaves both lists untouched. Confirming removes the model from Realm and
            // then the row from Resources.
            if (result)
            {
                Question.Realm.Write(() =>
                {
                    Question.Resources.Remove(res);
                });

                Resources.Remove(vm);
            }
        }

        /// <summary>
        /// Reads at most the first 8 bytes and returns true as soon as the bytes read so far begin
        /// with one signature list, in its order. The stream must support seeking. It is
        /// rewound to the start first, and its position is left just after the bytes read.
        /// </summary>
        private bool IsImage(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            // Signatures are held as uppercase two-digit hex strings to match the "X2" format
            // applied to each byte read.
            var jpg = new List<string> { "FF", "D8" };
            var bmp = new List<string> { "42", "4D" };
            var gif = new List<string> { "47", "49", "46" };
            var png = new List<string> { "89", "50", "4E", "47", "0D", "0A", "1A", "0A" };
            var imgTypes = new List<List<string>> { jpg, bmp, gif, png };

            var bytesIterated = new List<string>();

            for (var x = 0; x < 8; x++)
            {
                // At the end of the stream ReadByte returns -1, which formats as "FFFFFFFF". That
                // matches no signature byte, so a short file returns false.
                var bit = stream.ReadByte().ToString("X2");
                bytesIterated.Add(bit);

                // Take gives fewer bytes than the signature until enough are read, so no match
                // before then. The three-byte GIF list can match by the third byte, and the PNG
                // list needs all 8.
                var isImage = imgTypes.Any(img => img.SequenceEqual(bytesIterated.Take(img.Count)));
                if (isImage)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// A display row built once from a QuestionResource. Later edits to the model do not update it.
    /// </summary>
    public class QuestionResourceViewModel
    {
        public QuestionResourceViewModel(QuestionResource model)
        {
            Id = model.Id;

            if(!string.IsNullOrEmpty(model.Base64file))
            {
                // The size is the length of the data converted back from Base64, in MiB rounded to
                // two decimals. For example, 1,572,864 bytes gives 1.5. FileSize stays null when
                // Base64file is null or empty.
                FileSize = Math.Round(Utils.ConvertToByteArrayAndDecompress(model.Base64file).Length / (double)1048576, 2);
            }
            
            MimeType = model.MimeType;
            Author = model.Author;
            Date = model.Date;
            FileName = model.Filename;
        }

        public string Id { get; set; }
        public string MimeType { get; set; }
        public string Author { get; set; }
        public DateTimeOffset Date { get; set; }
        public string FileNameAndSize
        {
            get
            {
                // A null FileSize makes the lifted comparison false, so only the name is shown.
                // Otherwise, for example, "roof.jpg (1.5 MB)".
                if(FileSize > 0 && !string.IsNullOrEmpty(MimeType))
                {
                    return $"{FileName} ({FileSize} MB)";
                }
                else
                {
                    return FileName;
                }                
            }
        }

        public bool IsQuestion
        {
            get
            {
                // Uses the same test as FileNameAndSize: a positive size and a mime type.
                // IsSection is simply its negation.
                return FileSize > 0 && !string.IsNullOrEmpty(MimeType);
            }
        }

        public bool IsSection
        {
            get
            {
                return !IsQuestion;
            }
        }

        public string FileName { get; set; }
        public double? FileSize { get; set; }
    }
}
