/*
 * A Xamarin.Forms list cell whose content is defined in its XAML-compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BRADAVEL.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionDateViewCell : ViewCell
	{
		public QuestionDateViewCell()
		{
			// Builds the cell's views from the XAML; named elements exist only afterward.
			InitializeComponent();
		}
	}
}
