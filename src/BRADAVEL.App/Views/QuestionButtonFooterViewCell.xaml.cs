/*
 * Code-behind for a XAML content view compiled at build time; it only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionButtonFooterViewCell : ContentView
    {
        public QuestionButtonFooterViewCell()
        {
            // Builds the child elements from the XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
