/*
 * Builds the list of criteria a user can pick for a questionnaire, then hands that list to the
 * category step. On forward navigation it gathers the unique criteria from the questionnaire's
 * requirements and adds any parent criteria found in the repository that are not already listed.
 * It then sorts the list by code and wires each item so that selecting it also selects its
 * sub-codes. The whole Items collection is sent on to the category page. Going back returns to the
 * questionnaire cover page with only the questionnaire's id and version.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public class CriteriaPageViewModel : BaseRequirementFamilyMemberPageViewModel<CriterionViewModel, Model.Criterion>

    {
        public CriteriaPageViewModel(INavigationService navigationService, ICategoriesGeneralRepository categoriesRepository,
            ICriteriaGeneralRepository criteriaRepository) : base(navigationService, categoriesRepository, criteriaRepository)
        {
            PageTitle = _translate.GetTranslation("Criteria", "Criteria");
            Header = _translate.GetTranslation("Criteria", "Critia");
            Guidance = _translate.GetTranslation("SelectCriteria", "Select the desired Criteria");

            Items = new ObservableCollection<CriterionViewModel>();
            GoToNextPage = new Command(OnNextPage);
            PreviousPage = new Command(GoBack);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning early on back navigation keeps the earlier list and the user's selections
            // instead of rebuilding them.
            if (parameters.GetNavigationMode() == NavigationMode.Back) return;
            base.OnNavigatedTo(parameters);

            Items.Clear();

            // Criteria without an Id are skipped, and duplicates sharing Id and VersionId across
            // requirements collapse to the first one met.
            var criteria = _questionnaire.Requirements.SelectMany(r => r.Criteria.Where(c => c.Id != null))
                .GroupBy(c => new {c.Id, c.VersionId}).Select(g => g.First()).ToList();

            var addtlCriteria = new List<Model.CriterionGeneral>();

            foreach (var parent in criteria.Select(s => new
                {
                    s.CriterionParentId,
                    s.VersionId
                })
                .Distinct())
            {
                var parentCrit = CriteriaRepository.Get().FirstOrDefault(p =>
                    p.Id == parent.CriterionParentId && p.VersionId == parent.VersionId);

                // The presence test compares Id only, so a parent already listed under any version
                // is not added again.
                if (parentCrit != null && !criteria.Any(c => c.Id == parentCrit.Id))
                    addtlCriteria.Add(parentCrit);
            }

            var list = criteria.Select(c => new CriterionViewModel(c)).ToList();
            list.AddRange(addtlCriteria.Select(c => new CriterionViewModel
            {
                Id = c.Id,
                VersionId = c.VersionId,
                Code = c.Code,
                Guidance = c.Guidance,
                Name = c.Name
            }));

            list.OrderBy(c => c.Code, new SortComparer()).ForEach(c =>
            {
                c.SelectedChanged += (sender, e) =>
                {
                    var item = sender as CriterionViewModel;

                    Items.Where(cc => cc.Id != item.Id && cc.Code.StartsWith(item.Code + ".")).ForEach(cc =>
                        cc.IsSelected = item.IsSelected);
                };

                Items.Add(c);
            });
            // Notifies the view after the list is rebuilt so that AllSelected and CanGoNext are
            // read again.
            RaisePropertyChanged(nameof(AllSelected));
            RaisePropertyChanged(nameof(CanGoNext));
        }

        private async void OnNextPage()
        {
            var navParams = new NavigationParameters();
            navParams.Add("q", _questionnaire);
            // Passes the live collection with every item's selection state, not just the selected
            // items.
            navParams.Add("criteria", this.Items);
            navParams.Add("qid", _questionnaire.Id);
            navParams.Add("qvid", _questionnaire.VersionId);

            await NavigationService.NavigateAsync(new Uri("/CategoryPage", UriKind.Relative), navParams);
        }

        protected override async void GoBack()
        {
            var navParams = new NavigationParameters();
            navParams.Add("qid", _questionnaire.Id);
            navParams.Add("qvid", _questionnaire.VersionId);
            await NavigationService.NavigateAsync("/QuestionnaireMainPage/NavigationPage/QuestionnaireCoverPage",
                navParams);
        }
    }
}
