/*
 * Builds the dashboard for one questionnaire. On any navigation to the page other than Back, it
 * keeps the applicable requirements, collects the stored categories and criteria those
 * requirements reach, adds missing parents, and reads capacity and stock-status figures. It hands
 * all of that to a DashboardDataSource that is built on a worker thread. The other public methods
 * are thin getters, filters and navigation helpers that the view calls afterwards. Questionnaire
 * and _dashboardDataSource are assigned only in OnNavigatedTo, so every later call depends on that
 * method having run to completion first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class DashboardMainPageViewModel : BasePageViewModel
    {
        private readonly IQuestionnaireRepository _questionnairesRepository;
        private readonly ICategoriesGeneralRepository _categoriesRepository;
        private readonly ICriteriaGeneralRepository _criteriaRepository;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly TranslateExtension _translate;

        /// <summary>
        /// Assigned inside Task.Run in OnNavigatedTo and read by every getter below. It stays
        /// unassigned if the first visit ends early because no requirement is applicable.
        /// </summary>
        private DashboardDataSource _dashboardDataSource;
        /// <summary>
        /// Taken from the "q" navigation parameter. GoBack, the navigation helpers and
        /// ShowCapacityInfo all read its Id, VersionId, Requirements or capacities.
        /// </summary>
        private Questionnaire Questionnaire { get; set; }
        public ICommand GoBackCommand { get; private set; }
        public string ErrorMessage { get; set; }

        public DashboardMainPageViewModel(IQuestionnaireRepository questionnairesRepository,
            INavigationService navigationService, IPageDialogService dialogService, 
            ICategoriesGeneralRepository categoriesRepository, ICriteriaGeneralRepository criteriaRepository)
        {
            _questionnairesRepository = questionnairesRepository;
            _criteriaRepository = criteriaRepository;
            _categoriesRepository = categoriesRepository;
            _navigationService = navigationService;
            _dialogService = dialogService;

            _translate = new TranslateExtension();
        }


        /// <summary>
        /// Does nothing on Back navigation, so returning from a detail page keeps the dashboard
        /// already built instead of rebuilding it. The order matters: data source first, then
        /// Items, then the messages.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                PageTitle = _translate.GetTranslation("Dashboard", "Dashboard");
                IsBusy = true;
                GoBackCommand = new Xamarin.Forms.Command(GoBack);
                // The cast requires the "q" entry to be a Questionnaire, because Requirements is
                // dereferenced on the next line.
                Questionnaire = (Questionnaire)parameters["q"];

                // Only applicable requirements are kept. Their wrappers supply the Category and
                // Criteria used to pick which stored categories and criteria appear.
                var requirements = Questionnaire.Requirements.Where(r => r.IsApplicable)
                    .Select(r => new DashboardDataRequirement(r)).ToList();

                // Empty case: busy is cleared before the alert, and the method returns before any
                // data source, Items or graph message is produced.
                if (!requirements.Any())
                {
                    IsBusy = false;
                    await _dialogService.DisplayAlertAsync(
                        "",
                        _translate.GetTranslation("NoApplicableRequirements", "No applicable requirements"),
                        "Ok"
                    );
                    return;
                }

                var questionnaireVersionId = Questionnaire.VersionId;
                List<DashboardDataCategory> categories = new List<DashboardDataCategory>();
                // This Where is deferred. The IsFromQuestionnaire filter reruns over the
                // repository result each time catdb is enumerated, both in the loop and in the
                // parent lookup below.
                var catdb = _categoriesRepository.GetByVersion(questionnaireVersionId).Where(c => !c.IsFromQuestionnaire);


                // Keeps one category per Id, taking the first requirement's copy.
                var questionnaireCategories = requirements
                    .Select(r => r.Category)
                    .GroupBy(r => r.Id)
                    .Select(g => g.First());

                // A stored category is kept when it is a requirement's category or that category's
                // direct parent. Example: a requirement in C3 whose parent is C2 adds both C3 and
                // C2, provided both are in catdb.
                foreach (var cat in catdb)
                {
                    var categoryIncluded =
                        questionnaireCategories.Any(rc => rc.Id == cat.Id || rc.ParentId == cat.Id);
                    if (categoryIncluded)
                        categories.Add(new DashboardDataCategory(cat));
                }

                // Adds one more level of ancestry. Continuing the example, if C2 has parent C1 and
                // C1 is not yet listed, C1 is looked up in catdb and added. Grandparents of C1 are
                // not added.
                HashSet<DashboardDataCategory> parentCategories = new HashSet<DashboardDataCategory>();
                foreach (var cat in categories.Where(c => c.ParentId != null && !categories.Any( p => p.Id == c.ParentId)))
                {
                    parentCategories.Add(new DashboardDataCategory(catdb.FirstOrDefault(c => c.Id == cat.ParentId)));
                }
                categories.AddRange(parentCategories);
                // Several children can share the same missing parent, so grouping by Id leaves one
                // entry per Id, keeping the first.
                categories = categories.GroupBy(c => c.Id).Select(g => g.First()).ToList();


                var criteria = new List<DashboardDataCriterion>();
                // Criteria go through the same two passes as categories, against the criteria
                // stored for the same version.
                var critdb = _criteriaRepository.GetByVersion(questionnaireVersionId).Where(c => !c.IsFromQuestionnaire);
                var questionnaireCriteria = requirements
                    .SelectMany(r => r.Criteria)
                    .GroupBy(r => r.Id)
                    .Select(g => g.First());

                // A stored criterion is kept if a requirement lists it directly or lists one of
                // its direct children.
                foreach (var crit in critdb)
                {
                    var criterionInRequirementsCriteria =
                        questionnaireCriteria.Any(rc => rc.Id == crit.Id);
                    var criterionIsParentOfCriterionInRequirement =
                        questionnaireCriteria.Any(rc => rc.ParentId == crit.Id);
                    if( criterionInRequirementsCriteria || criterionIsParentOfCriterionInRequirement)
                        criteria.Add(new DashboardDataCriterion(crit));
                }

                // As with categories, this adds only the parent of a kept criterion whose parent
                // is missing, one level and no further.
                HashSet<DashboardDataCriterion> parentCriteria = new HashSet<DashboardDataCriterion>();
                foreach (var crit in criteria.Where(c => c.ParentId != null && !criteria.Any( p => p.Id == c.ParentId)))
                {
                    parentCriteria.Add(new DashboardDataCriterion(critdb.FirstOrDefault(c => c.Id == crit.ParentId)));
                }
                criteria.AddRange(parentCriteria);
                criteria = criteria.GroupBy(c => c.Id).Select(g => g.First()).ToList();


                // The capacity figures are read by QuestionnaireGlobalVariable key. Each
                // CapacityData pairs a current value with a required value.
                var capacities =  Questionnaire.GetCapacities();
                // Each Type set here is the same enum whose name ShowCapacityInfo compares
                // against, so the view can pass a point's type back to that method.
                var storageCapacities = new List<CapacityData>
                {
                    new CapacityData()
                        {Type = CapacityDataType.StorageVolumePositive,
                            Name = _translate.GetTranslation("Positive", "Positive"),
                            CurrentValue = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumePositive],
                            RequiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumePositive]
                        },
                    new CapacityData()
                        {Type = CapacityDataType.StorageVolumeNegative,
                            Name = _translate.GetTranslation("Negative", "Negative"),
                            CurrentValue = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumeNegative],
                            RequiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumeNegative]
                        },
                    new CapacityData()
                    {Type = CapacityDataType.StorageVolumeDry,
                        Name = _translate.GetTranslation("Dry", "Dry"),
                        CurrentValue = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumeDry],
                        RequiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumeDry]
                    },
                    new CapacityData()
                    {Type = CapacityDataType.StorageVolumeCoolantPack,
                        Name = _translate.GetTranslation("CoolantPack", "Coolant pack"),
                        CurrentValue = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumeCoolantPack],
                        RequiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumeCoolantPack]
                    }
                };

                var transportCapacities = new List<CapacityData>
                {
                    new CapacityData()
                        {Type = CapacityDataType.TransportVolumeRefrigerated,
                            Name = _translate.GetTranslation("Refrigerated", "Refrigerated"),
                            CurrentValue = capacities[QuestionnaireGlobalVariable.CurrentTransportVolumeRefrigerated],
                            RequiredValue = capacities[QuestionnaireGlobalVariable.RequiredTransportVolumeRefrigerated]
                        },
                    new CapacityData()
                        {Type = CapacityDataType.TransportVolumeNonRefrigerated,
                            Name = _translate.GetTranslation("NonRefrigerated", "Non-refrigerated"),
                            CurrentValue = capacities[QuestionnaireGlobalVariable.CurrentTransportVolumeNonRefrigerated],
                            RequiredValue = capacities[QuestionnaireGlobalVariable.RequiredTransportVolumeNonRefrigerated]
                        }
                };

                // Built before the worker thread starts, so the questionnaire is read here on the
                // calling thread.
                var ssData = GetStockStatusAdequacyData();

                // The data source is constructed off the calling thread. Awaiting it means the
                // lines below run only after _dashboardDataSource has been assigned.
                await Task.Run(() => { _dashboardDataSource = new DashboardDataSource(requirements, criteria, categories, storageCapacities, transportCapacities, ssData); });

                // Items holds the category chart points as the initial list.
                Items = GetCategoryData();
                // Both messages are sent only after the data source exists, so a handler that
                // calls the getters finds it set. MessagingCenter matches on the sender type
                // argument, so a subscriber must use DashboardMainPageViewModel for "showErrors"
                // and object for "createGraphs".
                MessagingCenter.Send<DashboardMainPageViewModel>(this, "showErrors");
                MessagingCenter.Send<object>(this, "createGraphs");
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns a map from vaccine cell text to an adequacy number. The first section holding a
        /// supply-adequacy question is used. Its StockStatus question stores a JSON table of string
        /// rows, and the column order follows that question's children sorted by Order. Example:
        /// children [VaccineType, X, SupplyAdequacy] give vaccine index 0 and adequacy index 2, so
        /// the row ["A","…","0.8"] yields A → 0.8. The result is empty when there is no such
        /// section or the stored value is blank.
        /// </summary>
        private Dictionary<string, double> GetStockStatusAdequacyData()
        {
            Dictionary<string, double> stockStatusAdequacyData = new Dictionary<string, double>();
            var stockStatusSection =
                Questionnaire.Sections.FirstOrDefault(s =>
                    s.Questions.Any(q => q.SecondaryType == QuestionSecondaryType.StockStatusSupplyAdequacy.ToString()));
            if (stockStatusSection != null)
            {
                var mainQuestion =
                    stockStatusSection.Questions.FirstOrDefault(q =>
                        q.SecondaryType == QuestionSecondaryType.StockStatus.ToString());
                // When there is no main question this filter would match parentless questions, but
                // the list is used only inside the check below, which requires a main question.
                var questions = stockStatusSection.Questions.Where(q => q.ParentId == mainQuestion?.Id).OrderBy(q => q.Order).ToList();
                if (mainQuestion != null && !string.IsNullOrWhiteSpace(mainQuestion.Value))
                {
                    var vaccineIndex = questions.FindIndex(q =>
                        q.SecondaryType == QuestionSecondaryType.StockStatusVaccineType.ToString());
                    var supplyAdequacyIndex = questions.FindIndex(q =>
                        q.SecondaryType == QuestionSecondaryType.StockStatusSupplyAdequacy.ToString());
                    var rows = JsonConvert.DeserializeObject<List<List<string>>>(mainQuestion.Value);
                    foreach (var row in rows)
                    {
                        // Rows with a blank vaccine cell are skipped. A repeated vaccine name
                        // overwrites the earlier row's value.
                        if (!string.IsNullOrWhiteSpace(row[vaccineIndex]))
                        {
                            double val = 0;
                            if (!string.IsNullOrWhiteSpace(row[supplyAdequacyIndex]))
                            {
                                // A blank or unparsable cell leaves val at 0, because TryParse
                                // writes 0 on failure. The parse uses the current culture's number
                                // format.
                                double.TryParse(row[supplyAdequacyIndex], out val);
                            }

                            stockStatusAdequacyData[row[vaccineIndex]] = val;
                        }
                    }
                }
            }

            return stockStatusAdequacyData;
        }

        /// <summary>
        /// Finds the requirement by code using a case-insensitive, current-culture comparison. It
        /// opens the question page with the requirement id as "rid" and the questionnaire id as
        /// "qid".
        /// </summary>
        public async void GoToRequirementDetail(string code)
        {
            var requirement = Questionnaire.Requirements.FirstOrDefault(r => r.Code.Equals(code, StringComparison.CurrentCultureIgnoreCase));

            NavigationParameters p = new NavigationParameters();
            p.Add("rid", requirement.Id);
            p.Add("qid", Questionnaire.Id);

            await _navigationService.NavigateAsync(new Uri("/QuestionRequirementPage/", UriKind.Relative), p);
        }

        /// <summary>
        /// Passes the already built data source as "datamodel", so the chart page receives the
        /// computed figures along with the requirement id.
        /// </summary>
        public async void GoToDetailChartPage(string code)
        {
            var requirement = Questionnaire.Requirements.FirstOrDefault(r => r.Code.Equals(code, StringComparison.CurrentCultureIgnoreCase));

            NavigationParameters p = new NavigationParameters();
            p.Add("requirementId", requirement.Id);
            p.Add("datamodel", _dashboardDataSource);
            p.Add("qid", Questionnaire.Id);

            await _navigationService.NavigateAsync(new Uri("/DetailChartPage/", UriKind.Relative), p);
        }

        /// <summary>
        /// The absolute URI makes Prism replace the navigation stack. The questionnaire and version
        /// ids travel as "qid" and "qvid". The returned task is not awaited because this override
        /// is synchronous.
        /// </summary>
        protected override void GoBack()
        {
            NavigationParameters p = new NavigationParameters();
            p.Add("qid", Questionnaire.Id);
            p.Add("qvid", Questionnaire.VersionId);
            _navigationService.NavigateAsync("/QuestionnaireMainPage/NavigationPage/QuestionnaireCoverPage", p);
        }

        public string Title { get; set; }
        /// <summary>
        /// Non-generic list. It is set once per build to the category chart points.
        /// </summary>
        public IList Items { get; set; }

        /// <summary>
        /// This getter and the ones below forward straight to the data source, so calling any of
        /// them before OnNavigatedTo has finished building it dereferences null.
        /// </summary>
        public List<DashboardChartDataPoint> GetCategoryData()
        {
            return _dashboardDataSource.CategoriesData;
        }

        public List<DashboardChartDataPoint> GetCategoryDataByRequirement()
        {
            return _dashboardDataSource.RequirementsPerCategory;
        }

        public List<DashboardChartDataPoint> GetCriterionData()
        {
            return _dashboardDataSource.CriteriaData;
        }

        public List<DashboardChartDataPoint> GetCriterionDataByRequirement()
        {
            return _dashboardDataSource.RequirementsPerCriteria;
        }

        public List<HeatMapCell> GetHeatMapData()
        {
            return _dashboardDataSource.Cells;
        }

        /// <summary>
        /// A requirement appears only if it matches both codes. The first join pairs per-criterion
        /// and per-category points by Code, and the second maps each pair to its score point in
        /// RequirementsData. Example: criterion matches {R1,R2} and category matches {R2,R3} give
        /// only R2. A code repeated in either list produces repeated results, and the output is
        /// sorted with SortComparer.
        /// </summary>
        public List<DashboardChartDataPoint> GetRequirementsForHeatMapCell(string criterionCode, string categoryCode)
        {
            var requirementsForCriterion = _dashboardDataSource.RequirementsPerCriteria
                .Where(r => r.FilterMapping.Contains(criterionCode));
            var requirementsForCategory = _dashboardDataSource.RequirementsPerCategory
                .Where(r => r.FilterMapping.Contains(categoryCode));

            var requirements = requirementsForCriterion.Join(requirementsForCategory, rct => rct.Code, rcat => rcat.Code,
                    (rct, rcat) => new {rct, rcat})
                .Join(_dashboardDataSource.RequirementsData, a => a.rcat.Code, reqs => reqs.Code, (a, reqs) => reqs)
                .OrderBy(r => r.Code, new SortComparer()).ToList();

            return requirements;
        }

        /// <summary>
        /// Same as the heat-map lookup but filtered by category only. Codes are mapped to score
        /// points and sorted with SortComparer.
        /// </summary>
        public List<DashboardChartDataPoint> GetRequirementsForCategory(string categoryCode)
        {
            var requirementsForCategory = _dashboardDataSource.RequirementsPerCategory
                .Where(r => r.FilterMapping.Contains(categoryCode));

            var requirements = requirementsForCategory
                .Join(_dashboardDataSource.RequirementsData, rcat => rcat.Code, reqs => reqs.Code, (rcat, reqs) => reqs)
                .OrderBy(r => r.Code, new SortComparer()).ToList();

            return requirements;
        }

        /// <summary>
        /// Filters by criterion only, then maps codes to score points and sorts them the same way.
        /// </summary>
        public List<DashboardChartDataPoint> GetRequirementsForCriterion(string criterionCode)
        {
            var requirementsForCriterion = _dashboardDataSource.RequirementsPerCriteria
                .Where(r => r.FilterMapping.Contains(criterionCode));

            var requirements = requirementsForCriterion
                .Join(_dashboardDataSource.RequirementsData, rct => rct.Code, reqs => reqs.Code, (rct, reqs) => reqs)
                .OrderBy(r => r.Code, new SortComparer()).ToList();

            return requirements;
        }

        public List<DashboardChartDataPoint> GetAllRequirements()
        {
            return _dashboardDataSource.RequirementsData;
        }

        public IList<DashboardChartDataPoint> GetStorageCapacity()
        {
            return _dashboardDataSource.StorageCapacities;
        }

        public IList<DashboardChartDataPoint> GetTransportCapacity()
        {
            return _dashboardDataSource.TransportCapacities;
        }

        public IList<DashboardChartDataPoint> GetStockStatus()
        {
            return _dashboardDataSource.StockStatusData;
        }

        public List<DashboardChartDataPoint> GetFilteredScores(string id)
        {
            return _dashboardDataSource.GetFilteredScores(id);
        }

        public List<DashboardChartDataPoint> GetFilteredRequirementScores(string categoryId, string criterionId)
        {
            return _dashboardDataSource.GetFilteredRequirements(categoryId, criterionId);
        }

        /// <summary>
        /// Reads current and required values fresh from the questionnaire rather than from the
        /// stored CapacityData. An unrecognised type string leaves the title empty and both numbers
        /// at 0.
        /// </summary>
        public async void ShowCapacityInfo(string type)
        {
            double availableCapacity = 0;
            double requiredValue = 0;
            var capacities = Questionnaire.GetCapacities();

            string title = "";
            if (type == CapacityDataType.StorageVolumePositive.ToString())
            {
                availableCapacity = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumePositive];
                requiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumePositive];
                title = _translate.GetTranslation("StorageCapacityPositive", "Storage Capacity: Positive");
            }
            else if (type == CapacityDataType.StorageVolumeNegative.ToString())
            {
                availableCapacity = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumeNegative];
                requiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumeNegative];
                title = _translate.GetTranslation("StorageCapacityNegative", "Storage Capacity: Negative");
            }
            else if (type == CapacityDataType.StorageVolumeDry.ToString())
            {
                availableCapacity = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumeDry];
                requiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumeDry];
                title = _translate.GetTranslation("StorageCapacityDryGoods", "Storage Capacity: Dry goods");
            }
            else if (type == CapacityDataType.StorageVolumeCoolantPack.ToString())
            {
                availableCapacity = capacities[QuestionnaireGlobalVariable.CurrentStorageVolumeCoolantPack];
                requiredValue = capacities[QuestionnaireGlobalVariable.RequiredStorageVolumeCoolantPack];
                title = _translate.GetTranslation("StorageCapacityCoolantPacks", "Storage Capacity: Coolant packs");
            }
            else if (type == CapacityDataType.TransportVolumeRefrigerated.ToString())
            {
                availableCapacity = capacities[QuestionnaireGlobalVariable.CurrentTransportVolumeRefrigerated];
                requiredValue = capacities[QuestionnaireGlobalVariable.RequiredTransportVolumeRefrigerated];
                title = _translate.GetTranslation("TransportCapacityRefrigerated", "Transport Capacity: Refrigerated");
            }
            else if (type == CapacityDataType.TransportVolumeNonRefrigerated.ToString())
            {
                availableCapacity = capacities[QuestionnaireGlobalVariable.CurrentTransportVolumeNonRefrigerated];
                requiredValue = capacities[QuestionnaireGlobalVariable.RequiredTransportVolumeNonRefrigerated];
                title = _translate.GetTranslation("TransportCapacityNonRefrigerated", "Transport Capacity: Non Refrigerated");
            }

            // The required value comes first and the available value second, separated by CRLF.
            // string.Format renders both numbers in the current culture.
            string message = string.Format(_translate.GetTranslation("RequiredCapacity", "Required capacity") + ": {0} \r\n" +
                                           _translate.GetTranslation("AvailableCapacity", "Available capacity") + ": {1}", requiredValue, availableCapacity);
            await _dialogService.DisplayAlertAsync(title, message, _translate.GetTranslation("Back", "Back"));
        }

        public IList<DashboardChartDataPoint> GetISCData()
        {
            return _dashboardDataSource.ISCData;
        }

        public IList<DashboardChartDataPoint> GetSCEData()
        {
            return _dashboardDataSource.SCEData;
        }

        /// <summary>
        /// A null code means no filter, so every ISC requirement point is returned. Otherwise a
        /// point is kept when any FilterMapping entry equals the code exactly. A new list is
        /// returned either way.
        /// </summary>
        public IList<DashboardChartDataPoint> GetISCRequirementsData(string criterionCode)
        {
            return _dashboardDataSource.ISCRequirementData.Where(r => criterionCode == null || r.FilterMapping.Any(f => f == criterionCode)).ToList();
        }

        /// <summary>
        /// Same filtering as the ISC variant, applied to the SCE requirement points.
        /// </summary>
        public IList<DashboardChartDataPoint> GetSCERequirementData(string criterionCode)
        {
            return _dashboardDataSource.SCERequirementData.Where(r =>  criterionCode == null || r.FilterMapping.Any( f => f== criterionCode)).ToList();
        }
    }
}
