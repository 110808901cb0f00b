/*
 * A Xamarin.Forms page whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnaireFlagsPage : ContentPage
    {
        public QuestionnaireFlagsPage()
        {
            // Builds the XAML-declared controls, which stay null until this runs.
            InitializeComponent();
        }
    }
}
