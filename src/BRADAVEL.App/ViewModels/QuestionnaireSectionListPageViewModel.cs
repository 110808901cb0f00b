/*
 * Lists a questionnaire's top-level sections, meaning those with no parent and not a repeatable
 * child, in display order, each flagged as childless or not and as applicable or not. The first
 * arrival reads "qid" and "qvid", loads that version and fills Sections. A back arrival reloads
 * the same version and updates each existing entry's completion and applicability in place instead
 * of rebuilding the list. Both paths send the "SelectSectionsPage" message. Tapping a section
 * stores its ids in the inherited state, sends "updateSectionIcon" and opens QuestionnairePage or
 * SectionCoverPage. Going back sends "SelectCoverPage" and opens QuestionnaireCoverPage.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Navigation;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using System.Windows.Input; 
using Xamarin.Forms.Internals;
using BRADAVEL.App.Services;

namespace BRADAVEL.App.ViewModels {
    public class QuestionnaireSectionListPageViewModel : BaseQuestionnaireComponentViewModel {
        private readonly TranslateExtension _translate;

        public ObservableCollection<SectionViewModel> Sections { get; set; }
        public Command GotoSectionCommand { get; }

        private bool _showFilters;
        public bool ShowFilters {
            get => _showFilters;
            // Raises ShowFilters on every assignment, even when the value is unchanged.
            set{
                _showFilters = value;
                RaisePropertyChanged(nameof(ShowFilters));
            }
        }
		
		public ICommand ReturnToMainPage { get; private set; }

        public QuestionnaireSectionListPageViewModel(
            INavigationService navigationService,
            IQuestionnaireRepository questionnaireRepo) {
            _navigationService = navigationService;
            // The field is declared in the base class; OnNavigatedTo reloads the questionnaire
            // through it on both forward and back arrivals.
            _questionnaireRepo = questionnaireRepo;
            _translate = new TranslateExtension();
            PageTitle = _translate.GetTranslation( "ListOfSections","Sections Page");
            Sections = new ObservableCollection<SectionViewModel>();
            GotoSectionCommand = new Command<SectionViewModel>(vm => GoToSection(vm));
            ReturnToMainPage = new Command(GoBack);
        }

        private void GoToSection(SectionViewModel vm) {
            SectionId = vm.Id;
            SectionVersionId = vm.VersionId;
            // Repeatable sections and sections with children become their own parent; a childless
            // section gets null parent ids. For example, a repeatable section S gets parent S and,
            // because repeatable sections are never childless, opens SectionCoverPage.
            ParentSectionId = vm.IsSectionRepeatable || !vm.IsChildless ? vm.Id : null;
            ParentSectionVersionId = vm.IsSectionRepeatable || !vm.IsChildless ? vm.VersionId : null;
            string destination = vm.IsChildless ? "QuestionnairePage" : "SectionCoverPage";
            MessagingCenter.Send<SectionViewModel>(vm, "updateSectionIcon");
            this.NavigateTo(destination);
        }
        public override void OnNavigatedTo(INavigationParameters parameters) {
            if (parameters.GetNavigationMode() == NavigationMode.Back) {
                // Uses the ids stored on the first arrival, so the refresh reads the same
                // questionnaire version.
                var questionnaire = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);
                foreach (var section in Sections) {
                    // Uses the same top-level filter as the first load, plus a match on id and
                    // version, to find the fresh copy of each listed section.
                    var sectionDB = questionnaire.Sections.FirstOrDefault(sc =>
                        sc.RepeatableSectionChildId == null && sc.ParentId == null &&
                        sc.Id == section.Id && sc.VersionId == section.VersionId);
                    section.CompletionPercentage = sectionDB.CompletionPercentage;
                    section.IsApplicable = Utils.CheckSectionApplicability(questionnaire, sectionDB);
                }

                MessagingCenter.Send<object>(new object(), "SelectSectionsPage");
                return;
            }

            QuestionnaireId = parameters["qid"].ToString();
            QuestionnaireVersionId = parameters["qvid"].ToString();

            var questionnaireFull = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);
            // Keeps only sections with no parent and no repeatable-child link, sorted by
            // DisplayOrder.
            var sections = questionnaireFull.Sections.Where(sc => sc.RepeatableSectionChildId == null && sc.ParentId == null).OrderBy(sc=>sc.DisplayOrder);
            foreach (var section in sections) {
                // A section is childless only if it is not repeatable and no section names it, by
                // both id and version, as parent. A non-repeatable section whose child points at a
                // different parent version still counts as childless.
                var isChildless = !section.IsRepeatable && !questionnaireFull.Sections.Any(sc=>sc.ParentId == section.Id && sc.ParentVersionId == section.VersionId);
                Sections.Add(new SectionViewModel(section) {
                    IsChildless = isChildless,
                    IsApplicable = Utils.CheckSectionApplicability(questionnaireFull, section)
                });
            }

            MessagingCenter.Send<object>(new object(), "SelectSectionsPage");
        }

        protected override void GoBack() {
            MessagingCenter.Send<object>(new object(), "SelectCoverPage");
            this.NavigateTo("QuestionnaireCoverPage");
        }
    }
}
