/*
 * Shared selection logic for pages that list requirement-family rows of type T1. Subclasses fill
 * Items, set Header and Guidance, and assign GoToNextPage and PreviousPage, which are not assigned
 * here. This class reads the questionnaire from the "q" parameter and supplies ToggleAll, which
 * flips one row or the whole list and then re-raises AllSelected and CanGoNext.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using BRADAVEL.App.Data;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    public class BaseRequirementFamilyMemberPageViewModel<T1, T2> : BaseQuestionnaireComponentViewModel where T1 : RequirementFamilyMemberViewModel<T2> where T2 : Model.IRequirementsFamilyMemberModel
    {
        protected readonly INavigationService NavigationService;
        protected TranslateExtension _translate;
        protected readonly ICategoriesGeneralRepository CategoriesRepository;
        protected readonly ICriteriaGeneralRepository CriteriaRepository;
        protected Model.Questionnaire _questionnaire;

        public string Header { get; set; }
        public string Guidance { get; set; }

        /// <summary>
        /// These two are computed on every read and refresh only when something raises their names.
        /// On an empty list AllSelected is true and CanGoNext is false.
        /// </summary>
        public bool AllSelected => Items.All(i => i.IsSelected);

        public bool CanGoNext => Items.Any(i => i.IsSelected);

        public IList<T1> Items { get; set; }

        public ICommand ToggleAll
        {
            get;
            protected set;
        }

        public ICommand GoToNextPage
        {
            get;
            protected set;
        }

        public ICommand PreviousPage
        {
            get;
            protected set;
        }

        public BaseRequirementFamilyMemberPageViewModel(INavigationService navigationService, 
                                                        ICategoriesGeneralRepository categoriesRepository,
                                                        ICriteriaGeneralRepository criteriaRepository)
        {
            NavigationService = navigationService;

            ToggleAll = new Command<T1>(OnToggleAll);
            _translate = new TranslateExtension();

            CategoriesRepository = categoriesRepository;
            CriteriaRepository = criteriaRepository;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The as-cast leaves _questionnaire null when "q" holds something else. Overrides that
            // use it call this first.
            _questionnaire = parameters["q"] as Model.Questionnaire;
        }

        protected void OnToggleAll(T1 c)
        {
            // A row argument flips only that row. Setting IsSelected also fires that row's
            // SelectedChanged, so subclass handlers run too.
            if (c != null)
            {
                c.IsSelected = !c.IsSelected;

                RaisePropertyChanged(nameof(AllSelected));
            }

            else
            {
                // Selects all unless every row is already selected. With 2 of 3 ticked, all 3
                // become ticked, and with 3 of 3 all are cleared. On an empty list All is true and
                // nothing changes.
                if (Items.All(i => i.IsSelected))
                {
                    Items.ForEach(i => i.IsSelected = false);

                }

                else
                {
                    Items.ForEach(i => i.IsSelected = true);
                }

                RaisePropertyChanged(nameof(AllSelected));
            }

            RaisePropertyChanged(nameof(CanGoNext));
        }
    }
}
