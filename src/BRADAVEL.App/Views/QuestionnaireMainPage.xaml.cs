/*
 * Code-behind for a master-detail page where tapping the assessment element shows or hides a
 * button group, and tapping a list item passes that section to the view model's navigation
 * command.
 */
using BRADAVEL.App.Controls;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnaireMainPage : MasterDetailPage {

        public QuestionnaireMainPage() {
            InitializeComponent();
            MasterBehavior = MasterBehavior.SplitOnLandscape;
            assessmentBtn.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => {
                    btnGroup.IsVisible = !btnGroup.IsVisible;
                    // The chevron points down while the group is shown and right while it is
                    // hidden.
                    sectionBellows.Text = btnGroup.IsVisible ? FontAwesome.FAChevronDown : FontAwesome.FAChevronRight;
                })
            });
        }

        void ListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e) {
            var viewModel = (QuestionnaireMainPageViewModel)BindingContext;
            // A tapped item that is not a SectionViewModel becomes null, and the command still
            // receives it.
            var currentItem = e.Item as SectionViewModel;
            viewModel.NavigateSectionCommand.Execute(currentItem);
        }
    }
}
