/*
 * Page whose layout is loaded from compiled XAML and which stays open when the hardware back
 * button is pressed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnaireAttachmentsPage : ContentPage {

        public QuestionnaireAttachmentsPage() {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed() {
            // Returning true marks the press as handled, so Xamarin.Forms does not navigate back
            // from this page.
            return true;
        }
    }
}
