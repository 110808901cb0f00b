/*
 * Code-behind that hands connectivity changes, back-button presses and language-picker focus
 * events to the view model held in BindingContext, listening for connectivity only while the page
 * is shown.
 */
using BRADAVEL.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettingsPage : ContentPage
    {
        private UserSettingsPageViewModel ViewModel => (UserSettingsPageViewModel)BindingContext;
        
        public UserSettingsPage()
        {
            InitializeComponent();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing so the static event stops calling this
            // page once it is hidden.
            Connectivity.ConnectivityChanged += ConnectivityChanged;
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Connectivity.ConnectivityChanged -= ConnectivityChanged;
        }
        
        private void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access counts as connected; Local or ConstrainedInternet gives
            // false.
            if (ViewModel != null) ViewModel.IsConnected = e.NetworkAccess == NetworkAccess.Internet;
        }



        protected override bool OnBackButtonPressed()
        {
            ViewModel.ReturnToListing.Execute(null);
            // Returning true cancels the default back navigation, leaving the view model's command
            // to decide where to go.
            return true;
        }

        private void OnLanguageSelected(object sender, FocusEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.LanguageSelected.Execute(null);
            }
        }
    }
}
