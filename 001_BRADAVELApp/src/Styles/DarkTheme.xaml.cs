namespace BRADAVEL.App.Styles {
  [Xamarin.Forms.Xaml.XamlFilePath("Styles/DarkTheme.xaml")]
  public partial class DarkTheme : Xamarin.Forms.ResourceDictionary {
    public DarkTheme() {
      // Loads the colours and styles from DarkTheme.xaml; without this the dictionary stays empty.
      this.InitializeComponent();
    }
  }
}
