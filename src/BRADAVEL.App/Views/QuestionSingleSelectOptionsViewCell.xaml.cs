/*
 * Code-behind for a cell whose layout is declared in XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionSingleSelectOptionsViewCell
    {
        public QuestionSingleSelectOptionsViewCell()
        {
            // Builds the controls declared in the cell's XAML.
            InitializeComponent();
        }
    }
}
