/*
 * Drives one questionnaire section page. On forward navigation it reads identifiers from the
 * navigation parameters, loads the questionnaire and the matching section from the repository, and
 * builds the question list on a background task. It then fills tracer and equipment-manufacturer
 * data and takes a hash of the question values so later edits can be detected. The save command
 * awaits HandleSaveQuestions, compacts the Realm file and rebuilds navigation. Compaction closes
 * every repository and Realm-bound object first and reopens them afterwards, so Questionnaire and
 * Section are replaced with fresh instances. Back navigation only applies values returned by
 * calculator popups and keeps the current questions.
 */
namespace BRADAVEL.App.ViewModels
{
    #region Using Directives

    using Microsoft.AppCenter.Crashes;
    using Newtonsoft.Json;
    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;
    using Realms;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using BRADAVEL.App.Data;
    using BRADAVEL.App.Helpers;
    using BRADAVEL.App.Model;
    using BRADAVEL.ScoreFormula;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using NavigationMode = Prism.Navigation.NavigationMode;

    #endregion Using Directives

    public partial class QuestionnairePageViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// Used to show an alert when preparing the section throws.
        /// </summary>
        readonly Prism.Services.IPageDialogService _dialogService;
        /// <summary>
        /// The repositories are not readonly because RebuildRealmObjects replaces each of them with
        /// a new instance after the Realm file is compacted.
        /// </summary>
        IVaccinesRepository _vaccinesRepository;
        IVaccineTracerRepository _tracerRepository;
        IColdChainEquipmentE003Repository _e003Repository;
        IColdChainEquipmentE004Repository _e004Repository;
        IColdChainEquipmentE005Repository _e005Repository;
        bool _showFilters;
        bool _showSave;
        bool _showOk;
        bool _showCancel;
        bool _showPrevious;
        bool _showNext;
        string _backgroundColor;
        bool _isEmpty;
        bool _isTabular;
        bool _isInitialized;
        bool _isTabularInitialized;
        string _previousButtonText;
        string _nextButtonText;
        string _guidance;
        bool _showBackButton;
        TranslateExtension _translate;
        /// <summary>
        /// _initialHash is taken from GetQuestionsHash once loading ends in OnNavigatedTo, and
        /// _currentHash is reset to 0 there, so the baseline always reflects the freshly loaded
        /// values.
        /// </summary>
        int _initialHash;
        int _currentHash;
        /// <summary>
        /// Both tab hashes are reset to 0 on every forward navigation.
        /// </summary>
        int _tabInitialHash;
        int _tabCurrentHash;
        Guid? _vaccinationRowId;
        /// <summary>
        /// Cleared before each load so that PrepareNavigation never starts from the neighbours of a
        /// previously shown section.
        /// </summary>
        SectionViewModel _previousSection;
        SectionViewModel _nextSection;
        V3PVaccine _vaccine;
        bool _isFirstTime;
        bool _isSecondTime;

        #region Commands

        /// <summary>
        /// Bound commands, all created once in the constructor.
        /// </summary>
        public ICommand SaveQuestions { get; protected set; }
        public ICommand CancelChanges { get; protected set; }
        public ICommand ConfirmChanges { get; protected set; }
        public ICommand ReturnToSections { get; protected set; }
        public ICommand GoToPrevious { get; protected set; }
        public ICommand GoToNext { get; protected set; }

        #endregion Commands

        #region Properties

        private List<QuestionViewModel> PreSavedQuestions { get; set; }

        /// <summary>
        /// Created once and cleared rather than replaced on each load, so the bound view keeps the
        /// same collection instance.
        /// </summary>
        public ObservableCollection<QuestionViewModel> Questions { get; set; }

        public DataTemplateSelector QuestionTemplateSelector { get; set; }

        private Dictionary<Guid, List<string>> VaccinationScheduleRows { get; set; }
        private Dictionary<Guid, List<string>> SupplyChainRows { get; set; }
        private Dictionary<Guid, List<string>> StockStatusRows { get; set; }

        /// <summary>
        /// These older setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged, unlike the SetProperty-based properties below.
        /// </summary>
        public bool ShowFilters
        {
            get { return _showFilters; }
            set
            {
                _showFilters = value;
                RaisePropertyChanged("ShowFilters");
            }
        }

        public bool ShowSave
        {
            get { return _showSave; }
            set
            {
                _showSave = value;
                RaisePropertyChanged("ShowSave");
            }
        }

        public bool ShowOk
        {
            get { return _showOk; }
            set
            {
                _showOk = value;
                RaisePropertyChanged("ShowOk");
            }
        }

        public bool ShowCancel
        {
            get { return _showCancel; }
            set
            {
                _showCancel = value;
                RaisePropertyChanged("ShowCancel");
            }
        }

