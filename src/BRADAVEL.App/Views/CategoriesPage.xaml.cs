/*
 * Category page code-behind: hardware back uses the page's back command, and a row button runs its
 * view model's guidance command, then resizes the row.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;
using BRADAVEL.App.Controls;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryPage : ContentPage
    {
        public CategoryPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press handled, so the default back navigation doesn't also
            // run.
            backBtn.Command.Execute(null);
            return true;
        }

        void Button_Clicked(object sender, System.EventArgs e)
        {
            var expandButton = sender as Button;
            var viewModel = expandButton.BindingContext as CategoryViewModel;
            // ForceUpdateSize on the ViewCell four parents up re-measures the row so its height
            // matches the toggled content.
            viewModel.ToggleGuidance.Execute(null);
            (expandButton.Parent.Parent.Parent.Parent as ViewCell).ForceUpdateSize();
        }
    }
}
