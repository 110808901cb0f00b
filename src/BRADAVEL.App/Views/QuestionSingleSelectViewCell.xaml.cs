/*
 * Code-behind for a view cell whose XAML layout is compiled at build time and built on
 * construction.
 */
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionSingleSelectViewCell
    {
        public QuestionSingleSelectViewCell()
        {
            InitializeComponent();
        }
    }
}
