/*
 * Page code-behind that sends hardware back presses to its bound view model and toggles a
 * section's guidance, resizing its list cell.
 */
using System;

using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionnaireSectionListPage : ContentPage
	{
		public string PageTitle { get; set; }

		private QuestionnaireSectionListPageViewModel ViewModel
		{
			get { return (QuestionnaireSectionListPageViewModel)this.BindingContext; }
		}

		public QuestionnaireSectionListPage()
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			ViewModel.ReturnToMainPage.Execute(null);
			// Returning true consumes the press, so default back navigation doesn't also run.
			return true;
		}

		private void Button_Clicked(object sender, EventArgs e)
		{
			var button = sender as Button;
			var model = button.BindingContext as SectionViewModel;
			model.ToggleGuidanceCommand.Execute(null);
			// Five Parent hops must match the XAML nesting to reach the ViewCell; resizing lets
			// the row's height follow the toggled guidance.
			ViewCell cell = button.Parent.Parent.Parent.Parent.Parent as ViewCell;
			cell.ForceUpdateSize();
		}
	}
}
