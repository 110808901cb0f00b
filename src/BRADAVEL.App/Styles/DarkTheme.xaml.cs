/*
 * Resource dictionary filled from its paired XAML markup when constructed.
 */
namespace BRADAVEL.App.Styles {
  public partial class DarkTheme : Xamarin.Forms.ResourceDictionary {
    public DarkTheme() {
      // Without this call the dictionary holds no resources.
      this.InitializeComponent();
    }
  }
}
