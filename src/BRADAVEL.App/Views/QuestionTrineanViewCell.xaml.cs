/*
 * Code-behind for a Xamarin.Forms list cell whose views come entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionTrineanViewCell : ViewCell
    {
        public QuestionTrineanViewCell()
        {
            // Named XAML elements stay null until this call builds the view tree.
            InitializeComponent();
        }
    }
}
