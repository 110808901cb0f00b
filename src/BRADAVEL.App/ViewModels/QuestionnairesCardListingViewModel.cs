/*
 * Drives the screen that lists the questionnaires stored on the device as cards, with pickers that
 * filter by country, assessment, supply-chain level and status, and per-card actions to open,
 * remove, mark complete, upload, share, export, import and resolve conflicts. RefreshCards
 * rebuilds QuestionnaireCards from the repository, applying the four filter fields, and runs after
 * most actions, on back navigation and on the "updateCards" message. RefreshAvailableFilters or
 * UpdateFilters then derive the picker options from the cards left visible. Share writes, and
 * import reads, a Base64 text file holding GZip-compressed JSON; import then adds the
 * questionnaire, merges into the existing copy, or stores a ConflictedQuestionnaire and opens
 * conflict resolution. Heavy work runs inside Task.Run on repository and service instances created
 * there by GetNewInstanceOf, while objects loaded on the calling side are written on that side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static BRADAVEL.App.Helpers.Utils;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace BRADAVEL.App.ViewModels
{
    /// <summary>
    /// Prism page view model; every dependency arrives through the constructor, and the filter
    /// fields below plus the card collection are the state shared between filtering, refreshing and
    /// the card actions.
    /// </summary>
    public class QuestionnairesCardListingViewModel : BasePageViewModel
    {
        private readonly IQuestionnaireRepository _questionnairesRepo;
        private readonly IConflictedQuestionnaireRepository _conflictedQuestionnaireRepository;
        private readonly ISupplyChainGroupsRepository _supplyChainGroupsRepository;
        private readonly IQuestionnairesService _questionnairesService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IVersionsRepository _versionsRepository;
        /// <summary>
        /// Consulted only by the GoToDownloads command, which requires a successful Login before
        /// navigating.
        /// </summary>
        internal IAuthentication Authentication { get; }
        private readonly IOrphanQuestionnaireStructureRepository _orphanQuestionnaireStructureRepository;
        /// <summary>
        /// Public fields rather than properties, so they take no part in data binding.
        /// </summary>
        public INavigationService NavigationService;
        public ISynchronizationService SynchronizationService;

        /// <summary>
        /// Backing field for ShowFilters, flipped by the ToggleFilters command.
        /// </summary>
        private bool _showFilters;
        private IList _availableFilterStatus;
        private IList _availableFilterLevels;
        private IList _availableFilterAssessments;
        private IList _availableFilterCountries;
        /// <summary>
        /// The four active filter values; null or whitespace means no filter on that field. They
        /// hold display values: country name, assessment name as shown on the card, the
        /// supply-chain group's Members text and the translated status name.
        /// </summary>
        private string _country;
        private string _status;
        private string _assessment;
        private string _level;
        private TranslateExtension _translate { get; }
        /// <summary>
        /// English defaults; the constructor replaces each one with its translation, using this
        /// text as the fallback when no translation exists.
        /// </summary>
        private string _confirmation = "Confirmation";
        private string _cancel = "Cancel";
        private string _ok = "Ok";
        private string _error = "Error";
        /// <summary>
        /// The {0} placeholder receives the exception message in OnUpload's catch block.
        /// </summary>
        private string _errorUpload = "Unable to upload the questionnaire. {0}";
        private string _back = "Back";
        private string _success = "Success";
        private string _questionnaireWillBeRemoved = "The questionnaire will be removed from this device. Confirm?";
        private string _questionnaireWillBeSetComplete = "This questionnaire will be set as Complete. Confirm?";
        private string _questionnaireWillBeSetInProgress = "This questionnaire will be unmark as Complete. Confirm?";
        private string _questionnaireWasSetComplete = "This questionnaire has been set to Complete.";
        private string _questionnaireWasSetInProgress = "This questionnaire has been set to in progress.";
        private string _hasUnansweredQuestions = "This questionnaire has unanswered questions.";
        private string _hasBeenUploaded = "Questionnaire has been uploaded to the central database.";
        private string _keepMine = "Keep mine";
        private string _overwrite = "Import and overwrite";
        private string _mergeManually = "Import and merge manually";
        private string _takeMineIgnore = "Import and merge: reject conflicts";
        private string _takeTheirsIgnore = "Import and merge: accept conflicts";
        private string _unresConflictsFound = "The questionnaire being imported already exists on the device and unresolvable conflicts have been found. How do you wish to proceed?";
        private string _conflictsFound = "The questionnaire being imported already exists on the device and conflicts have been found. How do you wish to proceed?";
        private string _questionnaireIsEqual = "The questionnaire already exists on the device with no conflicts. Would you like to overwrite anyway?";
        private string _successfullyExported = "The questionnaire was exported successfully to the file {0} in '{1}'.";
        private string _errorExporting = "An error occured while exporting the questionnaire.";
        private string _successExporting = "Questionnaire has been exported to {0}";
        private string _checkingForUpdatesWait = "Checking for updates, please wait";
        private string _checkForUpdatesErrorMessage = "An error occurred while updating content. Please try again later.";
        private string _checkForUpdatesCancelledMessage = "Update was cancelled. To update later, under Settings click Check for updates";
        private string _checkForUpdatesSuccessMessage = "Update was successful.";
        private string _incorrectFileFormat = "Incorrect file format.";
        private string _successImport = "Questionnaire successfully imported.";
        private string _downloadingContent = "Updating content, please wait";
        private string _checkingConflictsWait = "Checking questionnaire {0} for conflicts, please wait";
        private string _preparingWait = "Preparing questionnaire {0}, please wait";
        private string _noNetWorkConnectionError = "No network connection available";
        /// <summary>
        /// The {0} placeholder receives the UploadDate returned by CheckUpload.
        /// </summary>
        private string _questionnaireIsPending = "You have previously uploaded this questionnaire on {0} and it is awaiting approval. If you upload now you will overwrite your previous responses. Proceed?";
        private string _noStructuresMessage = "There is no structure to create an orphan questionnaire.";
        private string _edit = "Edit";

        /// <summary>
        /// Each AvailableFilter property raises PropertyChanged by its literal name, so the string
        /// must stay equal to the property name or bound pickers stop updating.
        /// </summary>
        public IList AvailableFilterStatus
        {
            get => _availableFilterStatus;
            set
            {
                _availableFilterStatus = value;
                RaisePropertyChanged("AvailableFilterStatus");
            }
        }
        
        public IList AvailableFilterLevels
        {
            get => _availableFilterLevels;
            set
            {
                _availableFilterLevels = value;
                RaisePropertyChanged("AvailableFilterLevels");
            }
        }
        
        public IList AvailableFilterAssessments
        {
            get => _availableFilterAssessments;
            set
            {
                _availableFilterAssessments = value;
                RaisePropertyChanged("AvailableFilterAssessments");
            }
        }
        
        public IList AvailableFilterCountries
        {
            get => _availableFilterCountries;
            set
            {
                _availableFilterCountries = value;
                RaisePropertyChanged("AvailableFilterCountries");
            }
        }

        public bool ShowFilters
        {
            get => _showFilters;
            set
            {
                _showFilters = value;
                RaisePropertyChanged(nameof(ShowFilters));
            }
        }

        /// <summary>
        /// Rebuilds all four option lists from the cards currently shown, so when filters are
        /// active only the values still visible are offered. With no cards it returns early and the
        /// previous lists stay as they were.
        /// </summary>
        private void RefreshAvailableFilters()
        {
            if (QuestionnaireCards == null || QuestionnaireCards.Count == 0)
                return;

            // Cards carry the translated status name, so statuses are sorted by the displayed
            // text.
            AvailableFilterStatus = QuestionnaireCards.Select(x => x.Status).Distinct().OrderBy(x => x).ToList();
            var supplyChain = _supplyChainGroupsRepository.Get();
            // Joins each card's group name to the group whose Members text equals it; cards whose
            // group is not in the repository drop out. The anonymous type compares by value, so
            // many cards in one group yield one entry, and entries follow the group Order rather
            // than the alphabet: cards in groups with Order 2, 1, 2 give [Members of 1, Members of
            // 2].
            AvailableFilterLevels = QuestionnaireCards
                .Where(x => !string.IsNullOrEmpty(x.SupplyChainGroupName))
                .Join(supplyChain, 
                    q => q.SupplyChainGroupName, 
                    s => s.Members,
                    (q, s) => { return new { s.Order, s.Members}; })
                .Distinct()
                .OrderBy(s => s.Order)
                .Select(s => s.Members)
                .ToList();       
             // Blank or whitespace-only names are left out, so the pickers never show an empty
             // entry.
             AvailableFilterAssessments = QuestionnaireCards.Where(q => !string.IsNullOrWhiteSpace(q.AssessmentName)).Select(x => x.AssessmentName).Distinct().OrderBy(x => x).ToList();
             AvailableFilterCountries = QuestionnaireCards.Where(q => !string.IsNullOrWhiteSpace(q.CountryName)).Select(x => x.CountryName).Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// RefreshCards clears and refills this same instance instead of assigning a new one, so
        /// views bound to it keep receiving collection-change events.
        /// </summary>
        public ObservableCollection<QuestionnaireCardViewModel> QuestionnaireCards { get; set; }
        
        /// <summary>
        /// Created anew by each SynchronizeResources run; the CancelUpdateCheck command cancels the
        /// token handed out from it.
        /// </summary>
        private CancellationTokenSource checkingUpdateContentTaskCancellationTokenSource { get; set; }

        private bool _isCheckingForUpdates;
        public bool IsCheckingForUpdates
        {
            get => _isCheckingForUpdates;
            set
            {
                SetProperty(ref _isCheckingForUpdates, value);
            }
        }

        public ICommand CreateNewQuestionnaire { get; set; }
        public ICommand ImportQuestionnaire { get; set; }
        public ICommand GoToDownloads { get; set; }
        public ICommand ToggleFilters { get; set; }
        public ICommand CancelUpdateCheck { get; set; }
        /// <summary>
        /// Remembers the filter field changed first since the last ClearFilters; UpdateFilters
        /// treats it as the anchor of the cascade.
        /// </summary>
        private string _queryFirst;
        private int _widthCardViewCell;

        /// <summary>
        /// Stores the dependencies, loads translated texts, wires the commands, fills the cards and
        /// option lists at once, and subscribes to "updateCards" so other pages can trigger the
        /// same refresh.
        /// </summary>
        public QuestionnairesCardListingViewModel(
            INavigationService navigationService,
            IQuestionnaireRepository questionnairesRepo,
            IQuestionnairesService questionnairesService,
            IPageDialogService pageDialogService,
            IVersionsRepository versionsRepository,
            ISupplyChainGroupsRepository scgRepository,
            IConflictedQuestionnaireRepository conflictedQuestionnaireRepository ,
            ISynchronizationService synchronizationService,
            IOrphanQuestionnaireStructureRepository orphanQuestionnaireStructureRepository,
            IAuthentication authentication)
        {
            _questionnairesRepo = questionnairesRepo;
            NavigationService = navigationService;
            _pageDialogService = pageDialogService;
            _questionnairesService = questionnairesService;
            _versionsRepository = versionsRepository;
            SynchronizationService = synchronizationService;
            _conflictedQuestionnaireRepository = conflictedQuestionnaireRepository;
            _orphanQuestionnaireStructureRepository = orphanQuestionnaireStructureRepository;
            _supplyChainGroupsRepository = scgRepository; 
            Authentication = authentication;
            _translate = new TranslateExtension();
            // GetTranslation takes a resource key and a fallback; the current English default is
            // passed as that fallback.
            _confirmation = _translate.GetTranslation("Confirmation", _confirmation);
            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _ok = _translate.GetTranslation("OK", _ok);
            _back = _translate.GetTranslation("Back", _back);
            _error = _translate.GetTranslation("Error", _error);
            _overwrite = _translate.GetTranslation("Overwrite", _overwrite);
            _mergeManually = _translate.GetTranslation("MergeManually", _mergeManually);
            _takeMineIgnore = _translate.GetTranslation("MergeTakeMine", _takeMineIgnore);
            _takeTheirsIgnore = _translate.GetTranslation("MergeTakeTheirs", _takeTheirsIgnore);
            _unresConflictsFound = _translate.GetTranslation("UnresolvedConflictsFoundMessage", _unresConflictsFound);
            _conflictsFound = _translate.GetTranslation("MergeConflictsFoundMessage", _conflictsFound);
            _questionnaireIsEqual = _translate.GetTranslation("MergeNoConflicts", _questionnaireIsEqual);
            _questionnaireWillBeRemoved = _translate.GetTranslation("QuestionnaireWIllBeRemoved", _questionnaireWillBeRemoved);
            _questionnaireWillBeSetComplete = _translate.GetTranslation("QuestionnaireWillBeSetToCompleteMessage", _questionnaireWillBeSetComplete);
            _questionnaireWasSetComplete = _translate.GetTranslation("QuestionnaireWasSetToCompleteMessage", _questionnaireWasSetComplete);
            _questionnaireWillBeSetInProgress = _translate.GetTranslation("QuestionnaireWillBeSetToInProgressMessage", _questionnaireWillBeSetInProgress);
            _questionnaireWasSetInProgress = _translate.GetTranslation("QuestionnaireWasSetToInProgressMessage", _questionnaireWasSetInProgress);
            _hasUnansweredQuestions = _translate.GetTranslation("QuestionnaireHasUnansweredQuestionsMessage", _hasUnansweredQuestions);
            _hasBeenUploaded = _translate.GetTranslation("QuestionnaireWasUploadedMessage", _hasBeenUploaded);
            _errorUpload = _translate.GetTranslation("ErrorUploadingMessage", _errorUpload);
            _success = _translate.GetTranslation("Success", _success);
            _successfullyExported = _translate.GetTranslation("ExportSuccessMessage", _successfullyExported);
            _errorExporting = _translate.GetTranslation("ExportErrorMessage", _errorExporting);
            _successExporting = _translate.GetTranslation("ExportSuccessMessage", _successExporting);
            _checkingForUpdatesWait = _translate.GetTranslation("CheckForUpdatesWaitMessage", _checkingForUpdatesWait);
            _checkForUpdatesErrorMessage = _translate.GetTranslation("CheckForUpdatesErrorMessage", _checkForUpdatesErrorMessage);
            _checkForUpdatesCancelledMessage = _translate.GetTranslation("CheckForUpdatesCancelledMessage", _checkForUpdatesCancelledMessage);
            _checkForUpdatesSuccessMessage = _translate.GetTranslation("CheckForUpdatesSuccessMessage", _checkForUpdatesSuccessMessage);
            _incorrectFileFormat = _translate.GetTranslation("IncorrectFileFormatMessage", _incorrectFileFormat);
            _successImport = _translate.GetTranslation("ImportSuccessMessage", _successImport);
            _downloadingContent = _translate.GetTranslation("DownloadingContent", _downloadingContent);
            _checkingConflictsWait = _translate.GetTranslation("CheckingForConflictsWaitMessage", _checkingConflictsWait);
            _preparingWait = _translate.GetTranslation("PreparingThisQuestionnaireMessage", _preparingWait);
            _noStructuresMessage = _translate.GetTranslation("NoOrphanStructuresMessage", _noStructuresMessage);
            _edit = _translate.GetTranslation("Edit", _edit);
            _noNetWorkConnectionError = _translate.GetTranslation("NoInternetConnectionWarning", _noNetWorkConnectionError);
            _questionnaireIsPending = _translate.GetTranslation("QuestionnaireIsPendingMessage", _questionnaireIsPending);
            
            
            PageTitle = "EVM Assessor";
            
            QuestionnaireCards = new ObservableCollection<QuestionnaireCardViewModel>();
            CreateNewQuestionnaire = new Command(OnCreateNewQuestionnaire); 
            ImportQuestionnaire = new Command(OnImportQuestionnaire); 
            // Requires Internet access and then a successful login before opening the downloads
            // page; a false Login result returns without any message.
            GoToDownloads = new Command(async () =>
            { 
                
                // Only NetworkAccess.Internet passes; local-only or constrained access shows the
                // no-connection alert.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await _pageDialogService.DisplayAlertAsync(_error, _noNetWorkConnectionError, _ok);
                    return;
                }
                
                if (!await Authentication.Login())
                {
                    return;
                }
                
                await NavigationService.NavigateAsync(new Uri("QuestionnairesDownloadPage", UriKind.Relative));
            }); 
            
            ToggleFilters = new Command(() =>
            {
                ShowFilters = !ShowFilters;
            });

            // Signals the token that SynchronizeResources passes to both synchronization calls,
            // and clears the busy state straight away without waiting for those calls to end.
            CancelUpdateCheck = new Command(() =>
            {
                 checkingUpdateContentTaskCancellationTokenSource.Cancel();
                 IsBusy = false;
                 IsCheckingForUpdates = false; 
            });
            // Filling the cards here makes the list ready before the page is first shown; the
            // filter lists are derived from those cards, so this order matters.
            RefreshCards();
            RefreshAvailableFilters();
            // Any sender posting "updateCards" triggers the same refresh pair; the subscription is
            // keyed on this instance.
            MessagingCenter.Subscribe<object>(this, "updateCards", (o) =>
            {
                RefreshCards();
                RefreshAvailableFilters();
            });
        }

        public int WidthCardViewCell
        {
            get => _widthCardViewCell;
            set
            {
                SetProperty (ref _widthCardViewCell, value);
            }
        }
        /// <summary>
        /// On back navigation the cards are rebuilt because the page left may have changed
        /// questionnaires. An "action" parameter equal to "import" opens the file picker at once.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                RefreshCards();
                RefreshAvailableFilters();
            }

            // The "as string" cast makes a non-string action value compare as null, so it is
            // ignored.
            if (parameters["action"] != null && parameters["action"] as string == "import")
            {
                OnImportQuestionnaire();
            }
        }

        /// <summary>
        /// Absolute URI, so the navigation stack is replaced; id and version travel as the qid and
        /// qvid query parameters.
        /// </summary>
        public async void OpenQuestionnaire(string id, string versionId)
        {
            await NavigationService.NavigateAsync("/QuestionnaireMainPage/NavigationPage/QuestionnaireCoverPage", new NavigationParameters("qid=" + id + "&qvid="+ versionId));
        }

        /// <summary>
        /// Asks for confirmation, deletes any stored conflicted copy first so no conflict record
        /// outlives its questionnaire, then removes the questionnaire through the service.
        /// </summary>
        public async void RemoveQuestionnaire(string id, string versionId)
        {
            if (!await _pageDialogService.DisplayAlertAsync(_confirmation, _questionnaireWillBeRemoved, _ok, _cancel).ConfigureAwait(true))
            {
                return;
            }

            var conflicts = _conflictedQuestionnaireRepository.Get(id, versionId);
            if (conflicts != null)
            {
                _conflictedQuestionnaireRepository.Delete(conflicts);
            }
            
            _questionnairesService.RemoveQuestionnaire(id, versionId);
            // Only the matching card is removed, without RefreshCards, so the option lists keep
            // their values; when no card matches, Remove gets null and removes nothing.
            QuestionnaireCards.Remove(QuestionnaireCards.FirstOrDefault(c => c.Id == id && c.VersionId == versionId));
        }

        /// <summary>
        /// Toggles a questionnaire between Complete and In progress. A Complete one goes back to In
        /// progress after confirmation; any other status goes to Complete, but only when
        /// CompletionPercentage is above zero and the user confirms.
        /// </summary>
        public async void MarkAsComplete(string id, string versionid)
        {
            var questionnaire = _questionnairesRepo.Get(id, versionid);

            if (questionnaire.StatusCode == QuestionnaireStatus.Complete.Code) {
                // ConfigureAwait(true) resumes on the UI context, where the Realm write and the
                // card refresh that follow must run.
                if (!await _pageDialogService.DisplayAlertAsync(_confirmation, _questionnaireWillBeSetInProgress, _ok, _cancel).ConfigureAwait(true))
                {
                    return;
                }

                // Realm objects may only be changed inside a write transaction, hence the Write
                // wrapper around a single assignment.
                questionnaire.Realm.Write(() => {
                    questionnaire.StatusCode = QuestionnaireStatus.InProgress.Code;
                });
                RefreshCards();
                RaisePropertyChanged("StatusCode");
                await _pageDialogService.DisplayAlertAsync(_confirmation, _questionnaireWasSetInProgress, _ok).ConfigureAwait(false);
            } else { 
                // Written as a negation, so a percentage of exactly 0 shows the
                // unanswered-questions alert and any positive value passes.
                if (!(questionnaire.CompletionPercentage > 0))
                {
                    await _pageDialogService.DisplayAlertAsync(_error, _hasUnansweredQuestions, _back).ConfigureAwait(true);
                    return;
                }
                if (!await _pageDialogService.DisplayAlertAsync(_confirmation, _questionnaireWillBeSetComplete, _ok, _cancel).ConfigureAwait(true))
                {
                    return;
                }
                questionnaire.Realm.Write(() => {
                    questionnaire.StatusCode = QuestionnaireStatus.Complete.Code;
                });
                RefreshCards();
                RaisePropertyChanged("StatusCode");
                await _pageDialogService.DisplayAlertAsync(_confirmation, _questionnaireWasSetComplete, _ok).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks the service whether the upload is allowed, asks again when an earlier upload is
        /// still pending, then marks the questionnaire Uploaded and uploads it. On a faulted upload
        /// the previous status is restored and the error is shown through the catch block.
        /// </summary>
        public async void OnUpload(string id, string versionid)
        {
            IsBusy = true;
            BusyMessage = null;
            
            try
            {
                var questionnaire = _questionnairesRepo.Get(id, versionid);

                // Captured before anything changes so the original status can be written back if
                // the upload faults.
                var status = questionnaire.StatusCode;

                var error = false;
                // Placeholder only; it is replaced by the task's exception when the upload faults.
                var ex = new Exception();

                // The check takes only the id, not the version.
                CheckUploadResponse response = await _questionnairesService.CheckUpload(id);

                
                // A refusal shows the server's own message and clears the busy flag itself,
                // because this return skips the final line.
                if(!response.CanUpload)
                {
                    await _pageDialogService.DisplayAlertAsync("", response.Message, _ok);
                    IsBusy = false;
                    return;
                }

                var upload = false;
                // Pending and confirmed uploads; pending and declined does nothing; not pending
                // uploads without asking.
                if(response.IsPending && await _pageDialogService.DisplayAlertAsync("", string.Format(_questionnaireIsPending, response.UploadDate), _ok, _cancel))
                {
                    upload = true;
                }
                else if (!response.IsPending)
                {
                    upload = true;
                }
                
                if (upload)
                {
                    // Set only now, so a refused or declined upload keeps the questionnaire's status.
                    questionnaire.Realm.Write(() => { questionnaire.StatusCode = QuestionnaireStatus.Uploaded.Code; });
                    // ContinueWith observes the fault instead of letting the await throw, so the
                    // status can be restored before the exception is rethrown.
                    await _questionnairesService.UploadQuestionnaire(id, versionid).ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            ex = t.Exception;
                            error = true;
                        }
                    }).ConfigureAwait(true);

                    if (error)
                    {
                        questionnaire.Realm.Write(() => { questionnaire.StatusCode = status; });
                        // The exception rethrown is the task's AggregateException, and its Message
                        // is what the catch block shows.
                        throw ex;
                    }

                    await _pageDialogService.DisplayAlertAsync(_confirmation, _hasBeenUploaded, _ok).ConfigureAwait(true);
                    RefreshCards();
                }
            }
            catch (Exception e)
            {
                var msg = e.Message;
                // Removes the literal marker text from the message before placing it in the {0}
                // slot of the upload error text.
                await _pageDialogService.DisplayAlertAsync(_error, string.Format(_errorUpload, msg.Replace("###forbidden###", "")), _ok).ConfigureAwait(true);
            }

            // Placed after the try/catch so both the success and the error paths clear the busy
            // state.
            IsBusy = false;
        }

        /// <summary>
        /// Needs storage-read permission. Serialises the questionnaire to indented JSON with the
        /// shared contract resolver, GZip-compresses it, writes the compressed bytes as Base64 text
        /// to a file in the cache folder and opens the system share sheet on it.
        /// </summary>
        public async Task OnShare(string id, string versionid)
        {   
            if (!await CheckPermissions(new Permissions.StorageRead()))
                return;

            try
            {
                var questionnaire = _questionnairesRepo.Get(id, versionid);
                var jsonString =
                    JsonConvert.SerializeObject(questionnaire, Formatting.Indented,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance});

                var zippedStream = Zip(jsonString);
                // Name pattern: country, location, author, "V" plus the version name, and the
                // local time as twelve digits from year to minute, joined by underscores with a
                // .txt extension; RemoveInvalidPathChars cleans it before it is shortened.
                var filename = RemoveInvalidPathChars(string.Format(
                    "{0}_{1}_{2}_V{3}_{4:yyyyMMddHHmm}.txt",
                    questionnaire.CountryName,
                    questionnaire.LocationName,
                    questionnaire.AuthorName,
                    _versionsRepository.GetVersionName(questionnaire.VersionId),
                    DateTime.Now));

                // Longer names keep only their first 99 characters.
                if (filename.Length > 99)
                {
                    filename = filename.Substring(0, 99);
                }
                var fullPath = Path.Combine(FileSystem.CacheDirectory, filename);
                File.WriteAllText(fullPath, Convert.ToBase64String(zippedStream));

                // On iOS tablets the share sheet appears as a popover and needs an anchor
                // rectangle; other platforms get Rectangle.Empty.
                await Share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(fullPath),
                    PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
                        ? new System.Drawing.Rectangle(0, 20, 0, 0)
                        : System.Drawing.Rectangle.Empty
                });
            }
            catch
            {
                await _pageDialogService.DisplayAlertAsync(_error, _errorExporting, _ok);
            }
        }
        
        /// <summary>
        /// Needs storage-write permission; builds the same JSON, compression and file name as
        /// OnShare, then hands the compressed bytes to the platform helper, which decides where the
        /// file goes and returns its path.
        /// </summary>
        public async void OnExport(string id, string versionid)
        {
            if (!await CheckPermissions(new Permissions.StorageWrite()))
                return;
            
            try
            {
                var questionnaire = _questionnairesRepo.Get(id, versionid);
                var jsonString =
                    JsonConvert.SerializeObject(questionnaire, Formatting.Indented,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance});

                var zippedStream = Zip(jsonString);
                var filename = RemoveInvalidPathChars(string.Format(
                    "{0}_{1}_{2}_V{3}_{4:yyyyMMddHHmm}.txt",
                    questionnaire.CountryName,
                    questionnaire.LocationName,
                    questionnaire.AuthorName,
                    _versionsRepository.GetVersionName(questionnaire.VersionId),
                    DateTime.Now));
                
                if(filename.Length > 99)
                {
                    filename = filename.Substring(0, 99);
                }
                var fullPath = await DependencyService.Get<IPlatformHelper>().GetExportFile(filename,zippedStream);
                // A null path shows no message at all, neither success nor error.
                if (fullPath != null)
                {
                    await _pageDialogService.DisplayAlertAsync(_success,
                        string.Format(_successExporting, filename, fullPath), _ok);
                }
            }
            catch (Exception e)
            {
                // Unlike OnShare, the exception text is appended to the error message.
                await _pageDialogService.DisplayAlertAsync(_error, _errorExporting + " : " + e.Message, _ok);
            }
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, writing only the count actually read:
        /// 10000 bytes go across as 4096, 4096 and 1808.
        /// </summary>
        void CopyTo(Stream src, Stream dest) {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Encodes as UTF-8 and GZip-compresses into memory. The inner using closes the GZipStream
        /// before ToArray, which writes its final block and footer; reading mso earlier would give
        /// incomplete data.
        /// </summary>
        byte [] Zip(string str) {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream()) {
                using (var gs = new GZipStream(mso, CompressionMode.Compress)) {
                    CopyTo(msi, gs);
                }

                return mso.ToArray();
            }
        }

        /// <summary>
        /// Reverse of Zip: decompresses the whole input into memory and decodes it as UTF-8; the
        /// GZipStream is closed before the bytes are read.
        /// </summary>
        string Unzip(byte [] bytes) {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream()) {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress)) {
                    CopyTo(gs, mso);
                }

                return Encoding.UTF8.GetString(mso.ToArray(), 0, (int) mso.Length);
            }
        }

        /// <summary>
        /// Resolves an imported copy that clashes with the local questionnaire. The target is the
        /// local questionnaire, the source the conflicted copy stored at import; the chosen action
        /// keeps, replaces or merges sections, then clears the conflict flags and deletes the
        /// stored copy, except for manual merge, which leaves both for the merge page.
        /// </summary>
        public async void OnResolveConflicts(string id, string versionid)
        {
            var targetQuestionnaire = GetQuestionnaire(id, versionid);
            string action;
            // The manual-merge choice is offered only when the questionnaire is flagged as needing
            // it.
            if (targetQuestionnaire.MustBeMergedManually)
            {
                // Cancel returns the _cancel text, which matches no branch below, so nothing
                // changes; passing null as the destructive button adds none.
                action =
                    await _pageDialogService.DisplayActionSheetAsync(_unresConflictsFound, _cancel, null,
                        _overwrite, _keepMine, _mergeManually, _takeMineIgnore, _takeTheirsIgnore);
            }
            else
            {
                action =
                    await _pageDialogService.DisplayActionSheetAsync(_conflictsFound, _cancel, null, _overwrite,
                        _keepMine, _takeMineIgnore, _takeTheirsIgnore);
            }

            var sourceQuestionnaire = _conflictedQuestionnaireRepository.Get(id, versionid);
            // Overwrite: local sections are replaced by the imported ones, the flags are cleared
            // and DownloadDate is set to now, which puts the card first because RefreshCards sorts
            // by DownloadDate descending.
            if (action == _overwrite)
            {
                targetQuestionnaire.Realm.Write(() =>
                                                {
                                                    targetQuestionnaire.Sections.Clear();

                                                    foreach (var sourceSection in sourceQuestionnaire.Sections)
                                                    {
                                                        targetQuestionnaire.Sections.Add(sourceSection);
                                                    }

                                                    targetQuestionnaire.MustBeMergedManually = false;
                                                    targetQuestionnaire.HasUnsolvedConflicts = false;
                                                    targetQuestionnaire.DownloadDate = DateTimeOffset.Now;
                                                });
                IsBusy = true; 
                BusyMessage = _translate.GetTranslation("PreparingQuestionnaireMessage", string.Format(_preparingWait, targetQuestionnaire.AssessmentName + " - " + targetQuestionnaire.LocationName));
                
                // Preparation runs on a background thread with freshly created service and
                // repository instances, and the questionnaire is loaded there by id alone.
                await Task.Run(async () =>
                {
                    var qservice = GetNewInstanceOf<IQuestionnairesService>();
                    var qqrepo = GetNewInstanceOf<IQuestionnaireRepository>();
                    var newQuestionnaire = qqrepo.Get(id);
                    await qservice.PrepareQuestionnaireAsync(newQuestionnaire);
                });
                
                IsBusy = false; 
                BusyMessage = null;
                // The conflicted copy is deleted only after preparation has finished.
                _conflictedQuestionnaireRepository.Delete(sourceQuestionnaire);
                RefreshCards();
            }
            else if (action == _keepMine)
            {
                _conflictedQuestionnaireRepository.Delete(sourceQuestionnaire);
                targetQuestionnaire.Realm.Write(() =>
                                                {
                                                    targetQuestionnaire.MustBeMergedManually = false;
                                                    targetQuestionnaire.HasUnsolvedConflicts = false;
                                                });
                RefreshCards();
            }
            else if (action == _mergeManually)
            {
                IsBusy = true; 
                BusyMessage = _translate.GetTranslation("PreparingQuestionnaireMessage", "Preparing questionnaire, please wait");
                var conflicts = new List<string>();
                
                await Task.Run(() =>
                {
                    var questionnaire = GetNewInstanceOf<IQuestionnaireRepository>().Get(id, versionid);
                    var conflictedQuestionnaire = GetNewInstanceOf<IConflictedQuestionnaireRepository>().Get(id, versionid);
                    // Sections count only when neither repeatable nor a repeatable child, and
                    // holding at least one visible, answered question whose AnswerType is not 8;
                    // the "== true" turns a null Questions list into false.
                    var sections = questionnaire.Sections.Where(s => !s.IsRepeatable && s.RepeatableSectionChildId == null &&
                                                                     s.Questions?.Any(q =>
                                                                         Convert.ToInt16(q.AnswerType) !=
                                                                         8 &&
                                                                         q.Value != null && q.IsVisible) == true)
                        .OrderBy(s => s.Code, new SortComparer());
                    foreach (var section in sections)
                    {
                        // The imported section must have the same Id and pass the same filter,
                        // otherwise the section adds no conflicts.
                        var conflictedSection = conflictedQuestionnaire.Sections .FirstOrDefault(s => !s.IsRepeatable && s.RepeatableSectionChildId == null && s.Id == section.Id && s.Questions?.Any(q =>
                                                                                                          Convert.ToInt16(q.AnswerType) != 8 &&
                                                                                                          q.Value != null && q.IsVisible) == true);
                        
                        if (conflictedSection != null)
                        {
                            // Questions coming from tabular sections, hidden ones and those with
                            // blank values are skipped on the local side.
                            var questions = section.Questions.Where(q => !q.IsFromTabular && !String.IsNullOrWhiteSpace(q.Value) && q.IsVisible).OrderBy(q=>q.Code, new SortComparer());
                            foreach (var question in questions)
                            {
                                var conflictedQuestion = conflictedSection.Questions.FirstOrDefault(q =>
                                    q.Id == question.Id && !String.IsNullOrWhiteSpace(q.Value));
                                // A conflict needs a non-blank imported value that differs from
                                // the local one: local "5" against imported "7" is listed, an
                                // imported blank is not. The comparison is exact string equality.
                                if (conflictedQuestion != null && !String.IsNullOrWhiteSpace(conflictedQuestion.Value) && conflictedQuestion.Value != question.Value)
                                {
                                    conflicts.Add(conflictedQuestion.Id);
                                }
                            }
                        }
                    }
                });
                IsBusy = false; 
                BusyMessage = null;
                // The flags and the conflicted copy stay in place here; the merge page receives
                // both questionnaires and the id list.
                var parameters = new NavigationParameters();
                parameters.Add("conflicts", conflicts);
                parameters.Add("myquestionnaire", targetQuestionnaire);
                parameters.Add("theirquestionnaire", sourceQuestionnaire);
                await NavigationService.NavigateAsync("/NavigationPage/MergeQuestionnairePage", parameters);
            }
            else if(action == _takeMineIgnore)
            {
                IsBusy = true; 
                BusyMessage = _translate.GetTranslation("PreparingQuestionnaireMessage", string.Format(_preparingWait, targetQuestionnaire.AssessmentName + " - " + targetQuestionnaire.LocationName));
                await Task.Run(async () =>
                {
                    var qservice = GetNewInstanceOf<IQuestionnairesService>();
                    var qrepo = GetNewInstanceOf<IQuestionnaireRepository>();
                    var crepo = GetNewInstanceOf<IConflictedQuestionnaireRepository>();
                    var questionnaire = qrepo.Get(id);
                    var conflictedQuestionnaire = crepo.Get(id);
                    qservice.TakeAndIgnoreConflicts(questionnaire.Sections, conflictedQuestionnaire.Sections);
                    qservice.MergeRepeatedSections(questionnaire.Sections, conflictedQuestionnaire.Sections);
                    await qservice.PrepareQuestionnaireAsync(questionnaire); 
                });
                IsBusy = false; 
                BusyMessage = null;
                _conflictedQuestionnaireRepository.Delete(sourceQuestionnaire);
                targetQuestionnaire.Realm.Write(() =>
                                                {
                                                    targetQuestionnaire.MustBeMergedManually = false;
                                                    targetQuestionnaire.HasUnsolvedConflicts = false;
                                                    targetQuestionnaire.DownloadDate = DateTimeOffset.Now;
                                                });
                RefreshCards();
            }
            else if (action == _takeTheirsIgnore)
            {
                IsBusy = true; 
                BusyMessage = _translate.GetTranslation("PreparingQuestionnaireMessage", string.Format(_preparingWait, targetQuestionnaire.AssessmentName + " - " + targetQuestionnaire.LocationName));
                await Task.Run(async () =>
                {
                    var qservice = GetNewInstanceOf<IQuestionnairesService>();
                    var qrepo = GetNewInstanceOf<IQuestionnaireRepository>();
                    var crepo = GetNewInstanceOf<IConflictedQuestionnaireRepository>();
                    var questionnaire = qrepo.Get(id);
                    var conflictedQuestionnaire = crepo.Get(id);
                    
                    qservice.TakeAndIgnoreConflicts(conflictedQuestionnaire.Sections, questionnaire.Sections);
                    qservice.MergeRepeatedSections(conflictedQuestionnaire.Sections, questionnaire.Sections);
                    questionnaire.Realm.Write(() =>
                                              {
                                                  questionnaire.Sections.Clear();
                                                  foreach (var sourceSection in conflictedQuestionnaire.Sections)
                                                  {
                                                      questionnaire.Sections.Add(sourceSection);
                                                  }
                                              });
                    await qservice.PrepareQuestionnaireAsync(questionnaire); 
                });
                IsBusy = false; 
                BusyMessage = null;
                _conflictedQuestionnaireRepository.Delete(sourceQuestionnaire);
                // Flags and DownloadDate are written on the instance loaded on the calling side,
                // after the background work has finished.
                targetQuestionnaire.Realm.Write(() =>
                                                {
                                                    targetQuestionnaire.MustBeMergedManually = false;
                                                    targetQuestionnaire.HasUnsolvedConflicts = false;
                                                    targetQuestionnaire.DownloadDate = DateTimeOffset.Now;
                                                });
        RefreshCards();
            } 
        }

        /// <summary>
        /// Returns whatever the repository returns for this id and version; OnResolveConflicts
        /// reads the conflict flags from it.
        /// </summary>
        public Questionnaire GetQuestionnaire(string id, string versionId)
        {
            return _questionnairesRepo.Get(id, versionId);
        }
        

        /// <summary>
        /// Cascading filters. The first field changed since the last clear becomes the anchor;
        /// changing the anchor again clears the other three filters. After the new value is applied
        /// and the cards rebuilt, each other field's option list is recomputed only when that field
        /// is empty or its value no longer appears among the visible cards; the changed field keeps
        /// its own list so another value can still be picked.
        /// </summary>
        public void UpdateFilters(string fieldChanged, string value)
        {
            // When the current filters leave no card visible, a further change returns here
            // without being applied; ClearFilters rebuilds everything.
            if (QuestionnaireCards == null || QuestionnaireCards.Count == 0)
                return;

            // Example: choosing country first resets assessment, level and status; a later
            // assessment choice keeps the country, and the country list stays as it was because
            // that country is still visible.
            if (_queryFirst == null) _queryFirst = fieldChanged;
            if (_queryFirst == fieldChanged)
            {
                if (fieldChanged == "country")
                {
                    _assessment = _level = _status = null;
                }
                else if (fieldChanged == "assessment")
                {
                    _country = _level = _status = null;
                }
                else if (fieldChanged == "level")
                {
                    _assessment = _country = _status = null;
                }
                else if (fieldChanged == "status")
                {
                    _assessment = _country = _level = null;
                }
            }

            // Field names other than these four set no filter but still refresh the cards and
            // lists.
            if (fieldChanged == "country")
            {
                _country = value;
            }
            else if (fieldChanged == "assessment")
            {
                _assessment = value;
            }
            else if (fieldChanged == "level")
            {
                _level = value;
            }
            else if (fieldChanged == "status")
            {
                _status = value;
            }

            RefreshCards();

            // Deferred query, evaluated only by Contains and ToList below, so it reads the cards
            // RefreshCards has just rebuilt.
            var countries =
                QuestionnaireCards.Where(q => !string.IsNullOrWhiteSpace(q.CountryName)).Select(x => x.CountryName);
            if (fieldChanged != "country")
            {
                if (string.IsNullOrWhiteSpace(_country) || !countries.Contains(_country))
                {
                    AvailableFilterCountries = countries.Distinct().OrderBy(x => x).ToList();
                }
            }

            var assessments = QuestionnaireCards.Where(q => !string.IsNullOrWhiteSpace(q.AssessmentName))
                .Select(x => x.AssessmentName);
            if (fieldChanged != "assessment")
            {
                if (string.IsNullOrWhiteSpace(_assessment) || !assessments.Contains(_assessment))
                {
                    AvailableFilterAssessments = assessments.Distinct().OrderBy(x => x).ToList();
                }
            }

            var scgroups = QuestionnaireCards.Where(q => !string.IsNullOrWhiteSpace(q.SupplyChainGroupName))
                .Select(x => x.SupplyChainGroupName);
            if (fieldChanged != "level")
            {
                if (string.IsNullOrWhiteSpace(_level) || !scgroups.Contains(_level))
                {
                    // Same join as in RefreshAvailableFilters, except the anonymous type also
                    // carries Code, so two groups sharing Order and Members but differing in Code
                    // give two entries.
                    AvailableFilterLevels = QuestionnaireCards.Where(x => !string.IsNullOrEmpty(x.SupplyChainGroupName))
                        .Join(_supplyChainGroupsRepository.Get(),
                            q => q.SupplyChainGroupName,
                            s => s.Members,
                            (q, s) => {return new { s.Order, s.Members, s.Code }; })
                        .Distinct()
                        .OrderBy(s => s.Order)
                        .Select(s => s.Members)
                        .ToList();
                }
            }

            var status = QuestionnaireCards.Select(x => x.Status);
            if (fieldChanged != "status")
            {
                // Unlike the other three, this has no blank-value test and checks only whether the
                // current status appears among the visible ones.
                if (!status.Contains(_status))
                {
                    AvailableFilterStatus = status.Distinct().OrderBy(x => x).ToList();
                }
            }
        }

        /// <summary>
        /// Resets all four filters and the anchor, then rebuilds cards and option lists from every
        /// stored questionnaire.
        /// </summary>
        public void ClearFilters()
        {
            _assessment = _level = _status = _country = _queryFirst = null;
            RefreshCards();
            RefreshAvailableFilters();
        }

        /// <summary>
        /// Clears and refills the cards from all stored questionnaires. Filters are chained as
        /// Where clauses, each comparing with case-sensitive string equality against the same
        /// display value the card shows, so picker values match: translated status name, group
        /// Members, shown assessment name and country name.
        /// </summary>
        private void RefreshCards()
        {
            QuestionnaireCards.Clear();

            var questionnaires = _questionnairesRepo.Get();

            if (!string.IsNullOrWhiteSpace(_status))
            {
                // The status code is mapped to its status name and translated twice per
                // questionnaire, once for the filter and once for the card.
                questionnaires = questionnaires.Where(x => _status.Equals(_translate.GetTranslation(QuestionnaireStatus.GetStatus(x.StatusCode).Name, QuestionnaireStatus.GetStatus(x.StatusCode).Name)));
            }

            if (!string.IsNullOrWhiteSpace(_level))
            {
                questionnaires =
                    questionnaires.Where(x => _level.Equals(GetSupplyChainGroupName(x.SupplyChainGroupId)));
            }

            if (!string.IsNullOrWhiteSpace(_assessment))
            {
                // The assessment filter compares the name the cards show.
                questionnaires = questionnaires.Where(x => _assessment.Equals(GetAssessmentName(x)));
            }

            if (!string.IsNullOrWhiteSpace(_country))
            {
                questionnaires = questionnaires.Where(x => _country.Equals(x.CountryName));
            }


            // Newest DownloadDate first; questionnaires with equal dates are ordered by country
            // name.
            foreach (var q in questionnaires.OrderByDescending(c => c.DownloadDate).ThenBy(c => c.CountryName))
            {
                // QuestionnaireDate falls back to CreationDate when LastModified is null; the
                // supply-chain code is wrapped in parentheses for display.
                QuestionnaireCards.Add(new QuestionnaireCardViewModel
                                       {
                                           Id = q.Id,
                                           VersionId = q.VersionId,
                                           AssessmentName = GetAssessmentName(q),
                                           CountryName = q.CountryName,
                                           CompletionPercentage = q.CompletionPercentage,
                                           LocationName = q.LocationName,
                                           SupplyChainLevelCode = "(" + GetTranslatedSupplyChainGroupCode(_translate, q.SupplyChainLevel) + ")",
                                           SupplyChainLevelName = GetTranslatedSupplyChainGroupName(_translate, q.SupplyChainLevel),
                                           QuestionnaireDate = q.LastModified ?? q.CreationDate,
                                           DownloadDate = q.DownloadDate,
                                           HasUnsolvedConflicts = q.HasUnsolvedConflicts,
                                           MustBeMergedManually = q.MustBeMergedManually,
                                           IsOrphan = q.IsOrphan,
                                           Status = _translate.GetTranslation(QuestionnaireStatus.GetStatus(q.StatusCode).Name, QuestionnaireStatus.GetStatus(q.StatusCode).Name),
                                           SupplyChainGroupName = GetSupplyChainGroupName(q.SupplyChainGroupId),
                                           Description = q.Description,
                                       });
            }
        }

        /// <summary>
        /// The assessment name a card shows: "Standalone" for a standalone questionnaire with none.
        /// </summary>
        private string GetAssessmentName(Questionnaire q)
        {
            return (q.IsOrphan && string.IsNullOrWhiteSpace(q.AssessmentName))
                ? _translate.GetTranslation("Standalone", "Standalone")
                : q.AssessmentName;
        }

        /// <summary>
        /// Returns the Members text of the group with this id, or null when none matches. It
        /// queries the repository on each call, so once per card during a refresh and once per
        /// questionnaire when the level filter is active.
        /// </summary>
        private string GetSupplyChainGroupName(string id)
        {
            return _supplyChainGroupsRepository.Get().FirstOrDefault(s => s.Id == id)?.Members;
        }

        /// <summary>
        /// Runs only while the stored IsCheckedForUpdates setting is false, and sets it to true
        /// before anything else, so a failed or cancelled check is not repeated by this method; a
        /// missing setting reads as null and skips the check just like true.
        /// </summary>
        public async void SynchronizeResources()
        {
            var isChecked = (bool?)SettingsHelper.Get("IsCheckedForUpdates");
            if (isChecked == false)
            {
                SettingsHelper.Set("IsCheckedForUpdates", true);
                IsBusy = true;
                IsCheckingForUpdates = true;
                BusyMessage = _checkingForUpdatesWait;
                // A new token source for each run; CancelUpdateCheck cancels it while either
                // service call is in progress.
                this.checkingUpdateContentTaskCancellationTokenSource = new CancellationTokenSource();
                var token = this.checkingUpdateContentTaskCancellationTokenSource.Token;
                try
                {
                    var updates = await SynchronizationService.CheckForUpdates(token);
                    IsBusy = false;
                    IsCheckingForUpdates = false;
                    BusyMessage = null;
                    // A non-null result with every value false, an empty one included, means
                    // nothing to download, so the method returns silently; a null result is passed
                    // on to SyncMobileResources.
                    if (updates != null)
                    {
                        if (updates.Values.All(v => v == false))
                            return;
                    }

                    BusyMessage = _downloadingContent;
                    IsBusy = true;

                    if (await SynchronizationService.SyncMobileResources(updates, token))
                    {
                        IsBusy = false;
                        await _pageDialogService.DisplayAlertAsync(_success, _checkForUpdatesSuccessMessage, _ok);
                    }
                    else
                    {
                        // A false sync result is turned into an exception so that it shares the
                        // error path below.
                        throw new Exception();
                    }

                    IsBusy = false;
                    BusyMessage = null;
                }
                catch
                {
                    IsBusy = false;
                    BusyMessage = null;
                    IsCheckingForUpdates = false;
                    // The cancellation flag decides which message is shown, whatever exception
                    // actually ended the work.
                    if (token.IsCancellationRequested)
                        await _pageDialogService.DisplayAlertAsync(string.Empty, _checkForUpdatesCancelledMessage,
                            _ok);
                    else
                        await _pageDialogService.DisplayAlertAsync(_error, _checkForUpdatesErrorMessage, _ok);
                }
            }
        }

        /// <summary>
        /// An orphan questionnaire can only be created from a stored structure, so with none the
        /// error alert is shown instead of navigating.
        /// </summary>
        private async void OnCreateNewQuestionnaire()
        {
            if (_orphanQuestionnaireStructureRepository.Get().Any())
            {
                await NavigationService.NavigateAsync("/MainPage/NavigationPage/OrphanQuestionnairePage");
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(_error, _noStructuresMessage, _ok);
            }
        }

        /// <summary>
        /// Imports a file made by OnShare: bytes are read, decoded as UTF-8 text, Base64-decoded,
        /// gunzipped and deserialised. A new questionnaire is prepared and added; an existing one
        /// is checked for conflicts and either merged with the import or handed to
        /// OnResolveConflicts.
        /// </summary>
        async void OnImportQuestionnaire()
        {
            if (!await CheckPermissions(new Permissions.StorageRead()))
                return;
            
            // PickAsync returns null when the user closes the picker without choosing a file.
            var result = await FilePicker.PickAsync();
            if (result == null)
            {
                return;
            }
            

            var stream = await result.OpenReadAsync();
            if (stream.Length < 1)
            {
                await _pageDialogService.DisplayAlertAsync(_error, "File has no data", _ok);
                return;
            }

            Questionnaire newQuestionnaire = null;
            // Any failure in decoding, decompressing or deserialising shows the incorrect-format
            // alert and stops the import.
            try
            {
                var cb = ReadToEnd(stream);

                var str = Encoding.UTF8.GetString(cb, 0, cb.Length);
                //   Decoding: Base64
                var json = Unzip(Convert.FromBase64String(str));
                newQuestionnaire = JsonConvert.DeserializeObject<Questionnaire>(json);
                newQuestionnaire.IsImported = true;
                // Programme questionnaires that are not orphans get a fixed, translated location
                // name in place of the imported one.
                if (!newQuestionnaire.IsOrphan && newQuestionnaire.IsProgrammeQuestionnaire)
                {
                    newQuestionnaire.LocationName = _translate.GetTranslation("ProgrammeQuestionnaire", "Programme Questionnaire");
                }
            }
            catch
            {
                await _pageDialogService.DisplayAlertAsync(_error, _incorrectFileFormat, _ok);
                return;
            }
            // The lookup uses id and version together; the same id with another version counts as
            // a new questionnaire.
            var questionnaire = _questionnairesRepo.Get(newQuestionnaire.Id, newQuestionnaire.VersionId);
            if (questionnaire == null)
            {
                IsBusy = true; 
                BusyMessage = string.Format(_preparingWait, newQuestionnaire.AssessmentName + " - " + newQuestionnaire.LocationName);
                
                // Preparation runs before DownloadDate is set and before the questionnaire is
                // added to the repository.
                await _questionnairesService.PrepareQuestionnaireAsync(newQuestionnaire);
                
                IsBusy = false; 
                BusyMessage = null;
                newQuestionnaire.DownloadDate = DateTimeOffset.Now;
                _questionnairesRepo.Add(newQuestionnaire);
                RefreshCards();
                // The success alert is not awaited, so it appears after the cards have already
                // been refreshed.
                OnImportSuccess();
                return;
            }

            IsBusy = true;
            BusyMessage = string.Format(_checkingConflictsWait, newQuestionnaire.AssessmentName + " - " + newQuestionnaire.LocationName);
            var hasConflicts = false;
            var id = questionnaire.Id;
            // The conflict check runs off the UI thread; hasConflicts is written inside the task
            // and read only after the await.
            await Task.Run(async () =>
            {
                if (_questionnairesService.CheckForConflicts(newQuestionnaire))
                {
                    hasConflicts = true;
                    // Replaces any earlier conflicted copy with one built from the new import, on
                    // the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var conflicts = _conflictedQuestionnaireRepository.Get(newQuestionnaire.Id, newQuestionnaire.VersionId);
                        if (conflicts != null)
                        {
                            _conflictedQuestionnaireRepository.Delete(conflicts);
                        }
                        var cfQuestionnaire = new ConflictedQuestionnaire(newQuestionnaire);
                        _conflictedQuestionnaireRepository.Add(cfQuestionnaire);
                    });
                }
                else
                {
                    
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BusyMessage = string.Format(_preparingWait, newQuestionnaire.AssessmentName + " - " + newQuestionnaire.LocationName);
                        
                    });
                    
                    // No conflicts: the existing questionnaire is loaded by id on the background
                    // thread, its DownloadDate set to now, comments and resources from the import
                    // merged into it, and then prepared.
                    var qrepo = GetNewInstanceOf<IQuestionnaireRepository>();
                    var oQuestionnaire = qrepo.Get(id);
                    
                    oQuestionnaire.Realm.Write(() => oQuestionnaire.DownloadDate = DateTimeOffset.Now);
                    
                    _questionnairesService.MergeCommentsAndResources(oQuestionnaire, newQuestionnaire);
                    
                    await _questionnairesService.PrepareQuestionnaireAsync(oQuestionnaire);
                }
            });
            RefreshCards();
            IsBusy = false; 
            BusyMessage = null;
            if (hasConflicts)
            {
                // Not awaited; resolution starts once the busy indicator has already been cleared.
                OnResolveConflicts(newQuestionnaire.Id, newQuestionnaire.VersionId);
            }
        }

        /// <summary>
        /// async void, so callers continue without waiting for the alert to be dismissed.
        /// </summary>
        private async void OnImportSuccess()
        {
            await _pageDialogService.DisplayAlertAsync(_success, _successImport, _ok);
        }

        /// <summary>
        /// Forwards its arguments, in the same order, to the service method of the same name.
        /// </summary>
        private void TakeAndIgnoreConflicts(IList<QuestionnaireSection> toTake, IList<QuestionnaireSection> other)
        {
            _questionnairesService.TakeAndIgnoreConflicts(toTake, other);           
        }

        /// <summary>
        /// Forwards its arguments, in the same order, to the service method of the same name.
        /// </summary>
        private void MergeRepeatedSections(IList<QuestionnaireSection> toTake,
            IList<QuestionnaireSection> other)
        {
            _questionnairesService.MergeRepeatedSections(toTake, other);
        }

        /// <summary>
        /// Forwards its arguments, in the same order, to the service method of the same name.
        /// </summary>
        private void RenameChildSection(IEnumerable<QuestionnaireSection> sections, QuestionnaireSection toIncrement)
        {
            _questionnairesService.RenameChildSection(sections, toIncrement);
        }

        /// <summary>
        /// Opens the edit page for an orphan questionnaire through an absolute URI, which replaces
        /// the navigation stack; only the id is passed, as qid.
        /// </summary>
        public async void OnEdit(string id)
        {
            var navigationParams = new NavigationParameters { { "qid", id } };
            await NavigationService.NavigateAsync("/MainPage/NavigationPage/EditOrphanQuestionnairePage", navigationParams);
        }
    }
}
