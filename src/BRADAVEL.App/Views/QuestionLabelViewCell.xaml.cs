/*
 * Code-behind for a cell whose layout lives entirely in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionLabelViewCell : ViewCell
    {
        public QuestionLabelViewCell()
        {
            // Builds the views that the XAML defines.
            InitializeComponent();
        }
    }
}
