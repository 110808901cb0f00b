/*
 * Code-behind that lets a tapped header show or hide a recap scroll view, sends the hardware back
 * button through backBtn's command, and expands guidance for a list item.
 */
#pragma warning disable 1591

namespace BRADAVEL.App.Views {
	
	
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class RequirementsPage : global::Xamarin.Forms.ContentPage {
		
		public RequirementsPage() {
			this.InitializeComponent();
			showHideLabel.Text = "Criteria and Categories";
			showHideButton.Text = FontAwesome.FAChevronRight;
			this.showHideContainer.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer { Command = new Xamarin.Forms.Command(ToggleBellows) });
		}
		
		/// <summary>
		/// Returning true marks the press as handled, so leaving the page happens only through
		/// backBtn's command.
		/// </summary>
		protected override bool OnBackButtonPressed() {
			backBtn.Command.Execute(null);
			return true;
		}
		
		private void ToggleBellows() {
			// The icon is set from the visibility before it flips: right means hidden, down means
			// shown.
			if (this.recapScroll.IsVisible) {
				showHideButton.Text = FontAwesome.FAChevronRight;
			}
			else {
				showHideButton.Text = FontAwesome.FAChevronDown;
			}
			this.recapScroll.IsVisible = !this.recapScroll.IsVisible;
		}
		
		private void Button_Clicked(object sender, System.EventArgs e) {
			Xamarin.Forms.Button button = sender as Xamarin.Forms.Button;
			((BRADAVEL.App.ViewModels.RequirementViewModel)button.BindingContext).ToggleGuidance.Execute(null);
			(button.Parent.Parent.Parent.Parent as Xamarin.Forms.ViewCell).ForceUpdateSize();
		}
	}
}
