/*
 * Shows the questionnaires offered by the central service as cards, lets the user narrow them by
 * country, assessment and supply chain level, and downloads one card or every shown card into
 * local storage. OnNavigatedTo fills _questionnaireData with the raw headers and
 * OriginalDownloadList with one card per header. UpdateFilters and ClearFilters rebuild the shown
 * AvailableQuestionnaires from OriginalDownloadList through RefreshCards, then refresh the picker
 * option lists. DownloadQuestionnaire and DownloadAll ask whose answers to fetch, call the
 * service, and pass the result to HandleDownload. HandleDownload either stores a conflicted copy
 * or merges into the local copy, and PrepareQuestionnaireAsync queues the final store on the main
 * thread. All service calls share the token of one CancellationTokenSource, and a cancelled token
 * suppresses error and success dialogs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using BRADAVEL.App.Resources;
using BRADAVEL.App.Services;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Data;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.Model;
using System.Collections;
using Prism.AppModel;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Runtime.CompilerServices;
using static Microsoft.AppCenter.Analytics.Analytics;

namespace BRADAVEL.App.ViewModels
{
    /// <summary>
    /// Page view model for the download screen; filtering state lives in private fields and only
    /// the filtered card list is bound for display.
    /// </summary>
    public class QuestionnairesDownloadPageViewModel : BasePageViewModel
    {
        private readonly IQuestionnairesService _questionnairesService;
        private readonly IQuestionnaireRepository _questionnaireRepository;
        private readonly IConflictedQuestionnaireRepository _conflictedQuestionnaireRepository;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IDialogService _dialogService;
        private readonly ISupplyChainGroupsRepository _supplyChainGroupsRepository;
        private readonly IAuthentication _authentication;
        private readonly TranslateExtension _translate;
        /// <summary>
        /// Unfiltered cards built once per load; filtering always starts from this list, so no card
        /// is lost when filters change or are cleared.
        /// </summary>
        public List<QuestionnaireCardViewModel> OriginalDownloadList = new List<QuestionnaireCardViewModel>();
        /// <summary>
        /// Filtered cards currently shown; it is a separate list from OriginalDownloadList, which
        /// RefreshCards relies on when it clears this one.
        /// </summary>
        private List<QuestionnaireCardViewModel> _availableQuestionnaires;
        /// <summary>
        /// Raw service headers, kept so that a download can look up the Users of the header with
        /// the card's Id.
        /// </summary>
        private IList<QuestionnaireHeader> _questionnaireData;

        /// <summary>
        /// Current filter values; null or whitespace means that filter is off.
        /// </summary>
        private string _country;
        private string _assessment;
        private string _level;
        /// <summary>
        /// Field name ("country", "assessment" or "level") changed first since the last clear;
        /// changing that field again resets the other two filters.
        /// </summary>
        private string _queryFirst;
        private bool _showFilters;
        private bool _showDownloadAll;
        /// <summary>
        /// Option lists for the filter pickers, rebuilt from the shown cards.
        /// </summary>
        private IList _availableFilterStatus;
        private IList _availableFilterLevels;
        private IList _availableFilterAssessments;
        private IList _availableFilterCountries;

        public List<QuestionnaireCardViewModel> AvailableQuestionnaires
        {
            get { return _availableQuestionnaires; }
            set { SetProperty(ref _availableQuestionnaires, value); }
        }

        public ICommand ReturnToListing { get; }

        public ICommand DownloadQuestionnaireCommand { get; }

        public ICommand DownloadAllCommand { get; private set; }

        public ICommand ToggleFilters { get; set; }

        /// <summary>
        /// One source for the life of the view model; every list and download call takes its token,
        /// and a requested cancellation is treated as a manual cancel.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        #region TranslatableStrings
        /// <summary>
        /// These defaults are the fallback text handed to GetTranslation in the constructor, which
        /// overwrites each field it translates; readonly still allows that assignment there.
        /// </summary>
        private readonly string _ok = "Ok";
        private readonly string _error = "Error";
        private readonly string _cancel = "Cancel";
        private readonly string _success = "Success";
        private readonly string _noInternetConnection = "Warning: Not able to acquire an internet connection, please try again later";
        private readonly string _gettingQuestionnaires = "Getting available questionnaires, please wait";
        private readonly string _serviceUnavailable = "Service unavailable";
        private readonly string _errorShowingQuestionnaires = "Unable to load questionnaires, check your network connection";
        private readonly string _confirmation = "Confirmation";
        private readonly string _willBeDownloaded = "The questionnaire will be downloaded from the central database. Confirm?";
        private readonly string _willBeDownloadedWithConflict = "This questionnaire is already on your device. Do you wish to download it again? If you do, the two versions of the questionnaire will be merged and you will need to resolve any conflicts.";
        private readonly string _willDownloadAll = "Download all questionnaires? This operation may take a few minutes to complete";
        /// <summary>
        /// {0} is the 1-based position, {1} the shown card count and {2} the "assessment -
        /// location" title, e.g. "Downloading 3 of 10: A - B".
        /// </summary>
        private readonly string _downloadAllProgress = "Downloading {0} of {1}: {2}";
        private readonly string _downloadingWait = "Downloading questionnaire {0}, please wait";
        private readonly string _preparingWait = "Preparing questionnaire {0}, please wait";
        private readonly string _errorDownloading = "An error occured when downloading questionnaire {0}. Please try again later.";
        private readonly string _successDownloading = "{0} was successfully downloaded.";
        private readonly string _checkingConflictsWait = "Checking questionnaire {0} for conflicts, please wait";
        private readonly string _getMyAnswers = "Get my answers and comments";
        private readonly string _getBlankQuestionnaire = "Get blank questionnaire";
        /// <summary>
        /// {0} downloaded count and {1} total; the downloaded titles are appended after the line
        /// break.
        /// </summary>
        private readonly string _downloadAllFinished = "{0} of {1} questionnaires successfully downloaded: \r\n";
        private readonly string _downloadAllFinishedWithErrors = "{0} of {1} questionnaires successfully downloaded: \r\n{2}\r\n\r\nError downloading the following questionnaires: \r\n{3}";
        /// <summary>
        /// {0} translated status, {1} user full name, {2} upload date; the download methods rebuild
        /// this same string to find the user behind a chosen action-sheet entry, so both Format
        /// calls must stay identical.
        /// </summary>
        private readonly string _userDownloadOption = "{0}: {1} (uploaded {2})";
        private readonly string _pending = "Pending";
        private readonly string _approved = "Approved";
        #endregion

        public QuestionnairesDownloadPageViewModel(IQuestionnairesService questionnairesService,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDialogService dialogService,
            ISupplyChainGroupsRepository supplyChainGroupsRepository,
            IQuestionnaireRepository questionnaireRepository,
            IAuthentication authentication,
            IConflictedQuestionnaireRepository conflictedQuestionnaireRepository)
        {
            // Translations are resolved before anything else so the page title used for analytics
            // is already localised.
            _translate = new TranslateExtension();

            _confirmation = _translate.GetTranslation(nameof(AppResources.Confirmation), _confirmation, false);
            _cancel = _translate.GetTranslation(nameof(AppResources.Cancel), _cancel, false);
            _ok = _translate.GetTranslation("OK", _ok, false);
            _error = _translate.GetTranslation(nameof(AppResources.Error), _error, false);
            _noInternetConnection = _translate.GetTranslation(nameof(AppResources.NoInternetConnectionWarning), _noInternetConnection, false);
            _gettingQuestionnaires = _translate.GetTranslation(nameof(AppResources.ListingQuestionnairesDownloadMessage), _gettingQuestionnaires, false);
            _serviceUnavailable = _translate.GetTranslation(nameof(AppResources.ServiceUnavailable), _serviceUnavailable, false);
            _errorShowingQuestionnaires = _translate.GetTranslation(nameof(AppResources.ListingQuestionnairesDownloadErrorMessage), _errorShowingQuestionnaires, false);
            _willBeDownloaded = _translate.GetTranslation(nameof(AppResources.QuestionnaireWillBeDownloadedMessage), _willBeDownloaded, false);
            _willBeDownloadedWithConflict = _translate.GetTranslation(nameof(AppResources.QuestionnaireWillBeDownloadedConflictsMessage), _willBeDownloadedWithConflict, false);
            _downloadingWait = _translate.GetTranslation(nameof(AppResources.DownloadingQuestionnaireWaitMessage), _downloadingWait, false);
            _errorDownloading = _translate.GetTranslation(nameof(AppResources.QuestionnaireDownloadErrorMessage), _errorDownloading, false);
            _successDownloading = _translate.GetTranslation(nameof(AppResources.QuestionnaireDownloadSuccessMessage), _successDownloading, false);
            _preparingWait = _translate.GetTranslation(nameof(AppResources.PreparingThisQuestionnaireMessage), _preparingWait, false);
            _checkingConflictsWait = _translate.GetTranslation(nameof(AppResources.CheckingForConflictsWaitMessage), _checkingConflictsWait, false);
            _getMyAnswers = _translate.GetTranslation(nameof(AppResources.GetMyAnswers), _getMyAnswers, false);
            _getBlankQuestionnaire = _translate.GetTranslation(nameof(AppResources.GetBlankQuestionnaire), _getBlankQuestionnaire, false);
            _downloadAllProgress = _translate.GetTranslation(nameof(AppResources.DownloadAllProgress), _downloadAllProgress, false);
            _downloadAllFinished = _translate.GetTranslation(nameof(AppResources.DownloadAllFinished), _downloadAllFinished, false);
            _downloadAllFinishedWithErrors = _translate.GetTranslation(nameof(AppResources.DownloadAllFinishedWithErrors), _downloadAllFinishedWithErrors, false);
            _userDownloadOption = _translate.GetTranslation(nameof(AppResources.DownloadUserQuestionnaireOption), _userDownloadOption, false);
            _approved = _translate.GetTranslation(nameof(AppResources.Approved), _approved, false);
            _pending = _translate.GetTranslation(nameof(AppResources.Pending), _pending, false);
            PageTitle = _translate.GetTranslation(nameof(AppResources.DownloadPageTitle), "Download Questionnaires", false);
            // Records one analytics event per construction, named with the translated page title.
            Analytics.TrackEvent(PageTitle);

            _questionnairesService = questionnairesService;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _dialogService = dialogService;
            _supplyChainGroupsRepository = supplyChainGroupsRepository;
            _questionnaireRepository = questionnaireRepository;
            _authentication = authentication;
            _conflictedQuestionnaireRepository = conflictedQuestionnaireRepository;

            ReturnToListing = new Command(GoBack);
            DownloadQuestionnaireCommand = new Command<QuestionnaireCardViewModel>(DownloadQuestionnaire);
            DownloadAllCommand = new Command(DownloadAll);
            // Flips the filter panel; the ShowFilters setter raises the change.
            ToggleFilters = new Command(() => ShowFilters = !ShowFilters);

            AvailableQuestionnaires = new List<QuestionnaireCardViewModel>();
            // Created empty; AvailableQuestionnaires is later replaced, never mutated, when the
            // list loads.
            CancellationTokenSource = new CancellationTokenSource();
        }

        public IList AvailableFilterStatus
        {
            get { return this._availableFilterStatus; }
            set
            {
                this._availableFilterStatus = value;
                this.RaisePropertyChanged(nameof(AvailableFilterStatus));
            }
        }

        public IList AvailableFilterLevels
        {
            get { return this._availableFilterLevels; }
            set
            {
                this._availableFilterLevels = value;
                this.RaisePropertyChanged(nameof(AvailableFilterLevels));
            }
        }

        public IList AvailableFilterAssessments
        {
            get { return this._availableFilterAssessments; }
            set
            {
                this._availableFilterAssessments = value;
                this.RaisePropertyChanged(nameof(AvailableFilterAssessments));
            }
        }

        public IList AvailableFilterCountries
        {
            get { return this._availableFilterCountries; }
            set
            {
                this._availableFilterCountries = value;
                this.RaisePropertyChanged(nameof(AvailableFilterCountries));
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, unlike the
        /// SetProperty-based properties.
        /// </summary>
        public bool ShowFilters
        {
            get { return _showFilters; }
            set
            {
                _showFilters = value;
                RaisePropertyChanged(nameof(ShowFilters));
            }
        }

        public bool ShowDownloadAll
        {
            get { return _showDownloadAll; }
            set { SetProperty(ref _showDownloadAll, value); }
        }

        /// <summary>
        /// Plain auto-property; setting it raises no change notification.
        /// </summary>
        public bool IsDownloading { get; set; }

        /// <summary>
        /// Rebuilds the three filter option lists from the shown cards; on no cards it only hides
        /// Download All and leaves the previous option lists in place.
        /// </summary>
        private void RefreshAvailableFilters()
        {
            if (AvailableQuestionnaires == null || AvailableQuestionnaires.Count == 0)
            {
                ShowDownloadAll = false;
                return;
            }
            else
            {
                ShowDownloadAll = true;
            }

            // Levels are not filtered for blank names, so an empty level name can appear as an
            // option.
            AvailableFilterLevels = AvailableQuestionnaires.Select(q => q.SupplyChainLevelName).Distinct().OrderBy(x => x).ToList();
            AvailableFilterAssessments = AvailableQuestionnaires.Where(q => !string.IsNullOrWhiteSpace(q.AssessmentName)).Select(x => x.AssessmentName).Distinct().OrderBy(x => x).ToList();
            // Countries are sorted with IsMyFacilities true before false and then by name, before
            // Distinct removes repeats.
            AvailableFilterCountries = AvailableQuestionnaires.Where(q => !string.IsNullOrWhiteSpace(q.CountryName))
                .OrderByDescending(q => q.IsMyFacilities).ThenBy(x => x.CountryName).Select(x => x.CountryName).Distinct().ToList();
        }

        /// <summary>
        /// Applies one filter change and narrows the other pickers. Example: set country to X
        /// first; _queryFirst becomes "country", assessment and level are cleared, and cards are
        /// filtered by X. Then set assessment to Y; country X is kept and both filters apply.
        /// Setting country again clears Y and level, because country is the first field. Unknown
        /// field names change no filter but still refresh cards and lists.
        /// </summary>
        public void UpdateFilters(string fieldChanged, string value)
        {
            // Nothing to filter before the list has loaded.
            if (AvailableQuestionnaires == null || AvailableQuestionnaires.Count == 0)
            {
                return;
            }

            if (_queryFirst == null)
            {
                _queryFirst = fieldChanged;
            }

            if (_queryFirst == fieldChanged)
            {
                // clear filters when changing the first filter
                // (if you changed the last filter you are most likely previously filtering the list down to a single record
                // so you would not have anything to change the other filters to)
                if (fieldChanged == "country")
                {
                    this._assessment = this._level = null;
                }
                else if (fieldChanged == "assessment")
                {
                    this._level = this._country = null;
                }
                else if (fieldChanged == "level")
                {
                    this._country = this._assessment = null;
                }
            }

            // The new value is stored after the reset above, so the changed field keeps it even
            // when it was the first field.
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

            // Must run before the option lists below, because they read the freshly filtered
            // AvailableQuestionnaires.
            RefreshCards();

            // Deferred query over the filtered cards, evaluated by Contains below.
            var countries = AvailableQuestionnaires.Where(q => !string.IsNullOrWhiteSpace(q.CountryName)).Select(x => x.CountryName);
            // The changed field's own picker is left alone so the user can still switch to another
            // value of it; each other picker is rebuilt from the filtered cards only when its
            // selection is blank or no longer among them.
            if (fieldChanged != "country")
            {
                if (string.IsNullOrWhiteSpace(_country) || !countries.Contains(_country))
                {
                    AvailableFilterCountries = AvailableQuestionnaires.Where(q => !string.IsNullOrWhiteSpace(q.CountryName))
                        .OrderByDescending(q => q.IsMyFacilities).ThenBy(x => x.CountryName).Select(x => x.CountryName).Distinct().ToList();
                }
            }

            var assessments = AvailableQuestionnaires.Where(q => !string.IsNullOrWhiteSpace(q.AssessmentName)).Select(x => x.AssessmentName);
            if (fieldChanged != "assessment")
            {
                if (string.IsNullOrWhiteSpace(_assessment) || !assessments.Contains(_assessment))
                {
                    AvailableFilterAssessments = AvailableQuestionnaires.Where(q => !string.IsNullOrWhiteSpace(q.AssessmentName)).Select(x => x.AssessmentName).Distinct().OrderBy(x => x).ToList();
                }
            }

            var levels = AvailableQuestionnaires.Where(q => !string.IsNullOrWhiteSpace(q.SupplyChainLevelName)).Select(x => x.SupplyChainLevelName);
            if (fieldChanged != "level")
            {
                if (string.IsNullOrWhiteSpace(_level) || !levels.Contains(_level))
                {
                    // Unlike RefreshAvailableFilters, this level list is not sorted.
                    AvailableFilterLevels = AvailableQuestionnaires.Select(q => q.SupplyChainLevelName).Distinct().ToList();
                }
            }
        }

        /// <summary>
        /// Resets every filter and the first-field marker, so the next change becomes the new first
        /// field; RefreshCards restores the full list before the option lists are rebuilt from it.
        /// </summary>
        public void ClearFilters()
        {
            _queryFirst = _country = _assessment = _level = null;
            RefreshCards();
            RefreshAvailableFilters();
        }

        /// <summary>
        /// Loads the available headers once the page is shown; without internet it only shows a
        /// warning and never sets IsBusy.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //Display cancellable error dialog and return
                await _pageDialogService.DisplayAlertAsync("", _noInternetConnection, _ok);
                return;
            }
            BusyMessage = _gettingQuestionnaires;
            IsBusy = true;
            // Ids of questionnaires already stored locally, used to flag cards as IsDownloaded.
            var downloadedQuestionnaires = new List<string>();

            foreach (Questionnaire q in _questionnaireRepository.Get())
            {
                downloadedQuestionnaires.Add(q.Id);
            }

            var token = CancellationTokenSource.Token;

            try
            {
                // The continuation handles a faulted listing itself, so a service failure shows a
                // message instead of throwing; a token cancelled before the continuation runs
                // makes this await throw, which the catch below silences.
                await _questionnairesService.ListAvailableQuestionnaires(token).ContinueWith(t =>
                {
                    if (t.IsFaulted == false)
                    {
                        // A separate repository instance is used inside the continuation rather
                        // than the injected _supplyChainGroupsRepository.
                        var scgRepo = GetNewInstanceOf<ISupplyChainGroupsRepository>();
                        var transExt = new TranslateExtension();
                        IList<QuestionnaireHeader> questionnaires = t.Result;
                        if (questionnaires != null && questionnaires.Any())
                        {
                            // Store the result unfiltered for later use fby the filters
                            this._questionnaireData = questionnaires;

                            // Add a card for each questionnaire header in the response
                            foreach (var q in questionnaires.OrderBy(q => q.CreationDate).ThenBy(q => q.AssessmentName).ThenBy(q => scgRepo.GetGroupForCode(q.SupplyChainLevel).Order).ThenBy(q => q.LocationName))
                            {
                                // Linear search of the local Ids for each header.
                                var downloaded = downloadedQuestionnaires.Any(i => i == q.Id);

                                // SupplyChainLevelName is the translated group name. When the code
                                // without spaces is longer than two characters, it also gets the code's third
                                // character with spaces removed. For example, code "AB3" gives the
                                // group name followed by " 3", and code "AB" gives the name alone.
                                OriginalDownloadList.Add(new QuestionnaireCardViewModel()
                                {
                                    Id = q.Id,
                                    VersionId = q.VersionId,
                                    AssessmentName = q.AssessmentName,
                                    CountryName = q.CountryName,
                                    LocationName = q.LocationName,
                                    QuestionnaireDate = q.CreationDate,
                                    SupplyChainLevelName = Utils.GetTranslatedSupplyChainGroupName(transExt, scgRepo.GetGroupForCode(q.SupplyChainLevel).Code) + (q.SupplyChainLevel.Replace(" ", "").Length > 2 ? " " + q.SupplyChainLevel.Replace(" ", "")[2] : ""),
                                    SupplyChainLevelCode = q.SupplyChainLevel,
                                    IsDownloaded = downloaded,
                                    IsUploaded = q.IsUploaded,
                                    Description = q.Description,
                                    Status = Utils.GetTranslatedStatus(transExt, q.StatusCode),
                                    IsMyFacilities = q.IsMyFacilities,
                                });
                            }
                        }
                    }
                    else
                    {
                        _dialogService.ShowMessage(_serviceUnavailable, _errorShowingQuestionnaires);
                    }
                }, token);

                // Runs after the continuation has finished; the copy matters because RefreshCards
                // clears AvailableQuestionnaires, which would otherwise empty OriginalDownloadList
                // too.
                if (OriginalDownloadList.Any())
                {
                    AvailableQuestionnaires = new List<QuestionnaireCardViewModel>(OriginalDownloadList);
                    RefreshAvailableFilters();
                }
            }
            catch
            {
                // A manual cancel ends the load quietly; any other exception shows the listing
                // error.
                if (!token.IsCancellationRequested)
                {
                    await _pageDialogService.DisplayAlertAsync(_error, _errorShowingQuestionnaires, _ok);
                }
            }

            // Reached on success, service failure and exception alike.
            IsBusy = false;
        }

        /// <summary>
        /// The leading slash makes Prism navigate absolutely, replacing the navigation stack with
        /// main page, navigation page and listing.
        /// </summary>
        protected async override void GoBack()
        {
            await _navigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing");
        }

        /// <summary>
        /// Downloads one card: checks connectivity, confirms (with the merge warning when a local
        /// copy exists), logs in, asks whose answers to fetch, downloads, stores through
        /// HandleDownload and reports success or error.
        /// </summary>
        async void DownloadQuestionnaire(QuestionnaireCardViewModel card)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //Display cancellable error dialog and return
                await _pageDialogService.DisplayAlertAsync("", _noInternetConnection, _ok);
                return;
            }
            bool error = false;
            if (!await _pageDialogService.DisplayAlertAsync(_confirmation, card.IsDownloaded ? _willBeDownloadedWithConflict : _willBeDownloaded, _ok, _cancel).ConfigureAwait(true))
            {
                return;
            }

            if (!await _authentication.Login())
            {
                //If dialog didn't display because of a connection error don't start downloading and return
                return;
            }

            // Builds the action-sheet options. Example: an uploaded card with users Bo (pending)
            // and Al (approved) gives "Get my answers", "Get blank questionnaire", then Al's and
            // Bo's entries, users sorted by full name. A card that is neither uploaded nor has
            // users gets no options, and the download goes ahead without asking.
            var getUploadedAnswersOptions = new List<string>();

            if (card.IsUploaded)
            {
                getUploadedAnswersOptions.Add(_getMyAnswers);
            }

            var users = _questionnaireData.FirstOrDefault(q => q.Id == card.Id).Users;
            if (users?.Any() ?? false)
            {
                getUploadedAnswersOptions.Add(_getBlankQuestionnaire);

                foreach (var user in users.OrderBy(u => u.UserFullName))
                {
                    var status = user.Status == QuestionnaireHeaderUserState.Approved ? _approved : _pending;
                    getUploadedAnswersOptions.Add(string.Format(_userDownloadOption, status, user.UserFullName, user.UploadDate));
                }
            }
            else if (card.IsUploaded)
            {
                getUploadedAnswersOptions.Add(_getBlankQuestionnaire);
            }

            // Three outcomes: "my answers" sets getUploadedAnswers, "blank" keeps both defaults,
            // and a user entry sets otherUser to that user's Id.
            var getUploadedAnswers = false;
            string getUploadedAnswersDecision = "";

            string otherUser = "";

            if (getUploadedAnswersOptions.Any())
            {
                getUploadedAnswersDecision = await _pageDialogService.DisplayActionSheetAsync($"{card.AssessmentName} - {card.LocationName}", _cancel, null, getUploadedAnswersOptions.ToArray());
                // A dismissed sheet returns null or blank and is treated like Cancel.
                if (string.IsNullOrWhiteSpace(getUploadedAnswersDecision) || getUploadedAnswersDecision == _cancel)
                {
                    return;
                }

                if (getUploadedAnswersDecision == _getMyAnswers)
                {
                    getUploadedAnswers = true;
                }

                // Maps the chosen text back to a user by rebuilding each user's option string;
                // when two users produce the same text, the first one wins.
                if (getUploadedAnswersDecision != _getMyAnswers && getUploadedAnswersDecision != _getBlankQuestionnaire)
                {
                    otherUser = users.FirstOrDefault(u =>
                    {
                        var status = u.Status == QuestionnaireHeaderUserState.Approved ? _approved : _pending;
                        return string.Format(_userDownloadOption, status, u.UserFullName, u.UploadDate) == getUploadedAnswersDecision;
                    }).UserId.ToString();
                }
            }

            BusyMessage = string.Format(_downloadingWait, $"{card.AssessmentName} - {card.LocationName}");
            IsBusy = true;
            IsDownloading = true;

            var token = CancellationTokenSource.Token;

            try
            {
                // ContinueWith with an async lambda yields a Task of Task; Unwrap makes this await
                // also wait for HandleDownload. A faulted download sets error instead of throwing,
                // while exceptions from HandleDownload reach the catch below through Unwrap.
                await _questionnairesService.DownloadQuestionnaire(card.Id, card.VersionId, getUploadedAnswers, otherUser, token).ContinueWith(async t =>
                {
                    if (t.IsFaulted == false)
                    {
                        await HandleDownload(card, t.Result, true, token);
                    }
                    else
                    {
                        error = true;
                    }
                }, token).Unwrap();
            }
            catch
            {
                //If this was a manual cancel then don't show error
                if (token.IsCancellationRequested)
                {
                    return;
                }
                error = true;
            }

            // Cleared before the cancellation check so it is reset on both paths.
            IsDownloading = false;

            //If this was a manual cancel we don't need to show error or success, we just reload the list
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Busy state ends only for a finished download, before the result dialog is shown.
            IsBusy = false;

            if (error)
            {
                await _pageDialogService.DisplayAlertAsync(_error, string.Format(_errorDownloading, $"{card.AssessmentName} - {card.LocationName}"), _ok).ConfigureAwait(true);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(_success, string.Format(_successDownloading, $"{card.AssessmentName} - {card.LocationName}"), _ok).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Downloads every currently shown (filtered) card in turn, asking the same whose-answers
        /// question per card, and ends with one summary of successful and failed titles.
        /// </summary>
        async void DownloadAll()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //Display cancellable error dialog and return
                await _pageDialogService.DisplayAlertAsync("", _noInternetConnection, _ok);
                return;
            }
            bool error = false;

            if (!await _pageDialogService.DisplayAlertAsync(_confirmation, _willDownloadAll, _ok, _cancel).ConfigureAwait(true))
            {
                return;
            }

            if (!await _authentication.Login())
            {
                //If dialog didn't display because of a connection error don't start downloading and return
                return;
            }

            int current = 0;

            var downloaded = new List<string>();
            var failed = new List<string>();

            IsBusy = true;

            var token = CancellationTokenSource.Token;

            foreach (var card in AvailableQuestionnaires)
            {
                // Reset per card so one failure does not mark the following cards as failed.
                error = false;

                current++;

                // Batch progress, e.g. "Downloading 3 of 10: A - B"; HandleDownload is called with
                // progress messages off so this text stays visible.
                BusyMessage = string.Format(_downloadAllProgress, current, AvailableQuestionnaires.Count, $"{card.AssessmentName} - {card.LocationName}");

                var getUploadedAnswersOptions = new List<string>();

                if (card.IsUploaded)
                {
                    getUploadedAnswersOptions.Add(_getMyAnswers);
                }

                var users = _questionnaireData.FirstOrDefault(q => q.Id == card.Id).Users;
                if (users?.Any() ?? false)
                {
                    getUploadedAnswersOptions.Add(_getBlankQuestionnaire);

                    foreach (var user in users.OrderBy(u => u.UserFullName))
                    {
                        var status = user.Status == QuestionnaireHeaderUserState.Approved ? _approved : _pending;
                        getUploadedAnswersOptions.Add(string.Format(_userDownloadOption, status, user.UserFullName, user.UploadDate));
                    }
                }
                else if (card.IsUploaded)
                {
                    getUploadedAnswersOptions.Add(_getBlankQuestionnaire);
                }

                var getUploadedAnswers = false;

                string otherUser = "";

                if (getUploadedAnswersOptions.Any())
                {
                    string getUploadedAnswersDecision = "";
                    getUploadedAnswersDecision = await _pageDialogService.DisplayActionSheetAsync($"{card.AssessmentName} - {card.LocationName}", _cancel, null, getUploadedAnswersOptions.ToArray());
                    if (string.IsNullOrWhiteSpace(getUploadedAnswersDecision) || getUploadedAnswersDecision == _cancel)
                    {
                        // Cancelling any card's sheet ends the whole batch without a summary;
                        // cards already processed stay stored.
                        IsBusy = false;
                        return;
                    }

                    if (getUploadedAnswersDecision == _getMyAnswers)
                    {
                        getUploadedAnswers = true;
                    }

                    if (getUploadedAnswersDecision != _getMyAnswers && getUploadedAnswersDecision != _getBlankQuestionnaire)
                    {
                        otherUser = users.FirstOrDefault(u =>
                        {
                            var status = u.Status == QuestionnaireHeaderUserState.Approved ? _approved : _pending;
                            return string.Format(_userDownloadOption, status, u.UserFullName, u.UploadDate) == getUploadedAnswersDecision;
                        }).UserId.ToString();
                    }
                }

                IsDownloading = true;

                try
                {
                    // Awaited directly rather than through ContinueWith; a null result counts as a
                    // failure.
                    var questionnaire = await _questionnairesService.DownloadQuestionnaire(card.Id, card.VersionId, getUploadedAnswers, otherUser, token);

                    if (questionnaire != null)
                    {
                        await HandleDownload(card, questionnaire, false, token);
                    }
                    else
                    {
                        error = true;
                    }
                }
                catch
                {
                    //If this was a manual cancel then don't show error
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    error = true;
                }

                // Titles, not cards, are collected, and they feed the summary text.
                if (error)
                {
                    failed.Add($"{card.AssessmentName} - {card.LocationName}");
                }
                else
                {
                    downloaded.Add($"{card.AssessmentName} - {card.LocationName}");
                }

                IsDownloading = false;
            }

            IsBusy = false;

            BusyMessage = null;

            // With failures, both lists are shown under the error title, e.g. "8 of 10 ...
            // downloaded" followed by the failed titles. The total is the shown card count. With
            // no failures and nothing downloaded (no cards), no dialog appears.
            if (failed.Any())
            {
                var success = downloaded.Any() ? string.Join("\r\n", downloaded) : "";
                var errorMessage = string.Format(_downloadAllFinishedWithErrors, downloaded.Count, AvailableQuestionnaires.Count, success, string.Join("\r\n", failed));
                await _pageDialogService.DisplayAlertAsync(_error, errorMessage, _ok);
            }
            else
            {
                if (downloaded.Any())
                {
                    var successfulMessage = string.Format(_downloadAllFinished, downloaded.Count, AvailableQuestionnaires.Count) + string.Join("\r\n", downloaded);
                    await _pageDialogService.DisplayAlertAsync(_success, successfulMessage, _ok);
                }
            }
        }

        /// <summary>
        /// Final step for both new and merged questionnaires: the service prepares the object, then
        /// storing and flagging the card run on the main thread.
        /// </summary>
        private async Task PrepareQuestionnaireAsync(QuestionnaireCardViewModel card, Questionnaire questionnaire, CancellationToken cancellationToken = default)
        {
            // Preparation is awaited until it finishes. A cancelled token makes the await throw
            // instead of returning.
            await _questionnairesService.PrepareQuestionnaireAsync(questionnaire, cancellationToken);

            // The Add and the IsDownloaded flag are queued for the main thread, where the bound
            // cards live. Completion of this task therefore does not mean the
            // questionnaire is stored yet.
            Device.BeginInvokeOnMainThread(() =>
            {
                _questionnaireRepository.Add(questionnaire);
                card.IsDownloaded = true;

                // Assigns the list to itself through SetProperty after the card flag changes.
                SetProperty(ref _availableQuestionnaires, AvailableQuestionnaires);
            });
        }

        /// <summary>
        /// Stores a downloaded questionnaire. Without a local copy, it is stamped and stored. With
        /// one, the download is prepared and checked for conflicts: on conflicts it goes only to
        /// the conflicted repository, and the card and local copy are untouched. Otherwise its
        /// comments, resources and repeated sections are merged into the local copy, which is then
        /// re-stored. showProgressMessages is false for batch downloads.
        /// </summary>
        private async Task HandleDownload(QuestionnaireCardViewModel card, Questionnaire questionnaire, bool showProgressMessages = true, CancellationToken cancellationToken = default)
        {
            if (card.IsDownloaded)
            {
                //If this questionnaire has been downloaded before we need to check for conflicts
                if (showProgressMessages)
                {
                    // BusyMessage is set through the main thread because this method can run
                    // inside a ContinueWith continuation.
                    Device.BeginInvokeOnMainThread(() => { BusyMessage = string.Format(_checkingConflictsWait, $"{card.AssessmentName} - {card.LocationName}"); });
                }

                // The download is prepared here before the conflict check, and the
                // PrepareQuestionnaireAsync call further down prepares the local copy, not this
                // one.
                await _questionnairesService.PrepareQuestionnaireAsync(questionnaire, cancellationToken);
                if (_questionnairesService.CheckForConflicts(questionnaire))
                {
                    // Queued on the main thread; this await does not wait for the store to
                    // complete.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //If we found conflicts we just store it in the conflicted table
                        var existingConflicted = _conflictedQuestionnaireRepository.Get(card.Id, card.VersionId);
                        // Only one conflicted copy is kept per Id and version, so an earlier one
                        // is deleted before the new one is added.
                        if (existingConflicted != null)
                        {
                            //Remove existing conflicted version first
                            _conflictedQuestionnaireRepository.Delete(existingConflicted);
                        }

                        _conflictedQuestionnaireRepository.Add(questionnaire);
                    });
                }
                else
                {
                    if (showProgressMessages)
                    {
                        Device.BeginInvokeOnMainThread(() => { BusyMessage = string.Format(_preparingWait, $"{card.AssessmentName} - {card.LocationName}"); });
                    }
                    //If no conflicts found we merge comment/resources
                    var questionnaireRepo = GetNewInstanceOf<IQuestionnaireRepository>();
                    // A separate repository instance whose local copy receives the merged data.
                    var q = questionnaireRepo.Get(card.Id);

                    _questionnairesService.MergeCommentsAndResources(q, questionnaire);

                    _questionnairesService.MergeRepeatedSections(q.Sections, questionnaire.Sections);

                    // The local copy is changed inside its Realm's write transaction, which Realm
                    // requires for changing managed objects.
                    q.Realm.Write(() =>
                    {
                        q.DownloadDate = DateTimeOffset.Now;
                    });

                    //And replace the old one with the newly downloaded one
                    await PrepareQuestionnaireAsync(card, q, cancellationToken);
                    // Queued after the Add that PrepareQuestionnaireAsync queued, so the main
                    // thread runs the store before this repository is disposed.
                    Device.BeginInvokeOnMainThread(() => questionnaireRepo.Dispose());
                }
            }
            else
            {
                if (showProgressMessages)
                {
                    Device.BeginInvokeOnMainThread(() => { BusyMessage = string.Format(_preparingWait, $"{card.AssessmentName} - {card.LocationName}"); });
                }

                // Set directly on the downloaded object, unlike the merge branch, which writes
                // inside q.Realm.Write.
                questionnaire.DownloadDate = DateTimeOffset.Now;
                await PrepareQuestionnaireAsync(card, questionnaire, cancellationToken);
            }
        }

        /// <summary>
        /// Rebuilds the shown cards from OriginalDownloadList using exact, case-sensitive matches
        /// on level, assessment and country; a blank filter is skipped. Example: level "L 3" with
        /// no other filter keeps only cards whose SupplyChainLevelName is exactly "L 3".
        /// </summary>
        private void RefreshCards()
        {
            // The query is deferred and reads the filter fields only when enumerated in the sort
            // below.
            IEnumerable<QuestionnaireCardViewModel> cards = OriginalDownloadList.Select(c => c);

            if (!string.IsNullOrWhiteSpace(_level))
            {
                cards = cards.Where(x => _level.Equals(x.SupplyChainLevelName));
            }

            if (!string.IsNullOrWhiteSpace(_assessment))
            {
                cards = cards.Where(x => _assessment.Equals(x.AssessmentName));
            }

            if (!string.IsNullOrWhiteSpace(_country))
            {
                cards = cards.Where(x => _country.Equals(x.CountryName));
            }

            // Clearing is harmless to the deferred query because it reads OriginalDownloadList,
            // not this list.
            AvailableQuestionnaires.Clear();
            var scgRepo = GetNewInstanceOf<ISupplyChainGroupsRepository>();
            var transExt = new TranslateExtension();
            // A new list is assigned so SetProperty sees a different reference and notifies the
            // view; the sort matches the order used in OnNavigatedTo.
            AvailableQuestionnaires = new List<QuestionnaireCardViewModel>(cards.OrderBy(c => c.QuestionnaireDate).ThenBy(c => c.AssessmentName).ThenBy(c => _supplyChainGroupsRepository.GetGroupForCode(c.SupplyChainLevelCode).Order).ThenBy(c => c.LocationName));
            scgRepo.Dispose();
            transExt.Dispose();
        }
    }
}
