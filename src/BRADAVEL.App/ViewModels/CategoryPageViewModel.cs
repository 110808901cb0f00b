/*
 * Builds the category checklist from the criteria selected on the previous page, then sends
 * everything on to the requirements page. A category is kept when one of its questionnaire
 * requirements contains a selected criterion, and only one category is kept per Id. Ancestor
 * categories are then added from the repository by dotted code prefix. Each row gets a
 * SelectedChanged handler that passes its state down to its descendants. Back navigation leaves
 * the list and its selections untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public class CategoryPageViewModel : BaseRequirementFamilyMemberPageViewModel<CategoryViewModel, Model.Category>
    {
        public CategoryPageViewModel(INavigationService navigationService,
            ICategoriesGeneralRepository categoriesRepository,
            ICriteriaGeneralRepository criteriaRepository)
            : base(navigationService,
                   categoriesRepository,
                   criteriaRepository)
        {
            PageTitle = _translate.GetTranslation("Categories", "Categories");

            Header = _translate.GetTranslation("Categories", "Categories");
            Guidance = _translate.GetTranslation("SelectCategories", "Select the desired Categories");

            Items = new ObservableCollection<CategoryViewModel>();

            GoToNextPage = new Command(OnNextPage);
            PreviousPage = new Command(GoBack);
        }

        private ObservableCollection<CriterionViewModel> _criteria;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning from the requirements page keeps the existing Items and ticks instead of
            // rebuilding them.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                return;

            // This must run first because it loads _questionnaire, which is used below.
            base.OnNavigatedTo(parameters);

            // The direct cast throws InvalidCastException if "criteria" holds another type.
            _criteria = (ObservableCollection<CriterionViewModel>)parameters["criteria"];

            var items = new List<CategoryViewModel>();
            var questionnaireCategories = new List<Model.Category>();

            _questionnaire.Requirements.OrderBy(r=> r.Category.Code, new SortComparer()).ForEach(r =>
            {
                // A requirement qualifies when any of its criteria matches a selected criterion by
                // Id alone. The second check skips an Id and VersionId pair that was already
                // added.
                if (r.Criteria.Any(c => _criteria.Any(ct => ct.IsSelected && c.Id == ct.Id))
                    && !items.Any(c => c.Id == r.Category.Id && c.VersionId == r.Category.VersionId))
                {
                    questionnaireCategories.Add(r.Category);
                    items.Add(new CategoryViewModel(r.Category));
                }
            });

            //remove any non-new version categories
            questionnaireCategories = questionnaireCategories.GroupBy(c => c.Id).Select(g => g.FirstOrDefault()).ToList();
            // The same grouping is applied to both lists, so items and questionnaireCategories
            // keep the same Ids, taking the first in code order.
            items = items.GroupBy(c => c.Id).Select(g => g.FirstOrDefault()).ToList();

            //add any missing parents 
            var missingParents = new List<Model.CategoryGeneral>();
            foreach (var cat in questionnaireCategories.Select(c => new { c.Code, c.VersionId }).Distinct())
            {
                // A stored category is a parent when it has the same version and its code plus a
                // dot starts the child's code. For child 1.2.3, codes 1 and 1.2 match and 1.23
                // does not. Categories already collected or already present are skipped.
                var parents = CategoriesRepository.Get().Where(c => c.VersionId == cat.VersionId
                                                                    && cat.Code.StartsWith(c.Code + ".")
                                                                    && !missingParents.Any(mp => mp.Id == c.Id) //if it's already in the list
                                                                    && !questionnaireCategories.Any(qc => qc.Id == c.Id));

                missingParents.AddRange(parents);
            }

            // Parent rows are built field by field, start unselected, and have no ParentId.
            items.AddRange(missingParents.GroupBy(c => c.Id).Select(g => g.FirstOrDefault())
                .Select(c => new CategoryViewModel
                {
                    Id = c.Id,
                    VersionId = c.VersionId,
                    Code = c.Code,
                    Guidance = c.Guidance,
                    Name = c.Name
                }));

            // Ticking or clearing an item applies the same state to every other item whose code
            // starts with its code followed by a dot. Each child's setter then cascades further down.
            items.OrderBy(c=>c.Code, new SortComparer()).ForEach(c =>
            {
                // The handler reads Items when the change happens, so it sees every row added
                // below. The cc.Id guard stops a row from matching itself.
                c.SelectedChanged += delegate (object sender, EventArgs e)
                {
                    var item = sender as CategoryViewModel;

                    Items.Where(cc => cc.Id != item.Id && cc.Code.StartsWith(item.Code + ".")).ForEach(cc => cc.IsSelected = item.IsSelected);
                };
                Items.Add(c);
            });

            // Raised once after filling, so bindings pick up the new list.
            RaisePropertyChanged(nameof(AllSelected));
            RaisePropertyChanged(nameof(CanGoNext));
        }

        private async void OnNextPage()
        {
            // Items is passed whole, with selected and unselected rows alike.
            var parameters = new NavigationParameters {
                { "q", _questionnaire },
                { "criteria", _criteria },
                { "categories", Items },
                { "qid", _questionnaire.Id },
                { "qvid", _questionnaire.VersionId }
            };
            // A relative Uri is relative navigation in Prism even with a leading slash, so
            // RequirementsPage is pushed onto this stack and its GoBack returns here.
            var backPath = $"/RequirementsPage";
            var url = new Uri(backPath, UriKind.Relative);
            await NavigationService.NavigateAsync(url, parameters);
        }

        protected override async void GoBack()
        {
            // Bound through PreviousPage. It pops this page.
            await NavigationService.GoBackAsync();
        }
    }
}
