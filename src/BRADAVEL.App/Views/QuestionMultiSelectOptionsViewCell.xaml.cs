/*
 * Code-behind for a cell whose content comes entirely from XAML compiled at build time.
 */
using Prism.Mvvm;
using BRADAVEL.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionMultiSelectOptionsViewCell : ViewCell
    {
        public QuestionMultiSelectOptionsViewCell()
        {
            // Loads that XAML into the cell.
            InitializeComponent();
        }
    }
}
