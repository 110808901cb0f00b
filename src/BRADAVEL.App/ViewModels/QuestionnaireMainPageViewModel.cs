/*
 * View model for the questionnaire menu page. It loads a questionnaire when the page is navigated
 * to, builds a menu of its top-level sections and tracks which entry is highlighted: the cover
 * page, the section list or one section. Every command that leaves the page first asks for
 * confirmation while unsaved changes are flagged, and one command toggles the questionnaire
 * between Complete and In Progress. Other pages talk to it through MessagingCenter subscriptions
 * set up in the constructor, which update section progress, move the highlight, request
 * navigation, set the unsaved-changes flag and release or reopen the database around compaction.
 * OnNavigatedTo must run before any command, because the commands read the Questionnaire and the
 * IDs it sets.
 */
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public class QuestionnaireMainPageViewModel : BasePageViewModel
    {
        #region Private Members
        private readonly IPageDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Not readonly because the "hasCompacted" handler replaces it with a fresh instance after
        /// the database has been compacted.
        /// </summary>
        private IQuestionnaireRepository _questionnaireRepo;
        private string _assessmentName;
        private bool _showRequirementsButton;
        private bool _isCoverPageSelected;
        private bool _isSectionsPageSelected;
        private string _markCompleteText;
        /// <summary>
        /// Icon for the highlighted menu entry. ChangeSectionSelection clears every section to the
        /// unselected icon before it sets this one, so at most one section carries it after that
        /// call.
        /// </summary>
        private readonly string _selectedMenuIcon = FontAwesome.FACircle;
        private readonly string _unselectedMenuIcon = FontAwesome.FACircleO;
        /// <summary>
        /// These English defaults are passed as the second argument of GetTranslation in the
        /// constructor, and the results overwrite them.
        /// </summary>
        private string _ok = "Ok";
        private string _cancel = "Cancel";
        private string _confirmation = "Confirmation";
        private string _back = "Back";
        private string _error = "Error";
        private string _hasUnansweredQs = "This questionnaire has unanswered questions.";
        private string _willBeSetComplete = "This questionnaire will be set as Complete. Confirm?";
        private string _wasSetComplete = "This questionnaire has been set to Complete.";
        private string _questionnaireWasSetInProgress = "This questionnaire has been set to in progress.";
        private string _questionnaireWillBeSetInProgress = "This questionnaire will be unmark as Complete. Confirm?";
        private string _warning = "Warning";
        private string _leavePage = "Leave page? Any unsaved work will be lost";
        /// <summary>
        /// Set by the "hasChanges" message. While it is true, each navigation command shows the
        /// leave-page warning first, and it is reset to false as soon as the user confirms or no
        /// prompt was needed.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// Used for every text lookup. The "willCompact" handler disposes it and "hasCompacted"
        /// creates a new one.
        /// </summary>
        private TranslateExtension _translate;

        #endregion

        public INavigationService NavigationService { get; }
        public ICommand CompleteQuestionnaireCommand { get; set; }
        public ICommand GoToDashBoardCommand { get; set; }
        public ICommand GoToRequirementsCommand { get; set; }
        public ICommand GoToAttachmentsCommand { get; set; }
        public ICommand GoToCommentsCommand { get; set; }
        public ICommand GoToFlagsCommand { get; set; }
        /// <summary>
        /// Read from the "qid" and "qvid" navigation parameters and passed on in every outgoing
        /// navigation.
        /// </summary>
        public string QuestionnaireId { get; private set; }
        public string QuestionnaireVersionId { get; private set; }
        /// <summary>
        /// Optional "sid"/"svid" parameters that choose which section entry starts highlighted in
        /// PopulateSectionList.
        /// </summary>
        private string SectionId { get; set; }
        private string SectionVersionId { get; set; }
        /// <summary>
        /// Loaded in OnNavigatedTo, reloaded by "hasCompacted" and read by the completion toggle
        /// and every navigation command.
        /// </summary>
        private Questionnaire Questionnaire { get; set; }

        #region Bindable Properties

        public string AssessmentName { get => _assessmentName; set => SetProperty(ref _assessmentName, value); }
        public bool ShowRequirementsButton { get => _showRequirementsButton; set => SetProperty(ref _showRequirementsButton, value); }
        /// <summary>
        /// Together with each section's MenuIcon, these two flags decide which menu entry looks
        /// selected. Every handler that changes them clears the section icons at the same time.
        /// </summary>
        public bool IsCoverPageSelected { get => _isCoverPageSelected; set => SetProperty(ref _isCoverPageSelected, value); }
        public bool IsSectionsPageSelected { get => _isSectionsPageSelected; set => SetProperty(ref _isSectionsPageSelected, value); }
        public string MarkCompleteText { get => _markCompleteText; set => SetProperty(ref _markCompleteText, value); }
        /// <summary>
        /// Holds only top-level sections. The "UpdateSectionList" handler replaces the whole
        /// collection through this setter.
        /// </summary>
        public ObservableCollection<SectionViewModel> SectionList { get; set; }

        #endregion

        #region Commands

        public DelegateCommand<string> NavigateCommand { get; }
        public DelegateCommand<SectionViewModel> NavigateSectionCommand { get; }

        #endregion

        #region Constructor
        public QuestionnaireMainPageViewModel(INavigationService navigationService
                                            , IEventAggregator eventAggregator
                                            , IQuestionnaireRepository questionnaireRepo
                                            , IPageDialogService dialogService)
        {
            NavigationService = navigationService;
            _eventAggregator = eventAggregator;
            _questionnaireRepo = questionnaireRepo;
            _dialogService = dialogService;

            // A single TranslateExtension instance serves all lookups, here and in
            // PopulateSectionList and CompleteQuestionnaire.
            _translate = new TranslateExtension();

            _ok = _translate.GetTranslation("OK", _ok);
            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _error = _translate.GetTranslation("Error", _error);
            _back = _translate.GetTranslation("Back", _back);
            _confirmation = _translate.GetTranslation("Confirmation", _confirmation);
            _hasUnansweredQs = _translate.GetTranslation("QuestionnaireHasUnansweredQuestionsMessage", _hasUnansweredQs);
            _willBeSetComplete = _translate.GetTranslation("QuestionnaireWillBeSetToCompleteMessage", _willBeSetComplete);
            _wasSetComplete = _translate.GetTranslation("QuestionnaireWasSetToCompleteMessage", _wasSetComplete);
            _questionnaireWillBeSetInProgress = _translate.GetTranslation("QuestionnaireWillBeSetToInProgressMessage", _questionnaireWillBeSetInProgress);
            _questionnaireWasSetInProgress = _translate.GetTranslation("QuestionnaireWasSetToInProgressMessage", _questionnaireWasSetInProgress);

            _warning = _translate.GetTranslation("Warning", _warning);
            _leavePage = _translate.GetTranslation("LeaveQuestionnairePageMessage", _leavePage);

            PageTitle = "MainPage";
            SectionList = new ObservableCollection<SectionViewModel>();

            // NavigateCommand takes a command-name string that OnNavigateCommandExecuted maps to a
            // page. NavigateSectionCommand takes the tapped section entry.
            NavigateCommand = new DelegateCommand<string>(OnNavigateCommandExecuted);
            NavigateSectionCommand = new DelegateCommand<SectionViewModel>(OnNavigateSectionCommandExecuted);
            CompleteQuestionnaireCommand = new Command(CompleteQuestionnaire);
            GoToDashBoardCommand = new Command(ShowDashBoard);
            GoToRequirementsCommand = new Command(ShowRequirements);
            GoToAttachmentsCommand = new Command(ShowAttachments);
            GoToCommentsCommand = new Command(ShowComments);
            GoToFlagsCommand = new Command(ShowFlags);

            // Finds the entry with the same Id and VersionId as the incoming section, copies its
            // completion percentage and recomputes applicability. An entry that is not found, or
            // any other failure, ends in the catch block and is logged there instead of being
            // thrown.
            MessagingCenter.Subscribe<QuestionnaireSection>(this, "UpdateSectionList", (s) =>
            {
                try
                {
                    // ToList copies the references, not the items, so the matched SectionViewModel
                    // is the same object that sits in the current collection.
                    var list = SectionList.ToList();
                    var sectionViewModel = list.Find(st => st.Id == s.Id && st.VersionId == s.VersionId);
                    sectionViewModel.CompletionPercentage = s.CompletionPercentage;
                    sectionViewModel.IsApplicable = Utils.CheckSectionApplicability(Questionnaire, s);
                    SectionList = new ObservableCollection<SectionViewModel>(list);
                }
                catch (Exception exception)
                {
                    // Only the stack trace is attached to the log, not the exception message.
                    ErrorAttachmentLog.AttachmentWithText("QuestionnaireMainPageViewModel", "Error when updating section list: " + exception.StackTrace);
                }
            });

            // Other pages move the highlight through the same method the section command uses.
            MessagingCenter.Subscribe<SectionViewModel>(this, "updateSectionIcon", ChangeSectionSelection);

            // Highlights the cover page and clears every section icon, so only one kind of entry
            // looks selected.
            MessagingCenter.Subscribe<object>(this, "SelectCoverPage", o =>
            {
                IsCoverPageSelected = true;
                IsSectionsPageSelected = false;
                SectionList?.ForEach(s => s.MenuIcon = _unselectedMenuIcon);
            });

            MessagingCenter.Subscribe<object>(this, "SelectSectionsPage", o =>
            {
                IsCoverPageSelected = false;
                IsSectionsPageSelected = true;
                SectionList?.ForEach(s => s.MenuIcon = _unselectedMenuIcon);
            });

            // Lets other view models navigate through this page's navigation service. The tuple
            // carries the target Uri and its parameters, and the handler uses the
            // navigationService constructor argument.
            MessagingCenter.Subscribe<Tuple<Uri, NavigationParameters>>(this, "NavigateTo", async t =>
            {
                await navigationService.NavigateAsync(t.Item1, t.Item2);
            });

            MessagingCenter.Subscribe<object>(this, "UpdatePercentages", UpdatePercentages);

            // The payload is a string: only the exact text "True" sets the flag, and any other
            // value clears it.
            MessagingCenter.Subscribe<string>(this, "hasChanges", b =>
            {
                _hasChanges = b == "True";
            });

            // Before compaction, releases the repository, the questionnaire's Realm and the
            // translator, in that order. The "hasCompacted" handler below reopens them.
            MessagingCenter.Subscribe<QuestionnairePageViewModel>(this, "willCompact", o =>
            {
                _questionnaireRepo.Dispose();
                Questionnaire?.Realm.Dispose();
                _translate.Dispose();
            });

            MessagingCenter.Subscribe<QuestionnairePageViewModel>(this, "hasCompacted", o =>
            {
                // Reopens through GetNewInstanceOf and reloads the questionnaire by
                // QuestionnaireId alone, without the version ID that OnNavigatedTo uses.
                _questionnaireRepo = GetNewInstanceOf<IQuestionnaireRepository>();
                Questionnaire = _questionnaireRepo.Get(QuestionnaireId);
                _translate = new TranslateExtension();
            });


        }


        #endregion

        public override void OnNavigatedTo(
              INavigationParameters parameters)
        {
            // "qid" and "qvid" are converted with no null check, while "sid" and "svid" use ?. and
            // may be null.
            QuestionnaireId = parameters["qid"].ToString();
            QuestionnaireVersionId = parameters["qvid"].ToString();
            SectionId = parameters["sid"]?.ToString();
            SectionVersionId = parameters["svid"]?.ToString();
            Questionnaire = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);
            // Builds the header from the location and the translated supply-chain code. For
            // example, location "North Farm" with a code translated as "Supplier" gives "North
            // Farm (Supplier)".
            AssessmentName = Questionnaire.LocationName + " (" + Utils.GetTranslatedSupplyChainGroupCode(_translate, Questionnaire.SupplyChainLevel) + ")";
            ShowRequirementsButton = Questionnaire.Requirements.Count > 0;

            // Chooses the highlight in three cases. If a "q" object or a section ID was passed and
            // IsSectionList is absent or "False", nothing page-level is highlighted, because a
            // section is shown. If IsSectionList is "True", the section list is highlighted.
            // Otherwise the cover page is highlighted. For example, qid, qvid and sid with no
            // IsSectionList takes the first branch.
            if ((parameters["q"] != null || !string.IsNullOrWhiteSpace(SectionId)) &&
                (parameters["IsSectionList"] == null || (parameters["IsSectionList"])?.ToString() == "False"))
            {
                IsCoverPageSelected = false;
                IsSectionsPageSelected = false;
            }
            else if (!string.IsNullOrEmpty(parameters["IsSectionList"]?.ToString()) && parameters["IsSectionList"].ToString() == "True")
            {
                IsCoverPageSelected = false;
                IsSectionsPageSelected = true;
            }
            else
            {
                IsCoverPageSelected = true;
                IsSectionsPageSelected = false;
            }

            // Fills the menu only on the first arrival, because PopulateSectionList returns early
            // once SectionList has entries.
            PopulateSectionList();
        }

        /// <summary>
        /// Maps three command names to pages. Any other string still clears _hasChanges after the
        /// prompt but navigates nowhere. The confirm dialog is skipped when there are no changes,
        /// and otherwise the user must pick OK.
        /// </summary>
        private async void OnNavigateCommandExecuted(string path)
        {
            var ok = !_hasChanges || (await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel) == true);
            if (ok)
            {
                _hasChanges = false;
                if (path == "CloseQuestionnaireCommand")
                {
                    // An absolute URI, so the navigation stack is rebuilt from MainPage down to
                    // the card listing.
                    await NavigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing").ConfigureAwait(true);
                }
                else if (path == "GotoCoverPageCommand")
                {
                    await NavigationService.NavigateAsync(new Uri("/NavigationPage/QuestionnaireCoverPage", UriKind.Relative)
                        , new NavigationParameters($"qid={QuestionnaireId}&qvid={QuestionnaireVersionId}")).ConfigureAwait(true);
                }
                else if (path == "GotoSectionListPageCommand")
                {
                    // IsSectionList=True makes OnNavigatedTo take its section-list branch on the
                    // target page.
                    await NavigationService.NavigateAsync(new Uri("/NavigationPage/QuestionnaireSectionListPage", UriKind.Relative)
                        , new NavigationParameters($"qid={QuestionnaireId}&qvid={QuestionnaireVersionId}&IsSectionList=True")).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Opens the dashboard with the questionnaire object and both IDs, after the same
        /// unsaved-changes prompt and with all section icons cleared.
        /// </summary>
        private async void ShowDashBoard()
        {
            var ok = !_hasChanges || (await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel) == true);
            if (ok)
            {
                _hasChanges = false;
                var parameters = new NavigationParameters
                {
                    { "q", Questionnaire },
                    { "qid", QuestionnaireId },
                    { "qvid", QuestionnaireVersionId }
                };
                SectionList.ForEach(s => s.MenuIcon = _unselectedMenuIcon);

                await NavigationService.NavigateAsync(new Uri("/NavigationPage/DashboardMainPage", UriKind.Relative)
                    , parameters);
            }
        }

        /// <summary>
        /// Same prompt, parameters and icon clearing as ShowDashBoard, but the target is the
        /// criteria page.
        /// </summary>
        private async void ShowRequirements()
        {
            var ok = !_hasChanges || (await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel) == true);
            if (ok)
            {
                _hasChanges = false;
                var parameters = new NavigationParameters
                {
                    { "q", Questionnaire },
                    { "qid", QuestionnaireId },
                    { "qvid", QuestionnaireVersionId },
                };
                SectionList.ForEach(s => s.MenuIcon = _unselectedMenuIcon);

                await NavigationService.NavigateAsync(new Uri("/NavigationPage/CriteriaPage", UriKind.Relative)
                    , parameters);
            }
        }

        /// <summary>
        /// Same pattern as ShowDashBoard, targeting the attachments page.
        /// </summary>
        private async void ShowAttachments()
        {
            var ok = !_hasChanges || (await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel) == true);
            if (ok)
            {
                _hasChanges = false;
                var parameters = new NavigationParameters
                {
                    { "q", Questionnaire },
                    { "qid", QuestionnaireId },
                    { "qvid", QuestionnaireVersionId },
                };
                SectionList.ForEach(s => s.MenuIcon = _unselectedMenuIcon);

                await NavigationService.NavigateAsync(new Uri("/NavigationPage/QuestionnaireAttachmentsPage", UriKind.Relative)
                    , parameters);
            }
        }

        /// <summary>
        /// Same pattern as ShowDashBoard, targeting the comments page.
        /// </summary>
        private async void ShowComments()
        {
            var ok = !_hasChanges || (await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel) == true);
            if (ok)
            {
                _hasChanges = false;
                var parameters = new NavigationParameters
                {
                    { "q", Questionnaire },
                    { "qid", QuestionnaireId },
                    { "qvid", QuestionnaireVersionId },
                };
                SectionList.ForEach(s => s.MenuIcon = _unselectedMenuIcon);

                await NavigationService.NavigateAsync(new Uri("/NavigationPage/QuestionnaireCommentsPage", UriKind.Relative)
                    , parameters);
            }
        }

        /// <summary>
        /// Same pattern as ShowDashBoard, targeting the flags page.
        /// </summary>
        private async void ShowFlags()
        {
            var ok = !_hasChanges || (await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel) == true);
            if (ok)
            {
                _hasChanges = false;
                var parameters = new NavigationParameters
                {
                    { "q", Questionnaire },
                    { "qid", QuestionnaireId },
                    { "qvid", QuestionnaireVersionId },
                };
                SectionList.ForEach(s => s.MenuIcon = _unselectedMenuIcon);

                await NavigationService.NavigateAsync(new Uri("/NavigationPage/QuestionnaireFlagsPage", UriKind.Relative)
                    , parameters);
            }
        }

        /// <summary>
        /// A section with no children opens its questions directly on QuestionnairePage. Any other
        /// section opens SectionCoverPage, with psid/psvid set to the section itself. For a
        /// childless section, psid and psvid are sent as empty strings.
        /// </summary>
        private async void OnNavigateSectionCommandExecuted(SectionViewModel model)
        {
            var ok = !_hasChanges || (await _dialogService.DisplayAlertAsync(_warning, _leavePage, _ok, _cancel) == true);
            if (ok)
            {
                _hasChanges = false;
                string path = null;
                var parentId = string.Empty;
                var parentVersionId = string.Empty;
                if (model.IsChildless)
                {
                    path = "QuestionnairePage";
                }
                else
                {
                    path = "SectionCoverPage";
                    parentId = model.Id;
                    parentVersionId = model.VersionId;
                }

                // Moves the highlight to the tapped entry before navigating, so the menu is
                // correct even if the target page does not send "updateSectionIcon".
                ChangeSectionSelection(model);

                await NavigationService.NavigateAsync(new Uri($"/NavigationPage/{path}", UriKind.Relative),
                    new NavigationParameters($"qid={QuestionnaireId}&qvid={QuestionnaireVersionId}" +
                                             $"&sid={model.Id}&svid={model.VersionId}&psid={parentId}&psvid={parentVersionId}"));
            }
        }

        /// <summary>
        /// Runs once per view model. Because of the early return, the MarkCompleteText assignment
        /// below runs only on the first fill, and CompleteQuestionnaire keeps that label current
        /// afterwards.
        /// </summary>
        private void PopulateSectionList()
        {
            if (SectionList.Any())
            {
                return;
            }

            // Top level means no parent and not a repeatable-section child copy. Entries are added
            // in DisplayOrder.
            foreach (var s in Questionnaire.Sections.Where(sc => sc.RepeatableSectionChildId == null && sc.ParentId == null).OrderBy(sc => sc.DisplayOrder))
            {
                // An entry is highlighted when it is the requested section or the direct parent of
                // it. For example, sid pointing at child C whose ParentId is P highlights P. Only
                // one level of nesting is checked.
                bool isSectionSelected =
                    (s.Id == SectionId && s.VersionId == SectionVersionId) ||
                        Questionnaire.Sections.Any(sc => sc.Id == SectionId && sc.VersionId == SectionVersionId &&
                            sc.ParentId == s.Id && sc.ParentVersionId == s.VersionId);

                // Repeatable sections never count as childless, so they always go through
                // SectionCoverPage even if they have no child sections.
                bool isSectionChildless = !s.IsRepeatable && !Questionnaire.Sections.Any(sc => sc.ParentId == s.Id && sc.ParentVersionId == s.VersionId);

                var isApplicable = Utils.CheckSectionApplicability(Questionnaire, s);

                SectionList.Add(
                    new SectionViewModel
                    {
                        Id = s.Id,
                        VersionId = s.VersionId,
                        Code = s.Code,
                        Title = s.Title,
                        Guidance = s.Guidance,
                        MenuIcon = isSectionSelected ? _selectedMenuIcon : _unselectedMenuIcon,
                        CompletionPercentage = s.CompletionPercentage,
                        IsChildless = isSectionChildless,
                        IsSectionRepeatable = s.IsRepeatable,
                        IsApplicable = isApplicable
                    });
            }

            // The button label offers the opposite of the current status: "Unmark" when the
            // questionnaire is already Complete.
            if (Questionnaire.StatusCode == QuestionnaireStatus.Complete.Code)
            {
                MarkCompleteText = _translate.GetTranslation("UnMarkAsComplete", "Unmark as Complete");
            }
            else
            {
                MarkCompleteText = _translate.GetTranslation("MarkAsComplete", "Mark as Complete");
            }

            // Raises the notification again even when SetProperty saw no change of value.
            RaisePropertyChanged("MarkCompleteText");
        }

        /// <summary>
        /// Toggles the status in whichever direction applies. Cancelling either confirmation
        /// returns without any change. After OK, the status is written inside a Realm transaction,
        /// a result dialog is shown, the label flips and "UpdateQuestionnaireStatus" is broadcast
        /// to other pages.
        /// </summary>
        private async void CompleteQuestionnaire()
        {
            if (Questionnaire.StatusCode == QuestionnaireStatus.Complete.Code)
            {
                var resultInProgress =
                            await _dialogService.DisplayAlertAsync(_confirmation,
                              _questionnaireWillBeSetInProgress, _ok, _cancel)
                          .ConfigureAwait(true);

                if (resultInProgress != true)
                {
                    return;
                }

                // Realm objects may only be changed inside Write, so the status update is wrapped
                // in this transaction.
                Questionnaire.Realm.Write(
                    () =>
                    {
                        Questionnaire.StatusCode = QuestionnaireStatus.InProgress.Code;
                    });

                await _dialogService.DisplayAlertAsync(_confirmation, _questionnaireWasSetInProgress, _ok).ConfigureAwait(false);

                MarkCompleteText = _translate.GetTranslation("MarkAsComplete", "Mark as Complete");
                MessagingCenter.Send(new object(), "UpdateQuestionnaireStatus");
            }
            else
            {
                var result =
                            await _dialogService.DisplayAlertAsync(_confirmation,
                              _willBeSetComplete, _ok, _cancel)
                          .ConfigureAwait(true);

                if (result != true)
                {
                    return;
                }

                Questionnaire.Realm.Write(
                    () =>
                    {
                        Questionnaire.StatusCode = QuestionnaireStatus.Complete.Code;
                    });

                await _dialogService.DisplayAlertAsync(_confirmation, _wasSetComplete, _ok).ConfigureAwait(false);

                MarkCompleteText = _translate.GetTranslation("UnMarkAsComplete", "Unmark as Complete");
                MessagingCenter.Send(new object(), "UpdateQuestionnaireStatus");
            }

            RaisePropertyChanged("MarkCompleteText");
        }

        /// <summary>
        /// Clears both page flags and every icon, then highlights the entry matching the model or
        /// its parent. Matching the parent lets a subsection light up its top-level entry. A null
        /// model, or one with a null Id, leaves nothing highlighted.
        /// </summary>
        private void ChangeSectionSelection(SectionViewModel model)
        {
            IsCoverPageSelected = false;
            IsSectionsPageSelected = false;
            SectionList.ForEach(s => s.MenuIcon = _unselectedMenuIcon);

            if (model?.Id != null)
            {
                var selectedSection = SectionList.ToList().FirstOrDefault(s =>
                  (s.Id == model.Id && s.VersionId == model.VersionId) ||
                  (s.Id == model.ParentId && s.VersionId == model.ParentVersionId));
                if (selectedSection != null)
                {
                    selectedSection.MenuIcon = _selectedMenuIcon;
                }
            }
        }

        /// <summary>
        /// For each menu entry, opens a fresh repository, loads the questionnaire by ID, copies the
        /// stored percentage of the matching top-level section and disposes the repository.
        /// Applicability is still evaluated against this page's Questionnaire object. Entries with
        /// no matching section, or a missing questionnaire, are left as they are.
        /// </summary>
        private void UpdatePercentages(object o)
        {
            foreach (var svm in SectionList)
            {
                IRepository<Questionnaire> repository = GetNewInstanceOf<IQuestionnaireRepository>();
                var questionnaire = repository.Get(QuestionnaireId);
                if (questionnaire != null)
                {
                    var updatedSection = questionnaire.Sections.FirstOrDefault(sc => sc.Id == svm.Id && sc.VersionId == svm.VersionId && sc.RepeatableSectionChildId == null);
                    if (updatedSection != null)
                    {
                        svm.CompletionPercentage = updatedSection.CompletionPercentage;
                        svm.IsApplicable = Utils.CheckSectionApplicability(Questionnaire, updatedSection);
                    }
                }
                repository.Dispose();
            }
        }
    }
}
