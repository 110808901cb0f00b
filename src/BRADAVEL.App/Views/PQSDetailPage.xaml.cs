/*
 * Code-behind for a XAML page whose constructor only loads its compiled markup.
 */
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PQSDetailPage
  {
    public PQSDetailPage()
    {
      // Builds the controls declared in the page's XAML.
      InitializeComponent();
    }
  }
}
