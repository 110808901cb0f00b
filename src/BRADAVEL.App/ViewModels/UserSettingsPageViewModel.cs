/*
 * Backs a settings page: it lists the supported languages and shows app, device, content and
 * sign-in details, and it handles switching language, checking for content updates and logging
 * out. The constructor loads the languages, swaps the English fallback texts for translations,
 * takes a one-time snapshot of connectivity and calls UpdateLabels. UpdateLabels reads the first
 * AppInfo record, the newest orphan questionnaire structure and the current authentication to fill
 * the bound labels. Every action that changes stored data calls it again. Each update check
 * creates a fresh CancellationTokenSource, which it shares with the CancelUpdateCheck command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using Prism.Navigation;
using Prism.AppModel;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using BRADAVEL.App.Helpers;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using AppInfo = BRADAVEL.App.Model.AppInfo;

namespace BRADAVEL.App.ViewModels {
	public class UserSettingsPageViewModel : BasePageViewModel {
		private readonly INavigationService _navigationService;
		private readonly IDialogService _dialogService;
		private readonly ISupportedCulturesRepository _supportedCulturesRepository;
		private readonly ISynchronizationService _synchronizationService;
		private readonly IPageDialogService _pageDialogService;
		private readonly IAuthorizationService _authorizationService;
		private readonly IAuthentication _authentication;
		private readonly TranslateExtension _translate;
		private readonly IAppInfoRepository _appInfoRepository;
		private readonly IOrphanQuestionnaireStructureRepository _orphanQuestionnaireStructureRepository;

		/// <summary>
		/// English fallback texts. Because the fields are readonly, they can only be reassigned in
		/// the constructor, where each is replaced by its translation, or kept when no translation
		/// exists.
		/// </summary>
		private readonly String _ok = "Ok";
		private readonly String _error = "Error";
		private readonly String _cancel = "Cancel";
		private readonly String _success = "Success";
		private readonly String _noInternetConnection = "Warning: Not able to acquire an internet connection, please try again later";
		private readonly String _willCheckForUpdates = "Your content is outdated. Get the latest content?";
		private readonly String _checkingForUpdatesWait = "Checking for updates, please wait";
		private readonly String _checkForUpdatesErrorMessage = "An error occurred while updating content. Please try again later.";
		private readonly String _checkForUpdatesSuccessMessage = "Update was successful.";
		private readonly String _authenticationText = "Authentication";
		private readonly String _logoutSuccess = "Logout successful";
		private readonly String _contentIsUpToDate = "Content is up-to-date.";
		private readonly String _downloadingContent = "Updating content, please wait";

		/// <summary>
		/// Maps each culture's native display name to its culture name. Its keys fill
		/// AvailableLanguages in the same order, so the picker shows native names and the code
		/// looks up the culture name from the chosen one.
		/// </summary>
		public Dictionary<String, String> AvailableLanguagesDictionary{ get; set; }
		public List<String> AvailableLanguages{ get; set; }
		public ICommand LanguageSelected { get; set; }
		public ICommand ReturnToListing { get; set; }
		public ICommand CheckForUpdates { get; set; }
		public ICommand LogoutCommand { get; set; }
		public ICommand CancelUpdateCheck { get; set; }
		private bool _isAuthenticated = false;
		public bool IsAuthenticated {
			get { return _isAuthenticated; }
			set { SetProperty(ref _isAuthenticated, value); }
		}
		private bool _isConnected = false;
		public bool IsConnected {
			get { return _isConnected; }
			// IsNotConnected is derived from this value, so its change is raised here as well,
			// keeping bindings on both properties in step.
			set { SetProperty(ref _isConnected, value);
				  RaisePropertyChanged(nameof(IsNotConnected));
			}
		}
		public bool IsNotConnected {
			get { return !IsConnected; }
		}
		public String SelectedLanguage{ get; set; }
		public String AppVersion{ get; set; }
		public String DeviceModel{ get; set; }
		public String DevicePlatform{ get; set; }
		private String _contentLastUpdated;
		public String ContentLastUpdated{ 
			get { return _contentLastUpdated; }
			set { SetProperty(ref _contentLastUpdated , value); }
		}
		private String _questionnaireVersion;
		public String QuestionnaireVersion{ 
			get { return _questionnaireVersion; }
			set { SetProperty(ref _questionnaireVersion , value); }
		}
		private String _userName;
		public String UserName{
			get { return _userName; }
			set { SetProperty(ref _userName, value); }
		}
		/// <summary>
		/// Replaced at the start of each update check in OnCheckForUpdates. CancelUpdateCheck
		/// cancels whichever source is current.
		/// </summary>
		private CancellationTokenSource checkingUpdateContentTaskCancellationTokenSource { get; set; }
		private bool _isCheckingForUpdates = false;
		public bool IsCheckingForUpdates {
			get { return _isCheckingForUpdates; }
			set { SetProperty(ref _isCheckingForUpdates, value); }
		}

		public UserSettingsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
									   IDialogService dialogService, ISupportedCulturesRepository supportedCulturesRepository,
									   ISynchronizationService synchronizationService, IAuthorizationService authorizationService,
									   IAuthentication authentication, IAppInfoRepository appInfoRepository,
									   IOrphanQuestionnaireStructureRepository orphanQuestionnaireStructureRepository)
		{
			_pageDialogService = pageDialogService;
			_navigationService = navigationService;
			_dialogService = dialogService;
			_authorizationService = authorizationService;
			_supportedCulturesRepository = supportedCulturesRepository;
			_synchronizationService = synchronizationService;
			_authentication = authentication;
			_appInfoRepository = appInfoRepository;
			_orphanQuestionnaireStructureRepository = orphanQuestionnaireStructureRepository;

			LanguageSelected = 	new Command(OnLanguageSelected);
			ReturnToListing = 	new Command(GoBack);
			CheckForUpdates = 	new Command(OnCheckForUpdates);
			LogoutCommand = 	new Command(Logout);

			PopulateLangList();
			// Preselects the native name whose culture name matches the user's current culture.
			// The result is null when no supported culture matches.
			SelectedLanguage = (from l in AvailableLanguagesDictionary where l.Value.Equals(UserViewModel.Current.CultureName) select l.Key).FirstOrDefault();

			// Get translations
			_translate = new TranslateExtension();
			_cancel = _translate.GetTranslation("Cancel", _cancel);
			_ok = _translate.GetTranslation("OK", _ok);
			_error = _translate.GetTranslation("Error", _error);
			_noInternetConnection = _translate.GetTranslation("NoInternetConnectionWarning", _noInternetConnection);
			_willCheckForUpdates = _translate.GetTranslation("ContentIsOutDated", _willCheckForUpdates);
			_checkingForUpdatesWait = _translate.GetTranslation("CheckForUpdatesWaitMessage", _checkingForUpdatesWait);
			_checkForUpdatesErrorMessage = _translate.GetTranslation("CheckForUpdatesErrorMessage", _checkForUpdatesErrorMessage);
			_checkForUpdatesSuccessMessage = _translate.GetTranslation("CheckForUpdatesSuccessMessage", _checkForUpdatesSuccessMessage);
			_authenticationText = _translate.GetTranslation("Authentication", _authenticationText);
			_logoutSuccess = _translate.GetTranslation("LogoutSuccess", _logoutSuccess);
			_success = _translate.GetTranslation("Success", _success);
			_contentIsUpToDate = _translate.GetTranslation("ContentIsUpToDate", _contentIsUpToDate);
			_downloadingContent = _translate.GetTranslation("DownloadingContent", _downloadingContent);

			String appVersion = VersionTracking.CurrentVersion;
			String appBuid = VersionTracking.CurrentBuild;
			// For example, version "1.2" and build "34" give "1.2.34", followed by the install
			// date preference, or "-" if that preference is not set.
			AppVersion = appVersion + "." + appBuid;
			AppVersion += " - " + _translate.GetTranslation("LastUpdatedOn", "last updated on") + " " + Preferences.Get("EVM_INSTALL_DATE", "-");

			UpdateLabels();

			// get internet connection
			NetworkAccess accessType = Connectivity.NetworkAccess;
			// Only full Internet access counts as connected. This value is read once here and is
			// not refreshed later.
			IsConnected = accessType == NetworkAccess.Internet;

			// Load device Info
			DeviceModel = DeviceInfo.Model;
			DevicePlatform = DeviceInfo.Platform + " - " + DeviceInfo.VersionString;

			// Clears the busy flags right away rather than waiting for the running check to end.
			// Because the token is then cancelled, the check's catch block skips its error alert.
			CancelUpdateCheck = new Command(() =>
			{
				checkingUpdateContentTaskCancellationTokenSource.Cancel();
				IsBusy = false;
				IsCheckingForUpdates = false;
			});
		}

		private void PopulateLangList()
		{
			AvailableLanguagesDictionary = new Dictionary<String, String>();
			AvailableLanguages = new List<String>();
			// Dictionary.Add throws if two supported cultures share a NativeName.
			_supportedCulturesRepository.GetSupportedCultures().ForEach(c => AvailableLanguagesDictionary.Add(c.NativeName, c.Name));
			AvailableLanguagesDictionary.Keys.ForEach(k => AvailableLanguages.Add(k));
		}

		private async void OnLanguageSelected()
		{
			var prevSelectedCultureNativeName = UserViewModel.Current.Culture.NativeName;

			// Continues only when a language is selected and it differs from the current one. A
			// null selection gives null == false, which is false, so the method returns. An equal
			// selection gives true == false, which is also false, so it returns.
			if (!(SelectedLanguage?.Equals(prevSelectedCultureNativeName) == false))
				return;

			// If the name is missing, selectedCultureName stays null and is still stored below.
			AvailableLanguagesDictionary.TryGetValue(SelectedLanguage, out var selectedCultureName);

			UserViewModel.Current.CultureName = selectedCultureName;
			// The new culture is stored on the current user and in settings before any syncing
			// starts.
			SettingsHelper.Set("CultureName", selectedCultureName);

			IsBusy = true;
			BusyMessage = _downloadingContent;

			bool orphanUpdated = false;
			// Runs all syncs on a thread-pool thread so the UI stays responsive. Only the orphan
			// structure result is kept; the other return values are ignored.
			await Task.Run(() =>
			{
				orphanUpdated = _synchronizationService.SyncOrphanQuestionnaireStructures();
				_synchronizationService.SyncTranslations();
				_synchronizationService.SyncCountries();
				_synchronizationService.SyncCategories();
				_synchronizationService.SyncCriteria();
				_synchronizationService.SyncQuestionnaireTranslations();
				_synchronizationService.SyncResources();
				_synchronizationService.SyncSupplyChainGroups();
				_synchronizationService.SyncSupplyChainLevels();
			});

			var appInfo = _appInfoRepository.Get().FirstOrDefault();
			// The questionnaire timestamp is stamped only when the orphan sync reports a change.
			// An AppInfo record is created first if none is stored yet.
			if (orphanUpdated)
			{
				if (appInfo == null) {
					appInfo = new AppInfo();
					_appInfoRepository.Add(appInfo);
				}
				appInfo.Realm.Write(() =>
				{
					appInfo.QuestionnaireVersionLastUpdate = DateTimeOffset.Now;
				});
			}

			// Tells subscribers to refresh their translated texts; the labels here are then
			// rebuilt with the new language.
			MessagingCenter.Send(this, "updateTranslations");
			UpdateLabels();

			IsBusy = false;
		}

		protected override async void GoBack() {
			// An absolute path, so the navigation stack is rebuilt instead of popping a page.
			await _navigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing");
		}

		private async void OnCheckForUpdates()
		{
			// Relies on the connectivity snapshot taken in the constructor.
			if (IsNotConnected) {
				await _pageDialogService.DisplayAlertAsync("", _noInternetConnection, _ok);
				return;
			}


			var connectionProfiles = Connectivity.ConnectionProfiles;
			var hasHotspot = connectionProfiles.Contains(ConnectionProfile.Cellular);
			// Proceeds when there is a WiFi or Ethernet profile alongside Internet access, or when
			// any cellular profile is present. Otherwise it falls through to the final flag reset
			// without showing a message.
			if ((IsConnected && (connectionProfiles.Contains(ConnectionProfile.WiFi) || connectionProfiles.Contains(ConnectionProfile.Ethernet)))
				|| hasHotspot)
			{
				BusyMessage = _checkingForUpdatesWait;
				IsBusy = true;
				IsCheckingForUpdates = true;
				checkingUpdateContentTaskCancellationTokenSource = new CancellationTokenSource();
				var token = checkingUpdateContentTaskCancellationTokenSource.Token;

				Dictionary<string, bool> contentsToUpdate = new Dictionary<string, bool>();
				try
				{
					// The result maps each content key to whether it is outdated. All-false or an
					// empty map counts as up to date, because All returns true on an empty
					// sequence.
					contentsToUpdate = await _synchronizationService.CheckForUpdates(token);

					if (contentsToUpdate.Values.All(v => !v))
					{
						IsBusy = false;
						IsCheckingForUpdates = false;
						await _pageDialogService.DisplayAlertAsync("", _contentIsUpToDate, _ok);
						return;
					}
				}
				catch (Exception e)
				{
					IsBusy = false;
					IsCheckingForUpdates = false;

					// Cancellation reaches this point as an exception. The alert is shown only for
					// genuine failures, not for a cancel by the user.
					if (!token.IsCancellationRequested)
					{
						await _pageDialogService.DisplayAlertAsync(_error, _checkForUpdatesErrorMessage, _ok);
					}
					return;
				}

				// Hides the busy overlay while the confirmation dialog is open;
				// IsCheckingForUpdates stays true.
				IsBusy = false;

				if (await _pageDialogService.DisplayAlertAsync("", _willCheckForUpdates, _ok, _cancel))
				{
					bool error = false;

					BusyMessage = _downloadingContent;
					// Records the highest Major/Minor before syncing, for example "2 3", so the
					// finally block can tell whether the questionnaire version changed.
					var orphan = _orphanQuestionnaireStructureRepository.Get().OrderBy(o => o.Major).ThenBy(o => o.Minor).LastOrDefault();
					var oldOrphanVersion = "";
					if (orphan != null) {
						oldOrphanVersion = $"{orphan.Major} {orphan.Minor}";
					}
					IsBusy = true;
					try
					{
						var res = await _synchronizationService.SyncMobileResources(contentsToUpdate);
						if (res)
						{
							await _pageDialogService.DisplayAlertAsync(_success, _checkForUpdatesSuccessMessage, _ok);
							IsBusy = false;
							IsCheckingForUpdates = false;
						}
						else
						{
							error = true;
							// A false result is sent to the catch block so it shows the same error
							// alert as a thrown failure. The flag keeps ContentLastUpdate from
							// being stamped.
							throw new Exception();
						}
					}
					catch (Exception e)
					{
						await _pageDialogService.DisplayAlertAsync(_error, _checkForUpdatesErrorMessage, _ok);
					}
					finally
					{
						// Runs after success or failure. It marks that a check happened and makes
						// sure an AppInfo record exists before the timestamps are written.
						SettingsHelper.Set("IsCheckedForUpdates", true);
						var appInfo = _appInfoRepository.Get().FirstOrDefault();
						if (appInfo == null) {
							appInfo = new AppInfo();
							_appInfoRepository.Add(appInfo);
						}
						var newOrphan = _orphanQuestionnaireStructureRepository.Get().OrderBy(o => o.Major).ThenBy(o => o.Minor).LastOrDefault();
						var newOrphanVersion = "";
						if (newOrphan != null)
						{
							newOrphanVersion = $"{newOrphan.Major} {newOrphan.Minor}";
						}
						// For example, "2 3" before and "2 4" after stamps
						// QuestionnaireVersionLastUpdate. With no structure before or after, both
						// strings are "", so nothing is written.
						if (newOrphanVersion != oldOrphanVersion)
						{
							appInfo.Realm.Write(() =>
							{
								appInfo.QuestionnaireVersionLastUpdate = DateTimeOffset.Now;
							});
						}
						if (!error)
						{
							appInfo.Realm.Write(() =>
							{
								appInfo.ContentLastUpdate = DateTimeOffset.Now;
							});
						}
						UpdateLabels();
					}
				}
			}
			// Reached on every path without an early return, including a declined confirmation and
			// unsupported connection profiles.
			IsBusy = false;
            IsCheckingForUpdates = false;
		}

		/// <summary>
		/// DateTimeOffset.MinValue is treated as never updated, so the label shows "-".
		/// </summary>
		private void UpdateLabels() {
			var appInfo = _appInfoRepository.Get().FirstOrDefault();
			ContentLastUpdated = "-";
			if (appInfo != null && appInfo.ContentLastUpdate != DateTimeOffset.MinValue) {
				// The format gives day/month/year, then hour " : " minute, in the device's local
				// time.
				ContentLastUpdated = _translate.GetTranslation("LastUpdatedOn", "last updated on") + " " + appInfo?.ContentLastUpdate.ToLocalTime().ToString("dd/MM/yyyy HH : mm");
			}

			// Takes the newest structure by Major, then Minor, which is the same one that
			// OnCheckForUpdates picks with ascending order and LastOrDefault. For example, of 1.5
			// and 2.0, 2.0 is chosen.
			var orphan = _orphanQuestionnaireStructureRepository.Get().OrderByDescending(o => o.Major).ThenByDescending(o => o.Minor).FirstOrDefault();
			QuestionnaireVersion = "-";
			if (orphan != null) {
				QuestionnaireVersion = string.Format("{0}.{1}", orphan.Major, orphan.Minor);
				if (appInfo != null && appInfo.QuestionnaireVersionLastUpdate != DateTimeOffset.MinValue) {
					QuestionnaireVersion += " (" + _translate.GetTranslation("LastUpdatedOn", "last updated on") + " " + (appInfo.QuestionnaireVersionLastUpdate.ToLocalTime().ToString("dd/MM/yyyy HH : mm") ?? "-") + ")";
				}
			}

			// Blocks on the async call by reading Result. A null result is treated as not signed
			// in.
			var auth = _authentication.GetValidAuthenticationAsync(false).Result;
			this.IsAuthenticated = (auth != null);
			if (IsAuthenticated) {
				UserName = auth.Username;
			}
			else {
				UserName = _translate.GetTranslation("NotSignedIn", "Not signed in");
			}
		}

		/// <summary>
		/// IsAuthenticated is set to false after UpdateLabels runs. The alert is started without
		/// being awaited, so Logout returns before the alert is dismissed.
		/// </summary>
		private void Logout() {
			_authentication.Logout();
			UpdateLabels();
			IsAuthenticated = false;
			_pageDialogService.DisplayAlertAsync(_authenticationText, _logoutSuccess, _ok);
		}
	}
}
