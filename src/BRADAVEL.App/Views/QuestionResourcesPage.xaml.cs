/*
 * Hides the navigation bar back button and routes the hardware back button to the view model's
 * return-to-questionnaire command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionResourcesPage : ContentPage
    {
        private QuestionResourcesPageViewModel ViewModel => (QuestionResourcesPageViewModel)this.BindingContext;

        public QuestionResourcesPage()
        {
            this.InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ReturnToQuestionnaire.Execute(null);

            // Returning true marks the press as handled, so Xamarin.Forms skips its own page pop.
            return true;
        }
    }
}
