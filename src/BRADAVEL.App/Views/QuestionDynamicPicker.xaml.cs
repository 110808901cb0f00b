/*
 * List cell whose layout comes from its compiled XAML; the constructor here only loads that
 * layout.
 */
using BRADAVEL.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionDynamicPicker : ViewCell
    {
        public QuestionDynamicPicker()
        {
            // Builds the XAML-declared controls; named elements stay unset until this call runs.
            InitializeComponent();
        }
    }
}
