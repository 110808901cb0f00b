/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionHeaderViewCell : ContentView
	{
		public QuestionHeaderViewCell ()
		{
			// Builds the XAML-declared children; without this call the view stays empty.
			InitializeComponent ();
		}
	}
}
