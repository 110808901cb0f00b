/*
 * Code-behind for a Xamarin.Forms page listing questionnaire cards. The constructor translates
 * button captions and action-sheet labels. A tapped card opens an action sheet whose options
 * depend on the card's conflicts, orphan flag, platform and completion status, and the chosen
 * label is sent to a view-model method. The filter pickers store their last value in fields so
 * that only real changes reach UpdateFilters, and clearing the filters resets those fields. The
 * view model is read by casting BindingContext, so most handlers need it set before they run.
 */
using System;

using Prism.Unity;
using Prism.Navigation;

using BRADAVEL.App.ViewModels;
using BRADAVEL.App.Model;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Controls;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnairesCardListing : ContentPage
    {
        /// <summary>
        /// Created in the constructor and used again later for the upload alert texts.
        /// </summary>
        readonly TranslateExtension _translate;

        /// <summary>
        /// Casts the binding context on each access. The result is null when no context is set, so
        /// unguarded calls such as ViewModel.ClearFilters then throw.
        /// </summary>
        QuestionnairesCardListingViewModel ViewModel => (QuestionnairesCardListingViewModel)this.BindingContext;

        /// <summary>
        /// English fallbacks for GetTranslation. After construction these fields hold the displayed
        /// labels, and ShowCardActionSheet matches the returned text against them in order. If two
        /// labels translate to the same text, only the first matching branch can be reached.
        /// </summary>
        private string _cancel = "Cancel";
        private string _export = "Export";
        private string _share = "Share";
        private string _open = "Open";
        private string _markAsComplete = "Mark as Complete";
        private string _unMarkAsComplete = "Unmark as Complete";
        private string _upload = "Upload";
        private string _remove = "Remove";
        private string _yes = "Yes";
        private string _no = "No";
        private string _exitMessage = "Are you sure you want to exit?";
        private string _ok = "Ok";
        private string _resolveConflicts = "Resolve Conflicts";
        private string _edit = "Edit";

        /// <summary>
        /// Last value selected in each filter picker. An empty string means no value has been
        /// picked since the page was built or the filters were cleared.
        /// </summary>
        private string _country = "";
        private string _assessment = "";
        private string _level = "";
        private string _status = "";

        public QuestionnairesCardListing()
        {
            InitializeComponent();

            _translate = new TranslateExtension();

            // Only UWP and tablets get these three captions set here. On other devices the text is
            // not changed by this code.
            if (Device.RuntimePlatform == "UWP" || DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                BtnAddQuestionnaire.Text = _translate.GetTranslation("CreateBtn", "Create");
                BtnImport.Text = _translate.GetTranslation("ImportLink", "Import");
                BtnDownload.Text = _translate.GetTranslation("DownloadBtn", "Download");
            }
            BtnToggleFilters.Text = _translate.GetTranslation("Filters", "Filter");

            // Each field's current English value is passed as the fallback, so a missing
            // translation keeps the default.
            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _export = _translate.GetTranslation("Export", _export);
            _share = _translate.GetTranslation("Share", _share);
            _open = _translate.GetTranslation("Open", _open);
            _markAsComplete = _translate.GetTranslation("MarkAsComplete", _markAsComplete);
            _unMarkAsComplete = _translate.GetTranslation("UnMarkAsComplete", _unMarkAsComplete);
            _upload = _translate.GetTranslation("Upload", _upload);
            _remove = _translate.GetTranslation("Remove", _remove);
            _yes = _translate.GetTranslation("Yes", _yes);
            _exitMessage = _translate.GetTranslation("ExitAppMessage", _exitMessage);
            _no = _translate.GetTranslation("No", _no);
            _ok = _translate.GetTranslation("OK", _ok);
            _resolveConflicts = _translate.GetTranslation("ResolveConflicts", _resolveConflicts);
            _edit = _translate.GetTranslation("Edit", _edit);
        }

        /// <summary>
        /// DisplayActionSheet returns the text of the button pressed. The title is empty and there
        /// is no destructive button. The returned text is matched against the label fields to pick
        /// a view-model call, always passing the card's Id and usually its VersionId.
        /// </summary>
        private async void ShowCardActionSheet(QuestionnaireCardViewModel card)
        {
            string action;

            // A card with conflicts offers only Resolve Conflicts or Remove, whatever its other
            // flags are.
            if (card.HasConflicts)
            {
                action = await DisplayActionSheet(string.Empty, _cancel, null,
                  _resolveConflicts,
                  _remove);
            }
            else
            {
                // Only orphan cards get the Edit option.
                if (card.IsOrphan)
                {
                    // Export is offered only on UWP. Every other branch leaves it out.
                    if (Device.RuntimePlatform == "UWP")
                    {
                        // Completion is found by comparing the status string with
                        // QuestionnaireStatus.Complete.Name. A complete card is offered Unmark,
                        // any other status gets Mark.
                        if (card.Status == QuestionnaireStatus.Complete.Name)
                        {

                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                               _open,
                               _edit,
                               _share,
                               _export,
                               _unMarkAsComplete,
                               _upload,
                               _remove);
                        }
                        else
                        {
                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                              _open,
                              _edit,
                              _share,
                              _export,
                              _markAsComplete,
                              _upload,
                              _remove);
                        }
                    }
                    else
                    {

                        if (card.Status == QuestionnaireStatus.Complete.Name)
                        {

                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                               _open,
                               _edit,
                               _share,
                               _unMarkAsComplete,
                               _upload,
                               _remove);
                        }
                        else
                        {
                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                              _open,
                              _edit,
                              _share,
                              _markAsComplete,
                              _upload,
                              _remove);
                        }
                    }


                }
                else
                {
                    if (Device.RuntimePlatform == "UWP")
                    {
                        if (card.Status == QuestionnaireStatus.Complete.Name)
                        {

                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                               _open,
                               _share,
                               _export,
                               _unMarkAsComplete,
                               _upload,
                               _remove);
                        }
                        else
                        {
                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                              _open,
                              _share,
                              _export,
                              _markAsComplete,
                              _upload,
                              _remove);
                        }
                    }
                    else
                    {

                        if (card.Status == QuestionnaireStatus.Complete.Name)
                        {

                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                               _open,
                               _share,
                               _unMarkAsComplete,
                               _upload,
                               _remove);
                        }
                        else
                        {
                            action = await DisplayActionSheet(string.Empty, _cancel, null,
                              _open,
                              _share,
                              _markAsComplete,
                              _upload,
                               _remove);
                        }
                    }
                }
            }

            // A result that matches no label, such as the Cancel text, falls through every branch
            // and does nothing.
            if (action == _open)
            {
                ViewModel.OpenQuestionnaire(card.Id, card.VersionId);
            }
            else if (action == _edit)
            {
                ViewModel.OnEdit(card.Id);
            }
            else if (action == _share)
            {
                // OnShare is the only view-model call in this chain that is awaited.
                await ViewModel.OnShare(card.Id, card.VersionId);
            }
            else if (action == _export)
            {
                ViewModel.OnExport(card.Id, card.VersionId);
            }
            else if (action == _markAsComplete || action == _unMarkAsComplete)
            {
                // Mark and Unmark both lead to the same MarkAsComplete call, so the view model
                // decides which way the status goes.
                ViewModel.MarkAsComplete(card.Id, card.VersionId);
            }
            else if (action == _upload)
            {
                // Upload needs full internet access. Any other NetworkAccess value shows a warning
                // and stops before the confirmation.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert(string.Empty, _translate.GetTranslation("NoInternetConnectionWarning", "Warning: Not able to acquire an internet connection, please try again later"), _ok);
                }
                else
                {
                    // ConfigureAwait(true) resumes on the captured context, so the login and
                    // upload calls after it start from the same context as the dialog.
                    bool confirmed = await DisplayAlert(_translate.GetTranslation("Confirmation", "Confirmation"), _translate.GetTranslation("QuestionnaireUploadMessage", "The questionnaire will be uploaded to the central database. This operation may take a few minutes to complete. Confirm?"), _ok, _cancel).ConfigureAwait(true);

                    if (confirmed)
                    {
                        // The upload runs only after the user confirms and the login returns true.
                        // A failed login ends the action silently.
                        var isAuthorized = await ViewModel.Authentication.Login();

                        if (isAuthorized)
                        {
                            ViewModel.OnUpload(card.Id, card.VersionId);
                        }
                    }

                }
            }
            else if (action == _remove)
            {
                ViewModel.RemoveQuestionnaire(card.Id, card.VersionId);
            }
            else if (action == _resolveConflicts)
            {
                ViewModel.OnResolveConflicts(card.Id, card.VersionId);
            }
        }

        /// <summary>
        /// The sender is matched by reference against the four filter pickers. For example, picking
        /// "Peru" in the country picker while _country is "" stores "Peru" and calls
        /// UpdateFilters("country", "Peru"). Picking "Peru" again calls nothing. A sender that
        /// matches no picker also leaves blChanged false.
        /// </summary>
        private void Filter_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            string strItem = "";
            string strFilterType = "";
            bool blChanged = false;

            // A null SelectedItem also differs from the stored empty string, so it counts as a
            // change.
            if (picker.Equals(this.DropFilterCountries) && (string)picker.SelectedItem != this._country)
            {

                this._country = (string)picker.SelectedItem;
                strItem = this._country;
                strFilterType = "country";
                blChanged = true;
            }
            else if (picker.Equals(this.DropFilterAssessments) && (string)picker.SelectedItem != this._assessment)
            {

                this._assessment = (string)picker.SelectedItem;
                strItem = this._assessment;
                strFilterType = "assessment";
                blChanged = true;
            }
            else if (picker.Equals(this.DropFilterLevels) && (string)picker.SelectedItem != this._level)
            {

                this._level = (string)picker.SelectedItem;
                strItem = this._level;
                strFilterType = "level";
                blChanged = true;
            }
            else if (picker.Equals(this.DropFilterStatus) && (string)picker.SelectedItem != this._status)
            {
                this._status = (string)picker.SelectedItem;
                strItem = this._status;
                strFilterType = "status";
                blChanged = true;
            }

            // The null-conditional skips the update when no binding context is set.
            if (blChanged) { ViewModel?.UpdateFilters(strFilterType, strItem); }
        }

        private void BtnClearFilters_Clicked(object sender, EventArgs e)
        {

            // Resetting the stored values makes the next pick in any picker count as a change,
            // even if it is the value selected before.
            this._country = this._assessment = this._level = this._status = "";
            ViewModel.ClearFilters();
        }

        /// <summary>
        /// The close call is resolved through DependencyService, so each platform must register an
        /// IPlatformHelper for it to work.
        /// </summary>
        private async void ShowExitDialog()
        {
            var confirm = await DisplayAlert(string.Empty, this._exitMessage, this._yes, this._no);
            if (confirm)
            {
                DependencyService.Get<IPlatformHelper>().CloseApp();
            }
        }

        /// <summary>
        /// On Android, returning true consumes the back press so the page is not popped. The exit
        /// dialog is started without being awaited. Other platforms return false and keep the
        /// default back behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "Android")
            {
                ShowExitDialog();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs each time the page appears. Resources are synchronized only when NetworkAccess
        /// reports full internet access.
        /// </summary>
        private void ThePage_Appearing(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                ViewModel.SynchronizeResources();
            }
        }

        /// <summary>
        /// The tapped item is cast with as. ShowCardActionSheet reads the card's properties, so
        /// items that are not QuestionnaireCardViewModel instances would fail there.
        /// </summary>
        private void ListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var card = e.Item as QuestionnaireCardViewModel;

            ShowCardActionSheet(card);
        }
    }
}
