/*
 * Backs a form for creating an orphan questionnaire. Text fields bind to properties that write
 * straight into a private OrphanQuestionnaire, and two pick lists are filled once from the country
 * and supply chain repositories while the view model is constructed. Save checks the four required
 * fields, then runs CreateQuestionnaire on a background task. That task reads the newest
 * questionnaire structure, keeps only the sections and scored requirements that fit the chosen
 * supply chain level, and stores the result through a fresh questionnaire repository. The
 * _isCreating flag blocks a second save while one is running, and both a save and a confirmed
 * cancel end by navigating to the questionnaire listing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Constants = BRADAVEL.App.Constants.Constants;
using Prism.Navigation;
using Prism.Services;
using System.Threading.Tasks;

namespace BRADAVEL.App.ViewModels
{
    public class OrphanQuestionnairePageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Text shown while IsBusy is set; it is filled from a translation just before the
        /// background save starts.
        /// </summary>
        private string _waitText;
        /// <summary>
        /// Re-entry guard for OnSave. It is set on entry and cleared on a validation failure or a
        /// thrown error. After a successful save it stays set, because the page is then navigated
        /// away.
        /// </summary>
        private bool _isCreating;
        private readonly IQuestionnaireRepository _questionnairesRepo;
        private readonly ICountriesRepository _countriesRepository;
        private readonly ISupplyChainGroupsRepository _supplyChainRepository;
        private readonly ISupplyChainLevelRepository _supplyChainLevelRepository;
        private readonly IQuestionnairesService _questionnaireService;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly TranslateExtension _translate;
        
        /// <summary>
        /// Holds every value the form edits. It is created in the constructor, so the bound
        /// properties below never read a null model.
        /// </summary>
        private OrphanQuestionnaire model { get; set; }

        /// <summary>
        /// Each form property follows the same pattern: the getter reads the model, and the setter
        /// returns early on an unchanged value, so no change notification is raised for it.
        /// </summary>
        public string AuthorName
        {
            get => model.AuthorName;
            set
            {
                if (value == model.AuthorName) return;
                model.AuthorName = value;
                RaisePropertyChanged(nameof(AuthorName));
            }
        }

        public string CountryName
        {
            get => model.CountryName;
            set
            {
                if (value == model.CountryName) return;
                model.CountryName = value;
                RaisePropertyChanged(nameof(CountryName));
            }
        }

        public string LocationName
        {
            get => model.LocationName;
            set
            {
                if (value == model.LocationName) return;
                model.LocationName = value;
                RaisePropertyChanged(nameof(LocationName));
            }
        }

        public string SupplyChainGroup
        {
            get => model.SupplyChainGroup;
            set
            {
                if (value == model.SupplyChainGroup) return;
                model.SupplyChainGroup = value;
                RaisePropertyChanged(nameof(SupplyChainGroup));
            }
        }

        public string Description
        {
            get => model.Description;
            set
            {
                if (value == model.Description) return;
                model.Description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string WaitText
        {
            get => _waitText;
            set => SetProperty(ref _waitText, value);
        }

        /// <summary>
        /// Each list is assigned once in PopulateLists as an ObservableCollection&lt;string&gt;.
        /// These auto-property setters raise no notification, so replacing a list after binding
        /// would not reach the view.
        /// </summary>
        public IList Countries { get; set; }
        public IList SupplyChainGroups { get; set; }
        /// <summary>
        /// Despite the name, the keys are the level Members text shown in SupplyChainGroups and the
        /// values are level ids. CreateQuestionnaire uses it to map the picked text back to a
        /// level.
        /// </summary>
        public IDictionary<string,string> SupplyChainGroupsByCode { get; set; }
        public ICommand Save { get; set; }
        public ICommand Cancel { get; set; }
        
        /// <summary>
        /// English defaults. The constructor replaces each one with its translation, passing the
        /// default along with the translation key.
        /// </summary>
        private readonly string _ok =  "Ok";
        private readonly string _warning = "Warning";
        private readonly string _error = "Error";
        private readonly string _cancel = "Cancel";
        private readonly string _allFieldsMandatory = "All fields marked with * are mandatory.";
        private readonly string _cancelMessage = "Do you really wish to cancel? All your work regarding this questionnaire will be lost.";

        public OrphanQuestionnairePageViewModel(
            IQuestionnaireRepository questionnairesRepo, 
            ICountriesRepository countriesRepository, 
            ISupplyChainGroupsRepository supplyChainRepository, 
            INavigationService navigationService,
            IPageDialogService dialogService,
            IQuestionnairesService questionnaireService,
            ISupplyChainLevelRepository supplyChainLevelRepository)
        {
            _questionnairesRepo = questionnairesRepo;
            _supplyChainRepository = supplyChainRepository;
            _countriesRepository = countriesRepository;
            _supplyChainLevelRepository = supplyChainLevelRepository;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _questionnaireService = questionnaireService;
            _translate = new TranslateExtension();
            _ok = _translate.GetTranslation("OK", _ok, false);
            _cancel = _translate.GetTranslation("Cancel", _cancel, false);
            _warning = _translate.GetTranslation("Warning", _warning, false);
            _error = _translate.GetTranslation("Error", _error);
            _allFieldsMandatory = _translate.GetTranslation("AllFieldsMandatoryMessage", _allFieldsMandatory);
            _cancelMessage = _translate.GetTranslation("CancelOrphanCreationMessage", _cancelMessage);
            // Neither command has a CanExecute, so the view keeps both enabled; OnSave guards
            // against repeated taps itself.
            Save = new Command(OnSave);
            Cancel = new Command(OnCancel);

            model = new OrphanQuestionnaire();

            // Runs synchronously in the constructor, so all three repositories are read before the
            // page can bind to the lists.
            PopulateLists();
        }

        private void PopulateLists()
        {
            Countries = new ObservableCollection<string>();
            SupplyChainGroups = new ObservableCollection<string>();
            SupplyChainGroupsByCode = new Dictionary<string, string>();

            // Country names sorted alphabetically. The selected name is turned into an id later by
            // the country repository.
            _countriesRepository.Get().OrderBy(c => c.Name).ForEach(c => { Countries.Add(c.Name); });
            // Pairs each supply chain group with its levels (group Id to level GroupId) and drops
            // groups with code PG or SU. The rest are ordered by group Order, then by level Code
            // using SortComparer.
            _supplyChainRepository.Get().Join(
                    _supplyChainLevelRepository.Get(), 
                    g => g.Id, 
                    l => l.GroupId, 
                    (g, l) => new {g, l})
                .Where(a => a.g.Code != "PG" && a.g.Code != "SU")
                .Select(a => new {a.l.Id, a.l.Code, a.l.Members, a.g.Order})
                .OrderBy(l => l.Order)
                .ThenBy(l => l.Code, new SortComparer()).ForEach(l =>
                {
                    SupplyChainGroups.Add(l.Members);
                    // The indexer overwrites instead of throwing. Two levels with the same Members
                    // text therefore keep the id of the later one, while the list shows the text
                    // twice.
                    SupplyChainGroupsByCode[l.Members] = l.Id;
                });
        }

        /// <summary>
        /// Runs on a worker thread started by OnSave, and any exception here reaches OnSave's catch
        /// and is shown as an alert. It works through new repository instances from
        /// GetNewInstanceOf, which are disposed at the end.
        /// </summary>
        private void CreateQuestionnaire()
        {
            var countryRepo = GetNewInstanceOf<ICountriesRepository>();
            var structureRepo = GetNewInstanceOf<IOrphanQuestionnaireStructureRepository>();
            var levelRepo = GetNewInstanceOf<ISupplyChainLevelRepository>();
            var scoringRepo = GetNewInstanceOf<IRequirementScoresRepository>();
                    
            var countryId = countryRepo.GetIdByName(CountryName);

            // Picks the newest structure by Major, then Minor: among 1.4, 2.0 and 2.1 it takes
            // 2.1. With no structures, FirstOrDefault returns null and reading Sections throws.
            var structure = structureRepo.Get()
                .OrderByDescending(s => s.Major)
                .ThenByDescending(s=>s.Minor)
                .FirstOrDefault();
            var sections = structure.Sections;

            // The dictionary lookup throws KeyNotFoundException when SupplyChainGroup holds text
            // that is not in the pick list. IsValid only checks that it is not blank.
            var sclevel = levelRepo.Get().FirstOrDefault(g => g.Id == SupplyChainGroupsByCode[SupplyChainGroup]);

                    // Stores both the structure id and its VersionId, and marks the questionnaire
                    // as an orphan with the New status code.
                    var q = new Questionnaire
            {
                Id = Guid.NewGuid().ToString(),
                VersionId = structure.VersionId,
                CountryName = CountryName,
                CountryId = countryId,
                LocationName = LocationName,
                SupplyChainGroupId = sclevel.GroupId,
                SupplyChainLevelId = sclevel.Id,
                SupplyChainLevel = sclevel.Code,
                SupplyChainLevelName = sclevel.Members,
                CreationDate = DateTimeOffset.Now,
                LastModified = DateTimeOffset.Now,
                DownloadDate= DateTimeOffset.Now,
                AuthorName = AuthorName,
                Description = Description,
                IsOrphan = true,
                StatusCode = QuestionnaireStatus.New.Code,
                OrphanQuestionnaireStructureId = structure.Id,
                OrphanQuestionnaireStructureVersionId = structure.VersionId
            };

            var sectionList = new List<QuestionnaireSection>();
            // A section applies when at least one of its questions lists a supply chain level
            // whose Id equals the chosen level's GroupId.
            var applicableSectionsWithQuestions = sections
                .Where(st =>
                    st.Questions.Any(question => question.SupplyChainLevels.Any(sc => sc.Id == sclevel.GroupId)));
            // Adds the direct parent of each applicable section, unless that parent already
            // applies; it goes one level up only. Example: B applies and its ParentId is A, so A
            // is added. If A applies too, it stays in the first set and is not added twice. B's
            // grandparent is never added.
            var parentsOfApplicableSections = sections
                .Where(st =>
                    applicableSectionsWithQuestions.Any(s => s.ParentId == st.Id) &&
                    !applicableSectionsWithQuestions.Contains(st));
            // Applicable sections come first and the added parents after them, and q.Sections
            // follows this order.
            sectionList.AddRange(applicableSectionsWithQuestions);
            sectionList.AddRange(parentsOfApplicableSections);

            foreach (var section in sectionList)
            {
                q.Sections.Add(new QuestionnaireSection(section, sclevel.GroupId));
            }

            // Scores are looked up by the first two characters of the level code, so a code such
            // as AB3 uses the group AB. Substring throws for a code shorter than two characters.
            var maxScores = scoringRepo.GetByGroup(sclevel.Code.Substring(0, 2)).ToList();
            foreach (var requirement in structure.Requirements)
            {
                // Matches on both the requirement id and its version. Requirements with no
                // matching score are left out of the questionnaire.
                var max = maxScores.FirstOrDefault(s => s.RequirementId == requirement.Id && s.VersionId == requirement.VersionId)?.Score;
                if (max != null)
                {
                    q.Requirements.Add(new Requirement(requirement) {MaximumScore = max.ToString()});
                }
            }

            // Called after sections and requirements are attached and before the questionnaire is
            // stored.
            _questionnaireService.PrepareQuestionnaire(q);
                        
            var questionnaireRepository = GetNewInstanceOf<IQuestionnaireRepository>();
                    
            questionnaireRepository.Add(q);

            questionnaireRepository.Dispose();
            countryRepo.Dispose();
            structureRepo.Dispose();
            levelRepo.Dispose();
            scoringRepo.Dispose();
        }

        /// <summary>
        /// async void because it is the Command handler. It awaits Task.Run so the repository work
        /// stays off the UI thread while IsBusy shows the wait text.
        /// </summary>
        private async void OnSave()
        {
            // Ignores a second tap while a save is running or after one has finished.
            if (_isCreating) return;
            _isCreating = true;

            if (IsValid())
            {
                IsBusy = true;
                WaitText = _translate.GetTranslation("PreparingQuestionnaireMessage", "Preparing questionnaire, please wait");

                try
                {
                    // An exception from CreateQuestionnaire is rethrown at this await and handled
                    // by the catch below.
                    await Task.Run(() => CreateQuestionnaire());
                }
                catch (Exception ex)
                {
                    // Clears the busy state and the guard so the user can correct the input and
                    // retry after reading the error message.
                    IsBusy = false;
                    _isCreating = false;
                    await _dialogService.DisplayAlertAsync(_error, ex.Message, _ok);
                    return;
                }
                
                // On success, IsBusy and _isCreating stay set while navigation replaces the page.
                GoBack();
            }
            else
            {
                // Resets the guard before the alert so the form can be saved again once the user
                // fills it in.
                _isCreating = false;
                await _dialogService.DisplayAlertAsync(_error, _allFieldsMandatory, _ok);
            }
        }

        /// <summary>
        /// Description is the only form field that is not required.
        /// </summary>
        private bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(AuthorName) &&
                   !string.IsNullOrWhiteSpace(LocationName) &&
                   !string.IsNullOrWhiteSpace(CountryName) &&
                   !string.IsNullOrWhiteSpace(SupplyChainGroup);
        }

        private async void OnCancel()
        {
            // The two-button DisplayAlertAsync returns true when the accept button (_ok) is
            // pressed. Pressing cancel keeps the user on the form.
            if (await _dialogService.DisplayAlertAsync(_warning, _cancelMessage, _ok, _cancel))
            {
                GoBack();
            }
        }

        /// <summary>
        /// The leading slash makes this an absolute URI, which rebuilds the navigation stack as
        /// MainPage, NavigationPage, QuestionnairesCardListing instead of going back one page. Both
        /// save and cancel end here.
        /// </summary>
        protected override async void GoBack()
        {
            await _navigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing");
        }
    }
}
