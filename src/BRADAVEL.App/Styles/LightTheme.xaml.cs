/*
 * Code-behind that fills this resource dictionary from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Styles
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // Without this call the dictionary holds no resources.
            InitializeComponent();
        }
    }
}
