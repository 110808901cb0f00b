/*
 * Hands the hardware back button to the bound view model's Cancel command, so the page never
 * navigates back on its own.
 */
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrphanQuestionnairePage : ContentPage
    {
        /// <summary>
        /// Casts BindingContext on each access, so it must already be this view model type when
        /// back is pressed.
        /// </summary>
        OrphanQuestionnairePageViewModel ViewModel => (OrphanQuestionnairePageViewModel)this.BindingContext;
        public OrphanQuestionnairePage()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            ViewModel.Cancel.Execute(null);

            // Returning true marks the press handled and suppresses the default back navigation.
            return true;
        }
    }
}
