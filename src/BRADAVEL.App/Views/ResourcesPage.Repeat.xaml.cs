/*
 * Code-behind for a tabbed page whose tabs and layout are declared in compiled XAML.
 */
using BRADAVEL.Core.ViewModels;
using BRADAVEL.Data.Translation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcesPage : TabbedPage
    {
        public ResourcesPage()
        {
            // Builds the XAML-declared children; without this call the page has none of its
            // declared tabs.
            this.InitializeComponent();
        }
    }
}
