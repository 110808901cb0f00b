/*
 * Shows and edits the cover details of one questionnaire version. OnNavigatedTo reads the "qid"
 * and "qvid" parameters, loads that record from the repository and copies its fields into bindable
 * properties, translating the status and source names; back navigation keeps what is already
 * loaded. Most properties only notify the view. The GpsLocation and ReachablePopulation setters
 * also write the new value, a LastModified timestamp and, for a New questionnaire, the InProgress
 * status into the stored record inside a Realm write. MessagingCenter messages announce which page
 * is selected, and an "UpdateQuestionnaireStatus" message makes the page reload its status.
 */
using Prism.Navigation;
using System;
using System.Globalization;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Events;
using BRADAVEL.App.Model;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class QuestionnaireCoverPageViewModel : BaseQuestionnaireComponentViewModel
    {
        public QuestionnaireCoverPageViewModel(INavigationService navigationService, IQuestionnaireRepository questionnaireRepo)
        {
            _navigationService = navigationService;
            _questionnaireRepo = questionnaireRepo;

            ReturnToQuestionnairesList = new Command(this.GoBack);
            // The "SelectSectionsPage" message is sent and IsSectionList is set before navigating,
            // so subscribers see the selection before the section list page opens.
            GoToSectionList = new Command(() => {
                MessagingCenter.Send(new object(), "SelectSectionsPage");
                IsSectionList = true;
                NavigateTo("QuestionnaireSectionListPage");
            });

            _translate = new TranslateExtension();

            // The page subscribes as itself for object-typed senders, so a message from any sender
            // under this name triggers a status reload.
            MessagingCenter.Subscribe<object>(this, "UpdateQuestionnaireStatus", this.UpdateQuestionnaireStatus);
        }

        private void OnQuestionnaireSelected(QuestionnaireNavigationEventArgs args)
        {
            NavigateTo("QuestionnaireSectionListPage");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The selection message is sent before the back-navigation check, so it goes out on
            // every arrival, including returns from deeper pages.
            MessagingCenter.Send(new object(), "SelectCoverPage");

            // On back navigation the properties loaded earlier are kept, and the "qid"/"qvid"
            // parameters are not read.
            if (parameters.GetNavigationMode() == NavigationMode.Back) return;

            QuestionnaireId = parameters["qid"].ToString();
            QuestionnaireVersionId = parameters["qvid"].ToString();

            // Loading stops if either id is an empty string.
            if (QuestionnaireId?.Length == 0 || QuestionnaireVersionId?.Length == 0) return;

            // Unlike the property setters below, which look up the record by id alone, this lookup
            // uses both id and version.
            var q = _questionnaireRepo.Get(QuestionnaireId, QuestionnaireVersionId);

            if (q != null)
            {
                QuestionnaireId = q.Id;
                QuestionnaireVersionId = q.VersionId;
                CountryName = q.CountryName;
                AssessmentName = q.AssessmentName;
                CompletionPercentage = q.CompletionPercentage;
                // Only the date part is kept. If LastModified has no value, ModificationDate keeps
                // whatever it held before.
                CreationDate = q.CreationDate.Date;
                if (q.LastModified.HasValue) ModificationDate = q.LastModified.Value.Date;
                SupplyChainLevelName = q.SupplyChainLevel;
                PageTitle = q.LocationName;
                LocationName = q.LocationName;
                StatusCode = q.StatusCode;
                // The status name serves as both translation key and fallback, so a name with no
                // translation is shown as stored.
                StatusName = _translate.GetTranslation(QuestionnaireStatus.GetStatus(StatusCode).Name, QuestionnaireStatus.GetStatus(StatusCode).Name);
                // These two are loaded through their fields, as their setters persist any change
                // of value and would update LastModified.
                this.SetProperty(ref _gpsLocation, string.IsNullOrWhiteSpace(q.GpsLocation) ? null : q.GpsLocation, nameof(GpsLocation));
                // Setting the field directly only notifies GpsLocation, so the derived coordinate
                // text has to be raised separately.
                this.RaisePropertyChanged(nameof(GpsLocationText));
                this.SetProperty(ref _reachablePopulation, q.ReachablePopulation, nameof(ReachablePopulation));
                Description = q.Description;
                TechnicalId = QuestionnaireId;
                CreatedBy = q.AuthorName;

                

                // Orphan takes precedence over imported. An orphan record also shows the
                // "Standalone" text in place of its assessment name.
                if (q.IsOrphan)
                {
                    var s = _translate.GetTranslation("Standalone", "Standalone");
                    Source = s;
                    AssessmentName = s;
                }
                else if (q.IsImported)
                {
                    Source = _translate.GetTranslation("Imported", "Imported");
                }
                else
                {
                    Source = _translate.GetTranslation("Downloaded", "Downloaded");
                }

                var vrep = BasePageViewModel.GetNewInstanceOf<IVersionsRepository>();
                var v = vrep.Get(QuestionnaireVersionId);
                // A version with Major 2 and Minor 5 shows as "2.5".
                Version = v.Major.ToString() + "." + v.Minor.ToString();
            }

        }
        /// <summary>
        /// The path starts with "/", which in Prism navigation is absolute and replaces the
        /// navigation stack rather than popping one page.
        /// </summary>
        protected async override void GoBack()
        {
            await _navigationService.NavigateAsync("/MainPage/NavigationPage/QuestionnairesCardListing");
        }

        /// <summary>
        /// A fresh repository is created, read for the status only, and disposed. The translator is
        /// likewise created per call and disposed.
        /// </summary>
        private void UpdateQuestionnaireStatus(object o)
        {
            var repo = BasePageViewModel.GetNewInstanceOf<IQuestionnaireRepository>();
            var status = repo.Get(this.QuestionnaireId, this.QuestionnaireVersionId).StatusCode;
            repo.Dispose();
            var translate = BasePageViewModel.GetNewInstanceOf<TranslateExtension>();
            // The StatusCode setter raises StatusName before the new name is assigned; the
            // assignment below then raises it again with the translated value.
            StatusCode = status;
            StatusName = translate.GetTranslation(QuestionnaireStatus.GetStatus(StatusCode).Name, QuestionnaireStatus.GetStatus(StatusCode).Name);
            translate.Dispose();
        }

       

        #region Properties

        /// <summary>
        /// One translator for the view model's lifetime, used by OnNavigatedTo, GpsLocationText and
        /// the status updates in the setters.
        /// </summary>
        private readonly TranslateExtension _translate;

        private int _statusCode;

        private int? _reachablePopulation;
        private string _technicalId;
        private string _assessmentName;

        private string _countryName;

        private string _gpsLocation;
        private string _gpsLocationText;

        private string _locationName;

        private string _description;

        private string _supplyChainLevelName;

        private double _completionPercentage;

        public string CompletionPercentageLabel
        {
            get
            {
                // N0 rounds to a whole number, so 66.67 shows as "67%".
                return string.Format("{0:N0}%", CompletionPercentage);
            }
        }
        private string _statusName;

        private DateTime _creationDate;

        private DateTime? _modificationDate;

        private string _createdBy;

        private string _version;
        private string _source;


        public string AssessmentName
        {
            get
            {
                return _assessmentName;
            }
            set
            {
                this.SetProperty(ref _assessmentName, value);
            }
        }

        public double CompletionPercentage
        {
            get
            {
                return _completionPercentage;
            }
            set
            {
                this.SetProperty(ref _completionPercentage, value);
                // The label is computed from CompletionPercentage, so it is raised whenever the
                // percentage is set.
                this.RaisePropertyChanged(nameof(CompletionPercentageLabel));
            }
        }

        public string TechnicalId
        {
            get
            {
                return _technicalId;
            }
            set
            {
                this.SetProperty(ref _technicalId, value);
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                this.SetProperty(ref _version, value);
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                this.SetProperty(ref _source, value);
            }
        }

        public string CountryName
        {
            get
            {
                return _countryName;
            }
            set
            {
                this.SetProperty(ref _countryName, value);
            }
        }


        public DateTime CreationDate
        {
            get
            {
                return _creationDate;
            }
            set
            {
                this.SetProperty(ref _creationDate, value);
            }
        }

        public string SupplyChainLevelName
        {
            get
            {
                return _supplyChainLevelName;
            }
            set
            {
                this.SetProperty(ref _supplyChainLevelName, value);
            }
        }

        public string LocationName
        {
            get
            {
                return _locationName;
            }
            set
            {
                this.SetProperty(ref _locationName, value);
            }
        }

        public DateTime? ModificationDate
        {
            get
            {
                return _modificationDate;
            }
            set
            {
                this.SetProperty(ref _modificationDate, value);
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                this.SetProperty(ref _description, value);
            }
        }

        public int StatusCode
        {
            get
            {
                return _statusCode;
            }
            set
            {
                this.SetProperty(ref _statusCode, value);
                this.RaisePropertyChanged(nameof(StatusCode));
                // StatusName is raised here, but its field only changes when StatusName itself is
                // assigned, as the callers do right after.
                this.RaisePropertyChanged(nameof(StatusName));
            }
        }

        public string StatusName
        {
            get
            {
                return _statusName;
            }
            set
            {
                this.SetProperty(ref _statusName, value);
            }
        }

        public string GpsLocationText
        {
            get
            {
                // GpsLocation is expected as "latitude longitude" separated by a space. Commas
                // become dots, and each part is rounded to 3 decimals, so "12,34567 -5,6789" shows
                // as "Lat:12.346 Long:-5.679" with the fallback labels. Math.Round on decimal
                // rounds midpoints to even.
                if (!string.IsNullOrEmpty(this.GpsLocation))
                {
                    try
                    {
                        var split = this.GpsLocation.Split(" ".ToCharArray());
                        return _translate.GetTranslation("Latitude", "Lat:") + Math.Round(decimal.Parse(split[0].Replace(",", "."), CultureInfo.InvariantCulture), 3) + " " + _translate.GetTranslation("Longitude", "Long:") + Math.Round(decimal.Parse(split[1].Replace(",", "."), CultureInfo.InvariantCulture), 3);
                    }
                    catch (Exception)
                    {
                        // A parse failure or a missing second part lands here, so a malformed
                        // location shows "N.A." instead of throwing to the view.
                        return "N.A.";
                    }
                }
                // No stored location at all shows "-".
                return "-";
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value)) value = null;
                this.SetProperty(ref _gpsLocationText, value);
            }
        }


        public string GpsLocation
        {
            get
            {
                return _gpsLocation;
            }
            set
            {
                // Blank input is normalised to null before comparing, so null, "" and "  " count
                // as the same value and do not trigger a save.
                if (string.IsNullOrWhiteSpace(value)) value = null;
                // The comparison is made before SetProperty, because SetProperty overwrites the
                // field that the test needs.
                bool changed = _gpsLocation != value;
                this.SetProperty(ref _gpsLocation, value);
                // The coordinate text is raised on every set, changed or not.
                this.RaisePropertyChanged(nameof(GpsLocationText));

                if (changed)
                {
                    DateTimeOffset date = DateTimeOffset.Now;
                    // The cover shows only the local date, while the stored LastModified below
                    // keeps the full timestamp and offset.
                    ModificationDate = date.Date;

                    // The record is fetched by id alone, not by the loaded version id.
                    var qst = this._questionnaireRepo.Get(QuestionnaireId);
                    // A New questionnaire is promoted to InProgress on its first edit, both in the
                    // shown status and in the stored record, so the two stay in step.
                    var isNew = qst.StatusCode == QuestionnaireStatus.New.Code;
                    if (isNew)
                    {
                        StatusCode = QuestionnaireStatus.InProgress.Code;
                        StatusName = _translate.GetTranslation(QuestionnaireStatus.GetStatus(StatusCode).Name, QuestionnaireStatus.GetStatus(StatusCode).Name);
                    }

                    // Realm objects can only be modified inside a write transaction, so the value,
                    // timestamp and status are committed together.
                    qst.Realm.Write(() =>
                    {
                        qst.GpsLocation = value;
                        qst.LastModified = date;
                        if (isNew)
                        {
                            qst.StatusCode = QuestionnaireStatus.InProgress.Code;
                        }
                    });
                }
            }
        }

        public int? ReachablePopulation
        {
            get
            {
                return _reachablePopulation;
            }
            set
            {
                // Follows the same save pattern as GpsLocation, but without blank normalisation:
                // only a change between null and a number, or between two numbers, counts.
                var changed = _reachablePopulation != value;
                this.SetProperty(ref _reachablePopulation, value);

                if (changed)
                {
                    DateTimeOffset date = DateTimeOffset.Now;
                    ModificationDate = date.Date;

                    var qst = this._questionnaireRepo.Get(QuestionnaireId);
                    var isNew = qst.StatusCode == QuestionnaireStatus.New.Code;
                    if (isNew)
                    {
                        StatusCode = QuestionnaireStatus.InProgress.Code;
                        StatusName = _translate.GetTranslation(QuestionnaireStatus.GetStatus(StatusCode).Name, QuestionnaireStatus.GetStatus(StatusCode).Name);
                    }

                    qst.Realm.Write(() =>
                    {
                        qst.ReachablePopulation = value;
                        qst.LastModified = date;
                        if (isNew)
                        {
                            qst.StatusCode = QuestionnaireStatus.InProgress.Code;
                        }
                    });
                }
            }
        }

        public string CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                this.SetProperty(ref _createdBy, value);
            }
        }

        public ICommand ReturnToQuestionnairesList { get; private set; }
        public ICommand GoToSectionList { get; private set; }

        #endregion
    }
}
