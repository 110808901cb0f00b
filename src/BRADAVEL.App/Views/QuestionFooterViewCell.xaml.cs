/*
 * Code-behind for a footer view that passes taps on its listed requirement items to the question
 * view model's navigation command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionFooterViewCell : ContentView
    {
        public QuestionFooterViewCell()
        {
            InitializeComponent();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var viewModel = ((View)sender).BindingContext as QuestionViewModel;
            var item = e.Item as RequirementViewModel;

            // The tapped requirement goes in as the command's parameter.
            viewModel.GotoRequirementPage.Execute(item);
        }
    }
}