        /// <summary>
        /// Holds a color name as a string; it is set to "WhiteSmoke" once loading finishes.
        /// </summary>
        public string BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// Prism's SetProperty assigns the field and raises PropertyChanged only when the new value
        /// differs from the stored one.
        /// </summary>
        public bool IsEmpty
        {
            get => _isEmpty;
            set => SetProperty(ref _isEmpty, value);
        }

        public bool ShowPrevious
        {
            get => _showPrevious;
            set => SetProperty(ref _showPrevious, value);
        }

        public bool ShowNext
        {
            get => _showNext;
            set => SetProperty(ref _showNext, value);
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }

        public string PreviousButtonText
        {
            get => _previousButtonText;
            set => SetProperty(ref _previousButtonText, value);
        }

        public string Guidance
        {
            get => _guidance;
            set => SetProperty(ref _guidance, value);
        }

        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }

        /// <summary>
        /// English defaults. The constructor passes each one to GetTranslation as the fallback and
        /// stores the result back, which a readonly field allows inside a constructor.
        /// </summary>
        readonly string _recalculatingApplicability = "Recalculating question applicability...";
        readonly string _updatingRequirementScores = "Updating Requirement scores...";
        readonly string _updatingPercentages = "Updating completion percentages...";
        readonly string _ok = "Ok";
        readonly string _generic = "Generic";
        readonly string _error = "Error";
        readonly string _warning = "Warning";
        readonly string _cancel = "Cancel";
        readonly string _couldNotBeSaved = "Unable to save the section on the device.";
        readonly string _savedButError = "Your changes were saved but an error occurred.";
        readonly string _leavePage = "Leave page? Any unsaved work will be lost";
        readonly string _noApplicableQuestions = "No questions are currently applicable.";
        readonly string _hasInvalidAnswers = "One or more questions have invalid answers.";

        /// <summary>
        /// Realm-bound objects. DisposeRealmObjects closes their Realm instances, and
        /// RebuildRealmObjects fetches them again using the stored identifiers.
        /// </summary>
        Questionnaire Questionnaire { get; set; }
        QuestionnaireSection Section { get; set; }

        private List<FormulaEntity> AllQuestionValues { get; set; }

        #endregion Properties

        #region Constructor and Destructor

        /// <summary>
        /// Stores the injected repositories and translates every user-facing message once. It
        /// builds the commands, whose handlers read the fields at run time and so pick up instances
        /// replaced after compaction.
        /// </summary>
        public QuestionnairePageViewModel(IVaccinesRepository vaccinesRepository,
            INavigationService navigationService,
            IQuestionnaireRepository questionnaireRepo,
            IVaccineTracerRepository tracerRepository,
            IPageDialogService dialogService,
            IColdChainEquipmentE003Repository e003Repository,
            IColdChainEquipmentE004Repository e004Repository,
            IColdChainEquipmentE005Repository e005Repository)
        {
            _vaccinesRepository = vaccinesRepository;
            _tracerRepository = tracerRepository;
            _navigationService = navigationService;
            _questionnaireRepo = questionnaireRepo;
            _e003Repository = e003Repository;
            _e004Repository = e004Repository;
            _e005Repository = e005Repository;
            _dialogService = dialogService;
            _translate = new TranslateExtension();

            // The key selects the translation, and the second argument is returned text used as
            // the fallback, here the English default declared above.
            _recalculatingApplicability = _translate.GetTranslation("CalculatingQuestionApplicabilityMessage", _recalculatingApplicability, false);
            _updatingRequirementScores = _translate.GetTranslation("UpdatingRequirementScoresMessage", _updatingRequirementScores, false);
            _updatingPercentages = _translate.GetTranslation("UpdatingCompletionPercentages", _updatingPercentages, false);
            _ok = _translate.GetTranslation("OK", _ok, false);
            _cancel = _translate.GetTranslation("Cancel", _cancel, false);
            _warning = _translate.GetTranslation("Warning", _warning, false);
            _error = _translate.GetTranslation("Error", _error, false);
            _generic = _translate.GetTranslation("Generic", _generic, false);
            _couldNotBeSaved = _translate.GetTranslation("QuestionnaireNotSavedMessage", _couldNotBeSaved, false);
            _savedButError = _translate.GetTranslation("QuestionnaireSavedButErrorMessage", _savedButError, false);
            _leavePage = _translate.GetTranslation("LeaveQuestionnairePageMessage", _leavePage, false);
            _noApplicableQuestions = _translate.GetTranslation("NoApplicableQuestions", _noApplicableQuestions, false);
            _hasInvalidAnswers = _translate.GetTranslation("HasInvalidAnswersMessage", _hasInvalidAnswers, false);

            Questions = new ObservableCollection<QuestionViewModel>();

            // The steps run in sequence: the save is awaited before compaction, and
            // PrepareNavigation runs after it, so it sees the rebuilt repositories and section.
            SaveQuestions = new Command(async () =>
            {
                await HandleSaveQuestions();

                CompactRealm();
                PrepareNavigation();
            });

            // The cancel command ignores its parameter, while the confirm command passes it on to
            // HandleConfirmChanges.
            CancelChanges = new Command<object>(list => { HandleCancelChanges(); });
            ConfirmChanges = new Command<object>(list => { HandleConfirmChanges(list); });
            ReturnToSections = new Command(GoBack);
            GoToPrevious = new Command(OnGoToPrevious);
            GoToNext = new Command(OnGoToNext);
        }

        /// <summary>
        /// Cleans up unused realm space
        /// </summary>
        private void CompactRealm()
        {
            // Realm only compacts a file with no open instances, so every connection held here is
            // closed before the call and reopened after it.
            DisposeRealmObjects();
            // The willCompact and hasCompacted messages bracket the compaction so that subscribers
            // can act before and after it.
            Xamarin.Forms.MessagingCenter.Send<QuestionnairePageViewModel>(this, "willCompact");
            // Uses the RealmConfiguration held by the running App instance, so the compacted file
            // is the one the repositories open.
            Realm.Compact(((App)Xamarin.Forms.Application.Current).RealmConfiguration);
            Xamarin.Forms.MessagingCenter.Send<QuestionnairePageViewModel>(this, "hasCompacted");
            RebuildRealmObjects();
        }

        /// <summary>
        /// Close all realm connections for repositories and related
        /// objects in this class
        /// </summary>
        private void DisposeRealmObjects()
        {
            _vaccinesRepository.Dispose();
            _questionnaireRepo.Dispose();
            _tracerRepository.Dispose();
            _e003Repository.Dispose();
            _e004Repository.Dispose();
            _e005Repository.Dispose();
            // Questionnaire and Section come from their own Realm instances, which are closed
            // separately from the repositories.
            this.Questionnaire.Realm.Dispose();
            this.Section.Realm.Dispose();
            // The translation helper is also disposed here and recreated in RebuildRealmObjects.
            _translate.Dispose();
        }

        /// <summary>
        /// Open new realm connections for repositories and related
        /// objects in this class
        /// </summary>
        private void RebuildRealmObjects()
        {
            // Each repository is replaced with a new instance obtained from GetNewInstanceOf.
            _vaccinesRepository = GetNewInstanceOf<IVaccinesRepository>();
            _questionnaireRepo = GetNewInstanceOf<IQuestionnaireRepository>();
            _tracerRepository = GetNewInstanceOf<IVaccineTracerRepository>();
            _e003Repository = GetNewInstanceOf<IColdChainEquipmentE003Repository>();
            _e004Repository = GetNewInstanceOf<IColdChainEquipmentE004Repository>();
            _e005Repository = GetNewInstanceOf<IColdChainEquipmentE005Repository>();
            _translate = new TranslateExtension();

            // Re-fetches with the identifiers stored at navigation time. The section lookup is
            // identical to the one in OnNavigatedTo, so the same section is selected again.
            this.Questionnaire = _questionnaireRepo.Get(this.QuestionnaireId, this.QuestionnaireVersionId);
            this.Section = Questionnaire.Sections.SingleOrDefault(s => s.Id == this.SectionId && s.VersionId == this.SectionVersionId && s.RepeatableSectionChildId == this.RepeatableSectionChildId);
        }

        #endregion Constructor and Destructor

        #region Events

        /// <summary>
        /// Loads the page on forward navigation. On back navigation it only merges calculator
        /// results, which leaves unsaved edits in place.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // picking up changes from popup calculators
                if (parameters["qtid"] != null && parameters["calculatedVal"] != null && parameters["serializedParameters"] != null)
                {
                    // The returned result becomes both Value and CalculatedValue. The serialized
                    // calculator inputs are kept in CalculatorParameters so the calculator can be
                    // reopened with them.
                    var questionId = parameters["qtid"].ToString();
                    Questions.FirstOrDefault(q => q.Id == questionId).Value = parameters["calculatedVal"].ToString();
                    Questions.FirstOrDefault(q => q.Id == questionId).CalculatorParameters = parameters["serializedParameters"].ToString();
                    Questions.FirstOrDefault(q => q.Id == questionId).CalculatedValue = parameters["calculatedVal"].ToString();
                }

                return;
            }

            // Navigation parameters that are passed from SectionsPageViewModel
            this.QuestionnaireId = parameters["qid"].ToString();
            // Together with the ids below, these select the questionnaire version and the section
            // that RebuildRealmObjects later reloads.
            this.QuestionnaireVersionId = parameters["qvid"].ToString();
            this.SectionId = parameters["sid"].ToString();
            this.SectionVersionId = parameters["svid"].ToString();
            // Blank or whitespace ids become null. For example, an rscId of "" is stored as null,
            // so a non-repeatable section is matched on a null RepeatableSectionChildId.
            ParentSectionId = string.IsNullOrWhiteSpace((string)parameters["psid"]) ? null : parameters["psid"].ToString();
            ParentSectionVersionId = string.IsNullOrWhiteSpace((string)parameters["psvid"]) ? null : parameters["psvid"].ToString();
            RepeatableSectionChildId = string.IsNullOrWhiteSpace((string)parameters["rscId"]) ? null : parameters["rscId"].ToString();
            // A missing showbackbutton parameter gives false.
            ShowBackButton = parameters["showbackbutton"] != null && (bool)parameters["showbackbutton"];

            try
            {
                // If loading fails, the error is logged and the method returns before any page
                // state is reset or IsBusy is set.
                Questionnaire = _questionnaireRepo.Get(this.QuestionnaireId, this.QuestionnaireVersionId);
            }
            catch (Exception ex)
            {
                ErrorAttachmentLog.AttachmentWithText("QuestionnairePageViewModel", "Error when navigating to questionnaire page " + ex?.ToString());
                return;
            }

            // A section is identified by its id, its version and its repeatable child id together.
            // SingleOrDefault throws if more than one section matches.
            Section = Questionnaire.Sections.SingleOrDefault(s => s.Id == this.SectionId && s.VersionId == this.SectionVersionId && s.RepeatableSectionChildId == this.RepeatableSectionChildId);
            PageTitle = Section.Code + " " + Section.Title;
            Guidance = Section.Guidance;

            // Resets everything shown for a previous section before loading, and marks the page
            // busy while doing so.
            _nextSection = null;
            _previousSection = null;
            ShowPrevious = false;
            ShowNext = false;
            PreviousButtonText = null;
            NextButtonText = null;
            Questions.Clear();
            IsBusy = true;
            IsEmpty = false;
            _initialHash = 0;
            _currentHash = 0;
            // Stays false while questions load and becomes true only after the baseline hash is
            // taken.
            _isInitialized = false;

            try
            {
                // PrepareQuestions runs off the UI thread so the busy state can be shown while it
                // works.
                await Task.Run(() =>
                {
                    PrepareQuestions();
                });
                // PrepareQuestions queues its Questions.Add calls on the main thread. When the task
                // is already done at the await, the code goes on at once, ahead of them; yielding
                // lets the queued additions run first.
                await Task.Yield();

                // Tracer setup needs the questions to be present, which the yield above ensures.
                if (Questions.Any(q => q.IsTracerQuestion))
                {
                    PrepareTracerQuestions();
                }

                // The manufacturer picker is cleared before it is refilled, so repeated loads do
                // not duplicate entries. The model question is then set up from the manufacturer
                // question.
                var equipmentManufacturerQuestion = Questions.FirstOrDefault(q => q.SecondaryType == QuestionSecondaryType.EquipmentManufacturer);
                if (equipmentManufacturerQuestion != null)
                {
                    equipmentManufacturerQuestion.PickerItems.Clear();
                    GetEquipmentManufacturers().ForEach(m => equipmentManufacturerQuestion.PickerItems.Add(m));
                    SetUpEquipmentModelQuestion(equipmentManufacturerQuestion);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and the user alerted, but the method continues, so the
                // page still finishes with whatever questions were added.
                ErrorAttachmentLog.AttachmentWithText("QuestionnairePageViewModel", "Error when preparing section: " + ex.StackTrace);
                await _dialogService.DisplayAlertAsync(_error, _translate.GetTranslation("ErrorOpeningSection", "Error opening section, please try again later", false), _ok);
            }

            // hashes built from question values for checking modifications
            // after initial pageload and before saving
            _initialHash = GetQuestionsHash();
            _tabInitialHash = 0;
            _tabCurrentHash = 0;

            // GetQuestionViewModelValues and PrepareNavigation run only after the hash is taken
            // and _isInitialized is true.
            _isInitialized = true;
            GetQuestionViewModelValues();
            PrepareNavigation();
            IsBusy = false;
            BusyMessage = null;
            // IsEmpty is true when no question is both applicable and visible. For example, three
            // questions that are all not applicable give IsEmpty true and hide the save button.
            IsEmpty = !Questions.Any(q => q.IsApplicableAndVisible);
            ShowSave = !IsEmpty;
            ShowOk = false;
            ShowCancel = false;
            BackgroundColor = "WhiteSmoke";

            // Asks the view to scroll to the top and reports that there are no changes, since the
            // values were just loaded.
            Xamarin.Forms.MessagingCenter.Send<string>("top", "ScrollTo");
            Xamarin.Forms.MessagingCenter.Send<string>(false.ToString(), "hasChanges");
        }
        #endregion Events
    }
}
