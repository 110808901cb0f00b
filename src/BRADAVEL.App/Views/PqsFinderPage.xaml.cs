/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views {
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class PqsFinderPage : ContentPage {
        
        public PqsFinderPage() {
            // Builds the controls declared in the XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
