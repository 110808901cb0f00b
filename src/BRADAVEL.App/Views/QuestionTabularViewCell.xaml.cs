/*
 * A Xamarin.Forms list cell whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionTabularViewCell : ViewCell
    {
        public QuestionTabularViewCell()
        {
            // Builds the XAML-declared views; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
