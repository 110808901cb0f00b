/*
 * Backs a page listing the resources tied to one questionnaire question, and lets the user open,
 * download, favorite, remove and sort them. OnNavigatedTo reads the questionnaire and question ids
 * from the navigation parameters and collects the requirements that name the question's code. It
 * then repeatedly adds the requirements those point to by parent id, and joins their resource
 * links to the stored resources to build the item view models. The commands change single items in
 * place, while sorting replaces the whole collection. Sort option texts are translated once in the
 * constructor, and SortResources matches incoming text against those same fields, so both stay in
 * step.
 */
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using BRADAVEL.App.Data;
using Xamarin.Essentials;
using Xamarin.Forms;
using BRADAVEL.App.Domain.Entities;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Infrastructure.Services.Resources;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.ViewModels
{
    
    public class QuestionRequirementResourcesPageViewModel : BaseQuestionnaireComponentViewModel
    {
        private readonly IResourcesRepository _resourcesRepository;
        IResourcesService _resourcesService;
        private readonly IPageDialogService _pageDialogService;
        private readonly TranslateExtension _translate;
        /// <summary>
        /// These English texts are fallbacks that the constructor replaces with translations; the
        /// final values are both the sort options shown and the keys SortResources compares
        /// against.
        /// </summary>
        private string _sortResourceByTitleAsc = "Title (A-Z)";
        private string _sortResourceByTitleDesc = "Title (Z-A)";
        private string _sortResourceByAuthorAsc = "Author (A-Z)";
        private string _sortResourceByAuthorDesc = "Author (Z-A)";
        private string _sortResourceByDateAsc = "Publication date (most recent first)";
        private string _sortResourceByDateDesc = "Publication date (most recent last)";
        private string _sortResourceByTypeAsc = "Type (A-Z)";
        private string _sortResourceByTypeDesc = "Type (Z-A)";
        /// <summary>
        /// These three labels are handed to every item view model so each item can show its
        /// download state in the current language.
        /// </summary>
        private string _downloadedLabel = "Downloaded";
        private string _notDownloadedLabel = "Not downloaded";
        private string _notDownloadableLabel = "N/A";
        private ObservableCollection<RequirementResourceViewModel> _resources;
        private string _questionName;

        public ObservableCollection<RequirementResourceViewModel> Resources
        {
            get => _resources;
            set => SetProperty(ref _resources, value);
        }

        public string QuestionName {
            get => _questionName;
            set => SetProperty(ref _questionName, value);
        }

        public ICommand OpenCommand { get; private set; }
        public ICommand DownloadCommand { get; private set; }
        public ICommand ToggleFavoriteCommand { get; private set; }
        public ICommand DeleteDownloadedCommand { get; private set; }
        public ICommand SortCommand { get; private set; }

        /// <summary>
        /// Built once in the constructor from the translated sort fields, so each entry has a
        /// matching branch in SortResources.
        /// </summary>
        public List<string> SortOptions { get; set; }

        /// <summary>
        /// The navigation service and questionnaire repository are stored in fields declared on the
        /// base class.
        /// </summary>
        public QuestionRequirementResourcesPageViewModel(INavigationService navigationService, IQuestionnaireRepository questionnaireRepo, IResourcesRepository resourcesRepository, IResourcesService resourcesService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _questionnaireRepo = questionnaireRepo;
            _resourcesRepository = resourcesRepository;
            _resourcesService = resourcesService;
            _pageDialogService = pageDialogService;

            // Each command gets the tapped item as its parameter; the async methods are awaited
            // inside async lambdas.
            OpenCommand = new Command<RequirementResourceViewModel>(async (r) => await OpenResource(r));
            DownloadCommand = new Command<RequirementResourceViewModel>(async (r) => await DownloadResource(r));
            ToggleFavoriteCommand = new Command<RequirementResourceViewModel>(ToggleFavorite);
            DeleteDownloadedCommand = new Command<RequirementResourceViewModel>(async (r) => await RemoveDownloadedAsync(r));
            SortCommand = new Command<string>(SortResources);

            // Translations must be done before SortOptions is built, because the list holds the
            // string values current at that moment.
            _translate = new TranslateExtension();
            _sortResourceByTitleAsc = _translate.GetTranslation("SortResourceByTitleAsc", _sortResourceByTitleAsc);
            _sortResourceByTitleDesc = _translate.GetTranslation("SortResourceByTitleDesc", _sortResourceByTitleDesc);
            _sortResourceByAuthorAsc = _translate.GetTranslation("SortResourceByAuthorAsc", _sortResourceByAuthorAsc);
            _sortResourceByAuthorDesc = _translate.GetTranslation("SortResourceByAuthorDesc", _sortResourceByAuthorDesc);
            _sortResourceByDateAsc = _translate.GetTranslation("SortResourceByDateAsc", _sortResourceByDateAsc);
            _sortResourceByDateDesc = _translate.GetTranslation("SortResourceByDateDesc", _sortResourceByDateDesc);
            _sortResourceByTypeAsc = _translate.GetTranslation("SortResourceByTypeAsc", _sortResourceByTypeAsc);
            _sortResourceByTypeDesc = _translate.GetTranslation("SortResourceByTypeDesc", _sortResourceByTypeDesc);
            _downloadedLabel = _translate.GetTranslation("Downloaded", _downloadedLabel);
            _notDownloadedLabel = _translate.GetTranslation("NotDownloaded", _notDownloadedLabel);
            _notDownloadableLabel = _translate.GetTranslation("NotDownloadable", _notDownloadableLabel);
            SortOptions = new List<string>
            {
                _sortResourceByTitleAsc,
                _sortResourceByTitleDesc,
                _sortResourceByAuthorAsc,
                _sortResourceByAuthorDesc,
                _sortResourceByDateAsc,
                _sortResourceByDateDesc,
                _sortResourceByTypeAsc,
                _sortResourceByTypeDesc
            };
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            var questionnaireId = parameters["qid"].ToString();
            var questionnaire = _questionnaireRepo.Get(questionnaireId);
            // The question is searched by id across the questions of every section of the
            // questionnaire.
            var question = questionnaire.Sections.SelectMany(s => s.Questions).FirstOrDefault(q => q.Id == parameters["qtnid"].ToString());

            QuestionName = question.Code + " - " + question.Title;

            // The translated format text gets the question name in place of {0}, for example
            // "Resources - Q1 - Scope" for code Q1 and title Scope.
            PageTitle = string.Format(_translate.GetTranslation("QuestionRequirementResourcesPageTitle", "Resources - {0}"), QuestionName);

            // Both sides are wrapped in commas, with spaces removed, so a code only matches as a
            // whole entry, case-insensitively. For "A1,A12" the text becomes ",A1,A12,": code A1
            // matches via ",A1," and A12 via ",A12,", while a field holding only "A12" gives ",A12,"
            // and does not match code A1 or code 12.
            var requirements = questionnaire.Requirements.Where(r => r.QuestionsEvolved != null && Utils.ListsQuestion(r.QuestionsEvolved, question.Code.Replace(" ", ""))).ToList();

            // Each pass finds requirements whose Id is the RequirementParentId of one already
            // collected and that are not yet in the list, adds them, and recurses until a pass
            // adds nothing. For R3 with parent R2, and R2 with parent R1, pass one adds R2, pass
            // two adds R1, and pass three stops. Because collected requirements are excluded, a
            // chain that loops back still ends.
            void GetDirectChildRequirements()
            {
                var parentReqIds = requirements.Where(r => r.RequirementParentId != null).Select(r => r.RequirementParentId).Distinct();
                var childRequirements = questionnaire.Requirements.Where(r => parentReqIds.Any(i => i == r.Id) && !requirements.Contains(r)).ToList();
                if(childRequirements.Any())
                {
                    requirements.AddRange(childRequirements);
                    GetDirectChildRequirements();
                }
            }

            GetDirectChildRequirements();

            // This flattens every collected requirement's resource links into one sequence, each
            // link carrying a ResourceId and an AssessorPriority.
            var reqIds = requirements.SelectMany(r => r.Resources);
            var allResources = _resourcesRepository.Get();
            // The inner join drops stored resources with no link and links whose ResourceId
            // matches no stored resource. A resource linked by two requirements yields two items,
            // each with that link's AssessorPriority.
            var resources = allResources.Join(reqIds, r => r.Id, e => e.ResourceId, (r, req) => new RequirementResourceViewModel(r.Title, r.Link, r.PublishDate, r.Author, r.Description, r.IsDownloaded, r.IsFavorite, r.Id, r.Path, r.Type, _downloadedLabel, _notDownloadedLabel, _notDownloadableLabel, r.IsDownloadable, req.AssessorPriority));

            Resources = new ObservableCollection<RequirementResourceViewModel>(resources.OrderBy(r => r.Title).ThenBy(r => r.Title));
        }

        /// <summary>
        /// A downloaded resource is opened from its local path after a storage read permission
        /// check, and the method returns quietly if that check fails. Otherwise, or when the file
        /// cannot be opened, the web link is used when there is internet access, and an alert is
        /// shown when there is none.
        /// </summary>
        private async Task OpenResource(RequirementResourceViewModel resource)
        {
            if (resource.IsDownloaded)
            {
                if (!await Utils.CheckPermissions(new Permissions.StorageRead()))
                    return;

                var file = new OpenFileRequest
                {
                    File = new ReadOnlyFile(resource.Path)
                };
                var canOpenAsync = false;
                try
                {
                    // Any exception from the check is swallowed, leaving canOpenAsync false so
                    // control goes to the link or alert branch.
                    canOpenAsync = await Launcher.CanOpenAsync(file.File.FullPath);
                }
                catch { }

                if (canOpenAsync)
                {
                    try
                    {
                        await Launcher.OpenAsync(file);
                    }
                    catch
                    {
                        // If opening the local file throws, the link is tried only when online;
                        // offline, nothing is shown.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            await Launcher.OpenAsync(resource.Link);
                    }
                }
                else
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {                            
                        await Launcher.OpenAsync(resource.Link);
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync("", _translate.GetTranslation("NoInternetConnectionWarning", "Not able to acquire an internet connection, please try again later"), _translate.GetTranslation("OK", "Ok"));
                    }
                }
            }
            else
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Launcher.OpenAsync(resource.Link);
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("", _translate.GetTranslation("NoInternetConnectionWarning", "Not able to acquire an internet connection, please try again later"), _translate.GetTranslation("OK", "Ok"));
                }
            }
        }

        /// <summary>
        /// Downloading needs internet access; without it an error alert is shown and nothing else
        /// happens.
        /// </summary>
        private async Task DownloadResource(RequirementResourceViewModel resource)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _pageDialogService.DisplayAlertAsync(_translate.GetTranslation("Error", "Error"), _translate.GetTranslation("NoInternetConnectionWarning", "Not able to acquire an internet connection, please try again later"), _translate.GetTranslation("OK", "Ok"));
                return;
            }

            IsBusy = true;
            // The service returns a success flag with a second string: on success it is the saved
            // file path, on failure it is shown as the alert message.
            var (success, filePath) = await _resourcesService.DownloadResourceAsync(resource.Id);
            IsBusy = false;

            if (!success)
            {
                await _pageDialogService.DisplayAlertAsync(_translate.GetTranslation("Error", "Error"), filePath, _translate.GetTranslation("OK", "Ok"));
                return;
            }

            // On success the item is marked downloaded, given the saved path and set as favorite,
            // so the list reflects the download without reloading.
            resource.IsDownloaded = true;
            resource.Path = filePath;
            resource.IsFavorite = true;
            await _pageDialogService.DisplayAlertAsync(resource.Title, _translate.GetTranslation("ResourceDownloadedSuccessFully", "Resource downloaded successfully"), _translate.GetTranslation("OK", "Ok"));
        }

        /// <summary>
        /// The item's flag is flipped first, and the stored entity with the same id then gets the
        /// new value inside a Realm write transaction.
        /// </summary>
        private void ToggleFavorite(RequirementResourceViewModel resource)
        {
            resource.IsFavorite = !resource.IsFavorite;

            var entity = _resourcesRepository.Get().FirstOrDefault(r => r.Id == resource.Id);
            entity.Realm.Write(() => entity.IsFavorite = resource.IsFavorite);
        }

        /// <summary>
        /// Incoming text that matches none of the translated options leaves Resources unchanged.
        /// Each matching branch builds a new collection from the current order, and because OrderBy
        /// is stable, items with equal keys keep their previous relative order.
        /// </summary>
        void SortResources(string sortParam)
        {
            if (sortParam == _sortResourceByAuthorAsc)
            {
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderBy(r => r.Author));
            }
            else if (sortParam == _sortResourceByAuthorDesc)
            {
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderByDescending(r => r.Author));
            }
            else if (sortParam == _sortResourceByDateAsc)
            {
                // The "most recent first" option sorts by PublishYear descending, and the option
                // named as date descending sorts ascending, matching the label texts.
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderByDescending(r => r.PublishYear));
            }
            else if (sortParam == _sortResourceByDateDesc)
            {
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderBy(r => r.PublishYear));
            }
            else if (sortParam == _sortResourceByTitleAsc)
            {
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderBy(r => r.Title));
            }
            else if (sortParam == _sortResourceByTitleDesc)
            {
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderByDescending(r => r.Title));
            }
            else if (sortParam == _sortResourceByTypeAsc)
            {
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderBy(r => r.Type));
            }
            else if (sortParam == _sortResourceByTypeDesc)
            {
                Resources = new ObservableCollection<RequirementResourceViewModel>(Resources.OrderByDescending(r => r.Type));
            }
        }

        /// <summary>
        /// The stored file is removed through the service before the item is cleared of its
        /// downloaded flag and path; the favorite flag is left as it was.
        /// </summary>
        private async Task RemoveDownloadedAsync(RequirementResourceViewModel resource)
        {
            await _resourcesService.RemoveFileAsync(resource.Id);
            resource.IsDownloaded = false;
            resource.Path = null;
        }
    }
}
