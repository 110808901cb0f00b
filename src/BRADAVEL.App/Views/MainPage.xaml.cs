/*
 * Builds the main master-detail page and makes the assessments and tools headers toggle their
 * submenus on tap, setting each chevron to point down while open and right while closed.
 */
using BRADAVEL.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : MasterDetailPage
	{
		public MainPage()
		{
			// Must run before the handlers below, since the named controls exist only after it.
			InitializeComponent();

			MasterBehavior = MasterBehavior.SplitOnPortrait;

			assessmentBtn.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					AssesmentsSubMenu.IsVisible = !AssesmentsSubMenu.IsVisible;
					assessmentsBellow.Text = AssesmentsSubMenu.IsVisible ? FontAwesome.FAChevronDown : FontAwesome.FAChevronRight;
				})
			});

			toolsBtn.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					ToolsSubMenu.IsVisible = !ToolsSubMenu.IsVisible;
					toolsBellow.Text = ToolsSubMenu.IsVisible ? FontAwesome.FAChevronDown : FontAwesome.FAChevronRight;
				})
			});
		}
	}
}
