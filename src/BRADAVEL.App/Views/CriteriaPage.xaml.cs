/*
 * Routes page events to view-model commands: the hardware back button runs backBtn's command, the
 * switch runs ToggleAll on the page's CriteriaPageViewModel, and each row button toggles its
 * criterion's guidance, then resizes that row.
 */
using System;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CriteriaPage : ContentPage
    {
        public CriteriaPage()
        {
          InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            backBtn.Command.Execute(null);
            // Returning true suppresses default back navigation, leaving it to the command.
            return true;
        }

        private void Switch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            (this.BindingContext as CriteriaPageViewModel).ToggleAll.Execute(null); 
        }


        private void Button_Clicked(object sender, EventArgs e)
        {
            // The ViewCell is assumed four parents above the button; forcing its resize lets the
            // row re-measure after guidance toggles.
            Button btn = sender as Button;
            (btn.BindingContext as CriterionViewModel).ToggleGuidance.Execute(null);
            (btn.Parent.Parent.Parent.Parent as ViewCell).ForceUpdateSize();
        }
    }
}
