/*
 * A ViewCell whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionDateTimeViewCell : ViewCell
    {
        public QuestionDateTimeViewCell ()
        {
            // Creates the XAML-declared controls, which don't exist until this call runs.
            InitializeComponent ();
        }
    }
}
