/*
 * Builds, in its constructor, the list of questionnaires that can be synchronized. It first
 * fetches the server list and blocks until that is done, then appends new orphan questionnaires
 * whose id is not in the server list. If the fetch fails, a "Service unavailable" message is shown
 * and the server list stays empty, so every orphan is added. The back command navigates to the
 * questionnaire card listing by an absolute path.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Prism.Services;
using System.Windows.Input;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using Microsoft.AppCenter.Analytics;

namespace BRADAVEL.App.ViewModels {
    public class QuestionnairesSynchronizePageViewModel : BasePageViewModel {
        private readonly IQuestionnairesService _questionnairesService;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IDialogService _dialogService;
        private readonly IAuthentication _authentication;

        public ObservableCollection<QuestionnaireCardViewModel> AvailableQuestionnaires { get; set; }
        public ICommand ReturnToListing { get; }

        public QuestionnairesSynchronizePageViewModel(
            IQuestionnairesService questionnairesService,
            INavigationService navigationService, IPageDialogService pageDialogService,
            IDialogService dialogService, IAuthentication authentication) {
            // The title also serves as the analytics event name.
            PageTitle = "Synchronize Page";
            Analytics.TrackEvent(PageTitle);
            _questionnairesService = questionnairesService;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _dialogService = dialogService;
            _authentication = authentication;
            ReturnToListing = new Command(GoBack);
            AvailableQuestionnaires = new ObservableCollection<QuestionnaireCardViewModel>();
            // Declared outside the continuation so the orphan step below can check ids against it;
            // it stays an empty list when the fetch fails.
            IList<QuestionnaireHeader> results = new List<QuestionnaireHeader>();
            // Wait blocks the constructor until the continuation has run, so server entries are in
            // place before orphans are appended after them.
            questionnairesService.ListAvailableQuestionnaires().ContinueWith(t => {
                if (!t.IsFaulted) {
                    // A null result is treated as an empty list.
                    results = t.Result ?? new List<QuestionnaireHeader>();
                    if (results != null && results.Any()) {
                        foreach (var r in results) {
                            // Cards built from server headers leave SupplyChainLevelName unset;
                            // only orphan cards fill it.
                            AvailableQuestionnaires.Add(new QuestionnaireCardViewModel {
                                Id = r.Id,
                                VersionId = r.VersionId,
                                AssessmentName = r.AssessmentName,
                                CountryName = r.CountryName,
                                LocationName = r.LocationName,
                                QuestionnaireDate = r.CreationDate,
                                SupplyChainLevelCode = r.SupplyChainLevel
                            });
                        }
                    }
                }
                else {
                    dialogService.ShowMessage("Service unavailable",
                        "Unable to load questionnaires, check your network connection");
                }
            }).Wait();

            // Orphans are matched by Id only: if the server lists id A, an orphan with id A is
            // skipped whatever its VersionId.
            questionnairesService.GetNewOrphanQuestionnaires().ForEach(o => {
                if (!results.Any(q => q.Id == o.Id)) {
                    AvailableQuestionnaires.Add(new QuestionnaireCardViewModel {
                        Id = o.Id,
                        VersionId = o.VersionId,
                        AssessmentName = o.AssessmentName,
                        CountryName = o.CountryName,
                        LocationName = o.LocationName,
                        QuestionnaireDate = o.CreationDate,
                        SupplyChainLevelCode = o.SupplyChainLevel,
                        SupplyChainLevelName = o.SupplyChainLevelName
                    });
                }
            });
        }
        protected override async void GoBack() {
            // The leading slash makes Prism navigate by absolute path, rebuilding the stack as
            // MainPage, NavigationPage, then QuestionnairesCardListing.
            await _navigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing");
        }
    }
}
