/*
 * Tabbed dashboard page that listens for the view model's "showErrors" message and shows its error
 * text in a translated warning alert, at most once per page instance.
 */
using System;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMainPage : TabbedPage
    {
        private bool _hasPresentedWarning = false;
        private readonly TranslateExtension _translate;
        public DashboardMainPage()
        {
            InitializeComponent();
            _translate = new TranslateExtension();
            MessagingCenter.Subscribe<DashboardMainPageViewModel>(this, "showErrors", OnErrors);
        }

        async void OnErrors(DashboardMainPageViewModel dvm)
        {
            if (!_hasPresentedWarning && dvm != null && dvm.ErrorMessage != null)
            {
                // Set before the alert is awaited, so another message that arrives while the first
                // alert is still open is ignored.
                _hasPresentedWarning = true;
                await DisplayAlert(_translate.GetTranslation("Warning", "Warning", false), dvm.ErrorMessage, _translate.GetTranslation("OK", "Ok", false));
            }
        }
    }
}
