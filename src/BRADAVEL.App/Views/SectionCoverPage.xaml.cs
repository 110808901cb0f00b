/*
 * Code-behind for a section cover page that sends hardware back presses to its view model and
 * resizes list rows when guidance is toggled.
 */
using Prism.Mvvm;
using System;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionCoverPage : ContentPage
    {
        SectionCoverPageViewModel ViewModel => (SectionCoverPageViewModel)BindingContext;
        public string PageTitle { get; set; }

        public SectionCoverPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ReturnToSectionList.Execute(null);

            // Returning true suppresses the default back navigation, leaving it to the view model
            // command.
            return true;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Toggles guidance on the row's SectionViewModel, then walks five parents up to the
            // enclosing ViewCell and forces it to remeasure so its height fits the changed
            // content.
            var button = (sender as Button);
            ((SectionViewModel)button.BindingContext).ToggleGuidanceCommand.Execute(null);
            (((button.Parent.Parent.Parent).Parent.Parent) as ViewCell).ForceUpdateSize();
        }
    }
}
