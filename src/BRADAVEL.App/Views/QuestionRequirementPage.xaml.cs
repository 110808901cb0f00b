/*
 * Code-behind for a XAML page compiled at build time; it only builds its controls.
 */
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionRequirementPage {

        public QuestionRequirementPage () {
            // Creates the XAML-declared controls; named elements stay unset until this runs.
            InitializeComponent ();
        }
    }
}
