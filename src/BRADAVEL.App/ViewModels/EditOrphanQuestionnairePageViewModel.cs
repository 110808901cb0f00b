/*
 * Lets the user edit the author, location and description of an existing questionnaire stored in
 * the local Realm database. OnNavigatedTo loads the questionnaire named by the "qid" parameter and
 * copies its three fields into bindable properties. The Save command validates them and writes
 * them back in one Realm write transaction, while Cancel asks for confirmation first. Both end in
 * GoBack, which replaces the navigation stack with the questionnaire card listing. OnNavigatedTo
 * must run before Save, since Save writes to the questionnaire loaded there.
 */
#region Using

using Prism.Navigation;
using Prism.Services;
using System;
using System.Windows.Input;
using BRADAVEL.App.Constants;
using Keys = BRADAVEL.App.TranslationKeys;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Xamarin.Forms;

#endregion

namespace BRADAVEL.App.ViewModels
{
    public class EditOrphanQuestionnairePageViewModel : BasePageViewModel
    {
        #region Fields

        private readonly IQuestionnaireRepository _questionnaireRepository;

        private readonly IPageDialogService _dialogService;

        private readonly INavigationService _navigationService;

        private string _questionnaireId;
        private Questionnaire _questionnaire;
        private string _author;
        private string _location;
        private string _description;
        private readonly TranslateExtension _translate;

        #endregion

        #region Properties
        public string AuthorName
        {
            get { return _author; }
            set { SetProperty(ref _author, value); }
        }

        public string LocationName
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public string WaitText { get; set; }

        public ICommand Save { get; private set; }

        public ICommand Cancel { get; private set; }

        #endregion

        #region Localization
        /// <summary>
        /// English texts passed to GetTranslation as its second argument; the constructor
        /// overwrites each one, which readonly fields allow inside a constructor.
        /// </summary>
        private readonly string _ok = "Ok";
        private readonly string _warning = "Warning";
        private readonly string _error = "Error";
        private readonly string _cancel = "Cancel";
        private readonly string _allFieldsMandatory = "All fields marked with * are mandatory.";
        private readonly string _cancelMessage = "Do you really wish to cancel? All your work regarding this questionnaire will be lost.";
        #endregion

        public EditOrphanQuestionnairePageViewModel(IQuestionnaireRepository questionnaireRepository, IPageDialogService dialogService, INavigationService navigationService)
        {
            _questionnaireRepository = questionnaireRepository;
            _dialogService = dialogService;
            _navigationService = navigationService;
            _translate = new TranslateExtension();
            _ok = _translate.GetTranslation("OK", _ok);
            _cancel = _translate.GetTranslation(Keys.Cancel, _cancel);
            _warning = _translate.GetTranslation(Keys.Warning, _warning);
            _error = _translate.GetTranslation(Keys.Error, _error);
            _allFieldsMandatory = _translate.GetTranslation(Keys.AllFieldsMandatoryMessage, _allFieldsMandatory);
            _cancelMessage = _translate.GetTranslation(Keys.CancelOrphanCreationMessage, _cancelMessage);

            Save = new Command(OnSave);
            Cancel = new Command(OnCancel);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The properties hold copies, so edits stay off the stored record until Save writes
            // them back.
            _questionnaireId = (string)parameters["qid"];
            _questionnaire = _questionnaireRepository.Get(_questionnaireId);
            AuthorName = _questionnaire.AuthorName;
            LocationName = _questionnaire.LocationName;
            Description = _questionnaire.Description;
        }

        async void OnSave()
        {
            if (IsValid())
            {
                // Realm objects can only be changed inside a write transaction, and the three
                // assignments are committed together.
                _questionnaire.Realm.Write(() =>
                {
                    _questionnaire.AuthorName = AuthorName;
                    _questionnaire.LocationName = LocationName;
                    _questionnaire.Description = Description;
                });
                GoBack();
            }
            else
            {
                await _dialogService.DisplayAlertAsync(_error, _allFieldsMandatory, _ok);
            }
        }

        async void OnCancel()
        {
            // DisplayAlertAsync with accept and cancel labels returns true only when the accept
            // button, here OK, is pressed, so choosing Cancel keeps the user on the page with the
            // edits intact.
            if (await _dialogService.DisplayAlertAsync(_warning,
                _cancelMessage,
                _ok, _cancel))
                GoBack();
        }

        private bool IsValid()
        {
            // Description may be empty; only location and author are required, and whitespace-only
            // text counts as empty. Example: an author of "  " fails validation even with a
            // location set.
            return !string.IsNullOrWhiteSpace(LocationName) && !string.IsNullOrWhiteSpace(AuthorName);
        }

        protected async override void GoBack()
        {
            // The leading slash makes this an absolute Prism navigation that rebuilds the stack as
            // MainPage, then NavigationPage, then the listing page, instead of popping back.
            await _navigationService.NavigateAsync(
                $"/{Constants.Constants.Pages.MainPage}/"
                + $"{Constants.Constants.Pages.NavigationPage}/"
                + "QuestionnairesCardListing");
        }
    }
}
