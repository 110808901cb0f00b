/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CapacityCalculator : ContentPage
    {
        public CapacityCalculator()
        {
            // Builds the page's controls from its XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
