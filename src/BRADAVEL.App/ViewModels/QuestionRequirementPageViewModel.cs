/*
 * Shows one requirement of a questionnaire, along with the questions it draws on, its parent and
 * its child requirements. On a forward arrival, OnNavigatedTo reads the "rid" and "qid"
 * parameters, loads the questionnaire and copies the requirement's fields into bindable
 * properties. It then fills Questions section by section and adds the parent link and the ordered
 * children. Each question is tagged by whether its code appears, ignoring case, in the
 * applicability or score formula. A back arrival only resets the title, so the lists are built
 * once per instance. The two commands open a question's section, or reopen this page for another
 * requirement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels {
    public class QuestionRequirementPageViewModel : BaseQuestionnaireComponentViewModel {
        /// <summary>
        /// Used only in OnNavigatedTo, to load the questionnaire named by the "qid" parameter.
        /// </summary>
        private readonly IQuestionnaireRepository _questionnaireRepository;
        /// <summary>
        /// Wrapper of the displayed requirement; its formulas and QuestionsEvolved list decide
        /// which questions are listed and how each is tagged.
        /// </summary>
        private RequirementViewModel _requirement;
        /// <summary>
        /// Typed as IList, so adding items raises nothing about ShowQuestions; OnNavigatedTo raises
        /// it by hand after filling.
        /// </summary>
        public IList<RequirementQuestionViewModel> Questions { get; set; }

        private string _code;
        public string Code {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        private double _score;
        public double Score {
            get => _score;
            set => SetProperty(ref _score, value);
        }

        private string _name;
        public string Name {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _weightedScore;
        public string WeightedScore {
            get => _weightedScore;
            set => SetProperty(ref _weightedScore, value);
        }

        private bool _isApplicable;
        public bool IsApplicable {
            get => _isApplicable;
            // IsNotApplicable is computed with no backing field, so it must be raised here or
            // bindings to it would keep the old value.
            set {
                SetProperty(ref _isApplicable, value);
                RaisePropertyChanged(nameof(IsNotApplicable));
            }
        }
        public bool IsNotApplicable => !IsApplicable;

        private string _guidance;
        public string Guidance {
            get => _guidance;
            // ShowGuidance is raised here; ShowGuidanceOrQuestions also depends on Guidance but is
            // only raised at the end of OnNavigatedTo.
            set {
                SetProperty(ref _guidance, value);
                RaisePropertyChanged(nameof(ShowGuidance));
            }
        }
        /// <summary>
        /// False for null, empty or whitespace-only guidance.
        /// </summary>
        public bool ShowGuidance => !string.IsNullOrWhiteSpace(Guidance);
        public bool ShowQuestions => Questions != null && Questions.Any();
        public bool ShowGuidanceOrQuestions => ShowQuestions || ShowGuidance;

        private RequirementViewModel _parentRequirement;
        public bool ShowParent => ParentRequirement != null;
        /// <summary>
        /// Raised only at the end of OnNavigatedTo, after Children has been filled.
        /// </summary>
        public bool ShowChildren => Children != null && Children.Any();
        /// <summary>
        /// Legend texts for the origin tags on each question line; they are set once in the
        /// constructor from translation keys.
        /// </summary>
        public string FromApplicabilityText { get; set; }
        public string FromScoreText { get; set; }

        public RequirementViewModel ParentRequirement {
            get => _parentRequirement;
            set {
                SetProperty(ref _parentRequirement, value);
                RaisePropertyChanged(nameof(ShowParent));
            }
        }

        public ObservableCollection<RequirementViewModel> Children { get; set; }
        public ICommand NavigateToSection { get; set; }
        public ICommand NavigateToRequirement { get;  set; }

        public QuestionRequirementPageViewModel(
            IQuestionnaireRepository questionnaireRepository,
            INavigationService navigationService) {
            _questionnaireRepository = questionnaireRepository;
            // The field is declared in the base class; the NavigateToRequirement command uses it.
            _navigationService = navigationService;
            Questions = new ObservableCollection<RequirementQuestionViewModel>();
            Children = new ObservableCollection<RequirementViewModel>();
            TranslateExtension _translate =  new TranslateExtension();
            FromApplicabilityText = _translate.GetTranslation("FromApplicabilityFormulaLabel","[a]: from applicability formula");
            FromScoreText = _translate.GetTranslation("FromScoreFormulaLabel","[s]: from score formula");
            // Copies the tapped question's section and parent-section ids into the inherited state
            // first, then navigates to QuestionnairePage.
            NavigateToSection = new Command<RequirementQuestionViewModel>(r => {
                SectionId = r.SectionId;
                SectionVersionId = r.SectionVersionId;
                ParentSectionId = r.ParentSectionId;
                ParentSectionVersionId = r.ParentSectionVersionId;
                this.NavigateTo("QuestionnairePage");
            });
            // Sends the chosen requirement's id as "rid" and the current questionnaire id as
            // "qid", the same keys OnNavigatedTo reads.
            NavigateToRequirement = new Command<RequirementViewModel>(async (vm) => {
                var navigationParam = new NavigationParameters{
                    { "rid", vm.Id},
                    { "qid", QuestionnaireId}
                };
                await _navigationService.NavigateAsync(new Uri("/QuestionRequirementPage",UriKind.Relative), navigationParam);
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters) {
            PageTitle = new TranslateExtension().GetTranslation("Requirements", "Requirements");
            // Questions and Children are never cleared, so a second load on back navigation would
            // append duplicate entries.
            if (parameters.GetNavigationMode() == NavigationMode.Back) {
                return;
            }

            // Both parameters are cast straight to string, so a forward arrival must supply "rid"
            // and "qid" as strings.
            string rid = (string)parameters["rid"];
            string qid = (string)parameters["qid"];

            // Loaded by id alone; the version id it carries is stored for later use by the
            // inherited navigation state.
            var questionnaire = _questionnaireRepository.Get(qid);
            QuestionnaireId = questionnaire.Id;
            QuestionnaireVersionId = questionnaire.VersionId;

            // Wraps the first requirement whose Id equals rid.
            _requirement = new RequirementViewModel(questionnaire.Requirements.FirstOrDefault(r => r.Id == rid));
            Name = _requirement.Name;
            Guidance = _requirement.Guidance;
            Code = _requirement.Code;
            Score = _requirement.Score;
            WeightedScore = _requirement.WeightedScore;
            IsApplicable = _requirement.IsApplicable;

            // QuestionsEvolved is a comma-separated list of question codes; both sides are wrapped
            // in commas and the match ignores case. For "q1,Q12" the text ",Q1,Q12," contains
            // ",Q1," and ",Q12," but not ",Q2,". Repeatable sections are left out.
            var sectionsWithQuestions = questionnaire.Sections
                .Where(s=>!s.IsRepeatable && s.Questions.Any(qt=>Utils.ListsQuestion(_requirement.QuestionsEvolved, qt.Code)))
                .OrderBy(s => s.DisplayOrder);
            // Sections come in DisplayOrder, and each section's questions come in Order. Questions
            // is therefore grouped by section: section 1 with questions of order 2 and 1 yields
            // order 1, then order 2, then section 2's questions.
            foreach (var section in sectionsWithQuestions) {
                var sectionQuestionsList = section.Questions.Where(qt => Utils.ListsQuestion(_requirement.QuestionsEvolved, qt.Code)).OrderBy(q => q.Order);
                foreach (var question in sectionQuestionsList) {
                    // Case-insensitive substring test against the applicability formula; a null
                    // formula yields false through the null-conditional and the ?? fallback.
                    var isFromApplicability = _requirement.ApplicabilityFormula?.ToUpper().Contains(question.Code.ToUpper()) ?? false;
                    // The same test, run against the score formula; the two flags together pick
                    // the question's origin tag.
                    var isFromScore = _requirement.ScoreFormula.ToUpper().Contains(question.Code.ToUpper());
                    var questionVM = new RequirementQuestionViewModel(question, section, isFromApplicability, isFromScore);
                    Questions.Add(questionVM);
                }
            }

            // ParentRequirement stays null, and ShowParent stays false, when there is no parent id
            // or no requirement with that id.
            if (_requirement.ParentId != null) {
                var parentRequirement =
                    questionnaire.Requirements.FirstOrDefault(r => r.Id == _requirement.ParentId);
                if (parentRequirement != null) {
                    ParentRequirement = new RequirementViewModel(parentRequirement);
                }
            }

            // Children are found by RequirementParentId equal to the incoming rid. They are sorted
            // by Code with SortComparer.
            var childrenRequirements = questionnaire.Requirements.Where(r => r.RequirementParentId == rid)
                .OrderBy(r=> r.Code, new SortComparer());
            foreach (var requirement in childrenRequirements) {
                var childRequirement = new RequirementViewModel(requirement);
                Children.Add(childRequirement);
            }

            // These computed flags read collections and properties whose changes raised nothing
            // about them, so the view is told once everything is loaded.
            RaisePropertyChanged(nameof(ShowQuestions));
            RaisePropertyChanged(nameof(ShowGuidanceOrQuestions));
            RaisePropertyChanged(nameof(ShowChildren));
            RaisePropertyChanged(nameof(ShowParent));
        }
    }
}
