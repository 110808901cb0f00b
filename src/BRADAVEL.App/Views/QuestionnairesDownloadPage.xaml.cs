/*
 * Drives the questionnaire download screen. Back navigation is intercepted so that a running
 * download, read from the view model's IsDownloading, is only abandoned after the user confirms in
 * a dialog. Leaving the page cancels the view model's CancellationTokenSource and sends
 * "updateCards" through MessagingCenter. The three filter pickers share one handler that remembers
 * each picker's last value and passes only real changes to the view model.
 */
using Prism.Services;
using System;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnairesDownloadPage : ContentPage
    {
        /// <summary>
        /// Casts BindingContext on each access, so the binding context must already be a
        /// QuestionnairesDownloadPageViewModel when any handler below runs.
        /// </summary>
        QuestionnairesDownloadPageViewModel ViewModel => (QuestionnairesDownloadPageViewModel)BindingContext;

        readonly TranslateExtension _translate;
        readonly IPageDialogService _dialogService;

        public QuestionnairesDownloadPage(IPageDialogService dialogService)
        {
            InitializeComponent();
            _dialogService = dialogService;
            _translate = new TranslateExtension();
            BtnToggleFilters.Text = _translate.GetTranslation("Filters", "Filter", false);
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var canLeave = !ViewModel.IsDownloading;
                if (!canLeave)
                {
                    canLeave = await _dialogService.DisplayAlertAsync("", _translate.GetTranslation("CancelDownload", "Cancel download?", false), _translate.GetTranslation("Yes", "Yes", false), _translate.GetTranslation("Back", "Back", false));
                }
                if (canLeave)
                {
                    base.OnBackButtonPressed();
                    await Navigation.PopAsync();
                }
            });

            // Returning true stops the default back action at once; the queued code pops the page
            // later, and only if no download is running or the user chose Yes.
            return true;
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, not only on back navigation, so the token is cancelled
            // whenever the page leaves view.
            ViewModel.CancellationTokenSource.Cancel();
            base.OnDisappearing();
            MessagingCenter.Send(new object(), "updateCards");
        }

        /// <summary>
        /// Last value passed on for each picker; resetting them to empty lets the same value be
        /// sent again after the filters are cleared.
        /// </summary>
        string _country = "";
        string _assessment = "";
        string _level = "";

        private void BtnClearFilters_Clicked(object sender, EventArgs e)
        {
            _country = _assessment = _level = "";
            ViewModel.ClearFilters();
        }

        private void FilterChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            var item = "";
            var type = "";
            var update = false;
            if (picker.Equals(DropFilterCountries) && (string)picker.SelectedItem != _country)
            {
                _country = (string)picker.SelectedItem;
                item = _country;
                type = "country";
                update = true;
            }
            else if (picker.Equals(DropFilterAssessments) && (string)picker.SelectedItem != _assessment)
            {
                _assessment = (string)picker.SelectedItem;
                item = _assessment;
                type = "assessment";
                update = true;
            }
            else if (picker.Equals(DropFilterLevels) && (string)picker.SelectedItem != _level)
            {
                _level = (string)picker.SelectedItem;
                item = _level;
                type = "level";
                update = true;
            }

            // Selecting the same level twice in a row calls UpdateFilters("level", value) once;
            // the second event matches _level and leaves update false.
            if (update)
                ViewModel.UpdateFilters(type, item);
        }
    }
}
