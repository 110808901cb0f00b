/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Prism.Mvvm;
using BRADAVEL.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionnaireCommentsPage : ContentPage
	{
		public QuestionnaireCommentsPage()
		{
			// Builds the XAML-defined content and assigns named elements, so it must run before
			// they are used.
			InitializeComponent();
		}
	}
}
