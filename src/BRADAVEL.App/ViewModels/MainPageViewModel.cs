/*
 * Backs the main menu page with commands that navigate to sections, clear all local
 * questionnaires, start a new orphan questionnaire, start an import and open the download page.
 * Dialog labels are translated once in the constructor, with English literals as the second
 * argument to GetTranslation. Most handlers either show a dialog or reset the navigation stack to
 * a path under MainPage and NavigationPage. The download command instead requires internet access
 * and a successful login before pushing its page onto the current stack. The view model also
 * listens for a translation update from the settings page and rebuilds the settings route.
 */
#region Using

using System;
using System.Windows.Input;
using Prism;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Essentials;
using BRADAVEL.App.Services;
using BRADAVEL.App.Constants;
using Keys = BRADAVEL.App.TranslationKeys;
using System.Linq;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;

#endregion

namespace BRADAVEL.App.ViewModels
{
    public class MainPageViewModel : BasePageViewModel
    {
        #region Fields
        private readonly IPageDialogService _pageDialogService;
        private readonly IQuestionnaireRepository _questionnairesRepo;
        private readonly TranslateExtension _translate;
        #endregion

        #region Properties

        /// <summary>
        /// Holds the structures an orphan questionnaire is built from; when it is empty,
        /// CreateNewQuestionnaire shows an error instead of navigating.
        /// </summary>
        private IOrphanQuestionnaireStructureRepository _orphanQuestionnaireStructureRepository { get; }
        internal IAuthentication Authentication { get; }
        public ICommand RemoveAllQuestionnaires { get; set; }

        public ICommand CreateNewQuestionnaire { get; set; }
        public ICommand ImportQuestionnaire { get; set; }

        public ICommand GoToDownloads { get; set; }

        private INavigationService NavigationService { get; }

        /// <summary>
        /// Takes the target page path as its command parameter.
        /// </summary>
        public DelegateCommand<string> NavigateCommand { get; }
        #endregion

        #region Localization
        private readonly string _ok = "Ok";
        private readonly string _cancel = "Cancel";
        private readonly string _removeMessage = "Remove all questionnaires from device? Any unsynchronized work will be lost.";
        private readonly string _warning = "Warning";
        private readonly string _error= "Error";
        private readonly string _noNetWorkConnectionError= "No network connection available";
        private readonly string _noStructuresMessage = "There is no structure to create an orphan questionnaire.";
        #endregion

        public MainPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IQuestionnaireRepository questionnairesRepo, IOrphanQuestionnaireStructureRepository orphanQuestionnaireStructureRepository,
            IAuthentication authentication)
        {
            _questionnairesRepo = questionnairesRepo;
            _pageDialogService = pageDialogService;
            NavigationService = navigationService;
            _orphanQuestionnaireStructureRepository = orphanQuestionnaireStructureRepository;
            Authentication = authentication;
            _translate = new TranslateExtension();
            PageTitle = _translate.GetTranslation(Keys.MainPage, "Main Page");
            _ok = _translate.GetTranslation("OK", _ok);
            _cancel = _translate.GetTranslation(Keys.Cancel, _cancel);
            _warning = _translate.GetTranslation(Keys.Warning, _warning);
            _removeMessage = _translate.GetTranslation(Keys.RemoveAllMessage, _removeMessage);
            _error = _translate.GetTranslation(Keys.Error, _error);
            _noNetWorkConnectionError = _translate.GetTranslation(Keys.NoInternetConnectionWarning, _noNetWorkConnectionError);
            _noStructuresMessage = _translate.GetTranslation(Keys.NoOrphanStructuresMessage, _noStructuresMessage);

            NavigateCommand = new DelegateCommand<string>(OnNavigateCommandExecuted);
            RemoveAllQuestionnaires = new Command(OnRemoveAllQuestionnaires);
            CreateNewQuestionnaire = new Command(OnCreateNewQuestionnaire);
            ImportQuestionnaire = new Command(OnImportQuestionnaire);
            GoToDownloads = new Command(async () =>
            {
                // Only full internet access passes; a local or constrained connection also shows
                // the error.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await _pageDialogService.DisplayAlertAsync(_error, _noNetWorkConnectionError,
                        _ok
                        );
                    return;
                }
                
                // A false result from Login ends the command without navigating, and no dialog is
                // shown here for it.
                if(!await Authentication.Login())
                    return;

                // The path has no leading slash, so the page is pushed onto the current stack
                // rather than replacing it.
                await NavigationService
                    .NavigateAsync(
                        new Uri($"{Constants.Constants.Pages.QuestionnairesDownloadPage}", UriKind.Relative));
            }
            );


            // Deal with a wrong MasterDetailPage behavior that navigates to the first page on the navigation stack when going back from UserSettingsPage child pages.
            MessagingCenter.Subscribe<UserSettingsPageViewModel>(this, "updateTranslations", async (sender) =>
            {
                // An absolute path rebuilds the whole stack and ends on UserSettingsPage again,
                // instead of on whatever page sat first on the stack.
                await NavigationService.NavigateAsync($"/{Constants.Constants.Pages.MainPage}/"
                                                          + $"{Constants.Constants.Pages.NavigationPage}/"
                                                          + $"{Constants.Constants.Pages.UserSettingsPage}");
            });
        }

        private async void OnNavigateCommandExecuted(string path)
        {
            // The path is placed under the navigation page, and the leading slash makes the
            // navigation absolute, so the existing stack is replaced.
            await NavigationService.NavigateAsync(new Uri($"/{Constants.Constants.Pages.NavigationPage}/{path}", UriKind.Relative));
        }

        async void OnRemoveAllQuestionnaires()
        {
            if (await _pageDialogService.DisplayAlertAsync(
                _warning,
                _removeMessage,
                _ok, _cancel))
            {
                // Delete with no arguments runs only after OK is chosen, and the stack is then
                // reset to the listing page.
                _questionnairesRepo.Delete();
                await NavigationService.NavigateAsync(
                    $"/{Constants.Constants.Pages.MainPage}/{Constants.Constants.Pages.NavigationPage}/QuestionnairesCardListing");
            }
        }

        private async void OnCreateNewQuestionnaire()
        {
            // ToList reads all stored structures just to test whether at least one exists.
            bool isStructureFilled = _orphanQuestionnaireStructureRepository.Get().ToList().Any();

            if (isStructureFilled)
                await NavigationService.NavigateAsync(
                    $"/{Constants.Constants.Pages.MainPage}/{Constants.Constants.Pages.NavigationPage}/{Constants.Constants.Pages.OrphanQuestionnairePage}");
            else
                await _pageDialogService.DisplayAlertAsync(_error, _noStructuresMessage, _ok);
        }

        private async void OnImportQuestionnaire()
        {
            // Prism parses the string "action=import" into a parameter named action with the value
            // import, which the listing page receives when it is navigated to.
            await NavigationService
                .NavigateAsync($"/{Constants.Constants.Pages.MainPage}/{Constants.Constants.Pages.NavigationPage}/QuestionnairesCardListing",
                    new NavigationParameters("action=import"));
        }
    }
}
