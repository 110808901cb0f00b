/*
 * A Xamarin.Forms view cell whose layout comes entirely from its compiled XAML.
 */
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionMultiSelectViewCell : ViewCell
    {
        public QuestionMultiSelectViewCell()
        {
            // Builds the controls defined in the XAML; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
