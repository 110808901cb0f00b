/*
 * Hides the navigation bar's back button and sends the hardware back button to the bound view
 * model's Cancel command, so leaving the page goes through that command.
 */
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionCommentsPage : ContentPage
    {
        /// <summary>
        /// BindingContext must hold a QuestionCommentsPageViewModel before back is pressed.
        /// </summary>
        private QuestionCommentsPageViewModel ViewModel => (QuestionCommentsPageViewModel)BindingContext;

        public QuestionCommentsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.Cancel.Execute(null);
            // True marks the press as handled, so Xamarin.Forms does not pop the page itself.
            return true;
        }
    }
}
