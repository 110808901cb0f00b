/*
 * Lists a questionnaire's requirements, narrowed by the criteria and categories selected on the
 * previous page, and opens a requirement's detail page on tap. On arrival, the selected items from
 * the navigation parameters are copied into Criteria and Categories. The questionnaire is then
 * reloaded on a background thread, and each matching requirement is wrapped and queued onto the
 * main thread for Items. The stored questionnaire ids are passed on when a requirement is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Common;
using Prism.Navigation;
using BRADAVEL.App.Data;
using System.Collections.ObjectModel;
using BRADAVEL.App.Helpers;

namespace BRADAVEL.App.ViewModels
{
    public class RequirementsPageViewModel : BaseRequirementFamilyMemberPageViewModel<RequirementViewModel, Model.Requirement>
    {
        public ICommand GotoRequirementPage { get; protected set; }

        public IList<CriterionViewModel> Criteria { get; set; }
        public IList<CategoryViewModel> Categories { get; set; }

        private string _backButtonText;
        public string BackButtonText
        {
            get { return _backButtonText; }
            set { SetProperty(ref _backButtonText, value); }
        }

        public string FromApplicabilityText { get; set; }
        public string FromScoreText { get; set; }

        public RequirementsPageViewModel(INavigationService navigationService,
            ICategoriesGeneralRepository categoriesRepository, ICriteriaGeneralRepository criteriaRepository) : base(navigationService, categoriesRepository, criteriaRepository)
        {
            _navigationService = navigationService;
            IsBusy = true;
            PageTitle = _translate.GetTranslation("Requirements", "Requirements", false);
            Header = _translate.GetTranslation("Requirements", "Requirements", false);
            FromApplicabilityText = _translate.GetTranslation("FromApplicabilityFormulaLabel", "[a]: from applicability formula", false);
            FromScoreText = _translate.GetTranslation("FromScoreFormulaLabel", "[s]: from score formula", false);
            Items = new ObservableCollection<RequirementViewModel>();
            PreviousPage = new Command(GoBack);
            Criteria = new ObservableCollection<CriterionViewModel>();
            Categories = new ObservableCollection<CategoryViewModel>();
            GotoRequirementPage = new Command<RequirementViewModel>(HandleGotoRequirementPage);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            IsBusy = true;

            base.OnNavigatedTo(parameters);

            if (_questionnaire != null)
            {
                // Only entries with IsSelected set are kept. The parameter values must be
                // ObservableCollection instances, or the cast throws.
                var criteria = ((ObservableCollection<CriterionViewModel>) parameters["criteria"]).Where(c => c.IsSelected);
                foreach (var item in criteria)
                    Criteria.Add(item);

                var categories = ((ObservableCollection<CategoryViewModel>) parameters["categories"]).Where(c => c.IsSelected);
                foreach (var item in categories)
                    Categories.Add(item);

                QuestionnaireId = _questionnaire.Id;
                QuestionnaireVersionId = _questionnaire.VersionId;

                var questionnaireId = _questionnaire.Id;
                await Task.Run(() =>
                {
                    var questionnaireRepo = GetNewInstanceOf<IQuestionnaireRepository>();
                    var questionnaire = questionnaireRepo.Get(questionnaireId);
                    questionnaire.GetGlobalVariables();

                    // Requirements are ordered by Code with SortComparer before filtering, which
                    // sets the order in which they are queued into Items.
                    var requirements = questionnaire.Requirements.OrderBy(i => i.Code, new SortComparer()).ToList();
                    var allQuestions = questionnaire.Sections
                        .Where(s => !s.IsRepeatable && s.Questions != null).ToList();

                    foreach (var requirement in requirements)
                    {
                        // Appending "." makes prefixes match whole code segments: criterion "1.2"
                        // matches selected "1" because "1.2." starts with "1.", but "12" does not.
                        // A requirement is kept only when at least one of its criteria and also
                        // its category each fall under some selection, so an empty selection on
                        // either side yields no items.
                        if (requirement.Criteria.Any(c => Criteria.Any(ct => (c.Code + ".").StartsWith(ct.Code + "."))) && 
                            Categories.Any(ct => (requirement.Category.Code + ".").StartsWith(ct.Code + ".")))
                        {
                            var requirementViewModel = new RequirementViewModel(requirement);

                            // Adds are posted to the main thread rather than made from the
                            // background thread. They are queued, not awaited, so some may land
                            // after IsBusy is set false below.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Items.Add(requirementViewModel);
                            });
                        }
                    }
                });
            }

            IsBusy = false;

            BackButtonText = _translate.GetTranslation("Categories", "Categories", false);
        }

        private async void HandleGotoRequirementPage(RequirementViewModel r)
        {
            var p = new NavigationParameters();
            // The questionnaire and requirement ids, with their version ids, go to the target page
            // under the keys qid, qvid, rid and rvid.
            p.Add("qid", QuestionnaireId);
            p.Add("qvid", QuestionnaireVersionId);
            p.Add("rid", r.Id);
            p.Add("rvid", r.VersionId);

            // A relative URI pushes QuestionRequirementPage onto the current navigation stack.
            await _navigationService.NavigateAsync(new Uri("/QuestionRequirementPage/", UriKind.Relative), p);
        }

        protected override async void GoBack()
        {
            await NavigationService.GoBackAsync();
        }
    }
}
