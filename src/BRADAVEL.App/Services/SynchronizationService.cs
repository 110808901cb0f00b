/*
 * Pulls reference content from a web API into local Realm-backed repositories and works out which
 * content sets need refreshing. CheckForUpdates hashes each local content set and sends the hashes
 * with the user's culture to "checkupdates", which answers with a map of content keys to flags.
 * SyncMobileResources takes that map, or null to mean everything, and runs the matching per-set
 * syncs on a background task. Each sync blocks on its HTTP call, then queues the
 * delete-and-replace of local rows on the main thread, so writes land after the sync method has
 * returned. Failures are not thrown; they set the shared _hadError flag, which syncMobileResources
 * resets and reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BRADAVEL.App.Data;
using BRADAVEL.App.Domain.Entities;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.App.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using welsaFen.Security.Cryptography;

namespace BRADAVEL.App.Services
{
    /// <summary>
    /// Holds one repository per content set and a single API client; the repositories are injected,
    /// and the client is created here.
    /// </summary>
    public class SynchronizationService : ISynchronizationService, IDisposable
    {
        #region fields

        private readonly WebApiClient _apiClient;
        private readonly ITranslationsRepository _translationsRepo;
        private readonly ISupportedCulturesRepository _supportedCulturesRepo;
        private readonly IVaccinesRepository _vaccinesRepo;
        private readonly IColdChainEquipmentE003Repository _coldChainEquipmentE003Repo;
        private readonly IColdChainEquipmentE004Repository _coldChainEquipmentE004Repo;
        private readonly IColdChainEquipmentE005Repository _coldChainEquipmentE005Repo;
        private readonly ICountriesRepository _countriesRepo;
        private readonly ISupplyChainGroupsRepository _supplyChainGroupsRepo;
        private readonly ISupplyChainLevelRepository _supplyChainLevelsRepo;
        private readonly ILocationsRepository _locationRepo;
        private readonly IOrphanQuestionnaireStructureRepository _orphanQuestionnaireRepo;
        private readonly IVersionsRepository _versionsRepo;
        private readonly IQuestionnaireRepository _questionnairesRepo;
        private readonly IResourcesRepository _resourcesRepo;
        private readonly ICategoriesGeneralRepository _categoriesRepo;
        private readonly ICriteriaGeneralRepository _criteriaRepo;
        private readonly IVaccineTracerRepository _tracerRepo;
        private readonly IRequirementScoresRepository _requirementScoresRepo;
        private readonly IAppInfoRepository _appInfoRepository;
        /// <summary>
        /// Set to true by any caught failure, including failures inside queued main-thread
        /// callbacks, and cleared only at the start of syncMobileResources. A callback can
        /// therefore record a failure after that method has already returned its result.
        /// </summary>
        private bool _hadError;
        #endregion

        #region constants

        /// <summary>
        /// These keys name the entries of the hash dictionary built by GetContentHash and are the
        /// keys syncMobileResources reads from the update map. That method indexes a non-null map
        /// with each key directly, so a map missing any key throws KeyNotFoundException. Some of
        /// them also serve as controller or parameter names.
        /// </summary>
        private const string Translations = "trans";
        private const string Cce3 = "cce3";
        private const string Cce4 = "cce4";
        private const string Cce5 = "cce5";
        private const string Countries = "countries";
        private const string Vaccines = "vaccines";
        private const string Scgroup = "scgroup";
        private const string Sclevel = "sclevel";
        private const string Versions = "versions";
        private const string Res = "res";
        private const string Orphan = "orphan";
        private const string Cultures = "cultures";
        private const string Categories = "categories";
        private const string Criteria = "criteria";
        private const string Tracers = "tracers";
        private const string Reqscores = "reqscores";
        #endregion

        /// <summary>
        /// The numeric value is sent as the "type" parameter to the shared "coldchainequipment"
        /// controller; 3 is paired with the E003 repository, 4 with E004 and 5 with E005.
        /// </summary>
        enum CCETypes
        {
            Type3 = 3,
            Type4 = 4,
            Type5 = 5
        }

        public SynchronizationService(ITranslationsRepository translationsRepo,
            ISupportedCulturesRepository supportedCulturesRepo,
            IVaccinesRepository vaccinesRepository,
            IColdChainEquipmentE003Repository coldChainEquipmentE003Repo,
            IColdChainEquipmentE004Repository coldChainEquipmentE004Repo,
            IColdChainEquipmentE005Repository coldChainEquipmentE005Repo,
            ICountriesRepository countriesRepo,
            ISupplyChainGroupsRepository supplyChainRepo,
            ILocationsRepository locationRepo,
            IOrphanQuestionnaireStructureRepository orphanQuestionnaireRepo,
            IVersionsRepository versionsRepo,
            IQuestionnaireRepository questionnairesRepo,
            IResourcesRepository resourcesRepo,
            ICategoriesGeneralRepository categoriesRepo,
            ICriteriaGeneralRepository criteriaRepo,
            IVaccineTracerRepository tracerRepo,
            IRequirementScoresRepository requirementScoresRepo,
            IAppInfoRepository appInfoRepository,
            ISupplyChainLevelRepository supplyChainLevelsRepo
            )
        {
            _apiClient = new WebApiClient();
            _translationsRepo = translationsRepo;
            _supportedCulturesRepo = supportedCulturesRepo;
            _vaccinesRepo = vaccinesRepository;
            _coldChainEquipmentE003Repo = coldChainEquipmentE003Repo;
            _coldChainEquipmentE004Repo = coldChainEquipmentE004Repo;
            _coldChainEquipmentE005Repo = coldChainEquipmentE005Repo;
            _countriesRepo = countriesRepo;
            _supplyChainGroupsRepo = supplyChainRepo;
            _locationRepo = locationRepo;
            _orphanQuestionnaireRepo = orphanQuestionnaireRepo;
            _versionsRepo = versionsRepo;
            _questionnairesRepo = questionnairesRepo;
            _resourcesRepo = resourcesRepo;
            _categoriesRepo = categoriesRepo;
            _criteriaRepo = criteriaRepo;
            _tracerRepo = tracerRepo;
            _requirementScoresRepo = requirementScoresRepo;
            _appInfoRepository = appInfoRepository;
            _supplyChainLevelsRepo = supplyChainLevelsRepo;
            _hadError = false;
        }

        /// <summary>
        /// Blocks on GetAsync through .Result, so request and deserialization errors surface here
        /// and are caught below. Returns false only when that call throws. It returns true when the
        /// response is empty, in which case local data is kept, and also when the later main-thread
        /// replace fails.
        /// </summary>
        bool Sync<T>(IRepository<T> repo, string apiControllerName,
            IDictionary<string, object> parameters = null)
            where T: Realms.RealmObject
        {
            IEnumerable<T> apiResponse = null;

            try
            {
                apiResponse = _apiClient.GetAsync<IEnumerable<T>>(apiControllerName, parameters).Result;
                // A null or empty response leaves the local table untouched, so an empty server
                // answer never clears stored content.
                if (apiResponse is {} && apiResponse.Any())
                {   
                    // The replace is queued on the main thread and runs after this method returns,
                    // which is why its failure can only be reported through _hadError.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // The whole table is replaced: existing rows are deleted, then every
                            // row from the response is added. If AddRange throws, the delete has
                            // already run, and the catch only sets _hadError.
                            repo.Delete();
                            repo.AddRange(apiResponse);
                        }
                        catch (Exception)
                        {
                            _hadError = true;
                        }
                    });
                }
            }
            catch(Exception)
            { 
                _hadError = true;
                return false;
            }

            return true;
        }

        public bool SyncTranslations()
        {
            // Uses the current user's culture; when there is no current user or no culture, it
            // falls back to SettingsHelper.DefaultCultureName.
            var parameters = new Dictionary<string, object>
            {
                { "id", UserViewModel.Current?.Culture?.ToString() ?? SettingsHelper.DefaultCultureName }
            };

            // The controller name "translations" differs from the "trans" key used in the update
            // map.
            return Sync(_translationsRepo, "translations", parameters);
        }

        public bool SyncVaccines()
        {
            return Sync(_vaccinesRepo, Vaccines);
        }

        public bool SyncCultures()
        {
            return Sync(_supportedCulturesRepo, "languages");
        }

        /// <summary>
        /// The boolean result of Sync is discarded, so callers learn of failures only through
        /// _hadError.
        /// </summary>
        void SyncCCE3()
        {
            var parameters = new Dictionary<string, object>
            {
                ["type"] = (int) CCETypes.Type3
            };

            Sync(_coldChainEquipmentE003Repo, "coldchainequipment", parameters);
        }

        void SyncCCE4()
        {
            var parameters = new Dictionary<string, object>
            {
                ["type"] = (int) CCETypes.Type4
            };

            Sync(_coldChainEquipmentE004Repo, "coldchainequipment", parameters);
        }

        void SyncCCE5()
        {
            var parameters = new Dictionary<string, object>
            {
                ["type"] = (int) CCETypes.Type5
            };

            Sync(_coldChainEquipmentE005Repo, "coldchainequipment", parameters);
        }

        public bool SyncCountries()
        {
            return Sync(_countriesRepo, Countries);
        }
        public bool SyncLocations()
        {
            return Sync(_locationRepo, "locations");
        }

        public bool SyncSupplyChainGroups()
        {
            return Sync(_supplyChainGroupsRepo, "supplychaingroup");
        }

        public bool SyncSupplyChainLevels()
        {
            return Sync(_supplyChainLevelsRepo, "supplychainlevel");
        }


        /// <summary>
        /// syncMobileResources uses this result to decide whether to stamp
        /// QuestionnaireVersionLastUpdate.
        /// </summary>
        public bool SyncOrphanQuestionnaireStructures()
        {
            return Sync(_orphanQuestionnaireRepo, "OrphanQuestionnaireStructure");
        }

        public bool SyncVersions()
        {
            return Sync(_versionsRepo, Versions);
        }

        /// <summary>
        /// Works like Sync, except that resources the user marked as favorite survive the refresh.
        /// Example: local {A favorite, B}, server {A, C} leaves A with its local copy and favorite
        /// flag, deletes B, adds C, and ignores the server's copy of A.
        /// </summary>
        public bool SyncResources()
        {
            IEnumerable<Resource> apiResponse = null;

            try
            {
                apiResponse = _apiClient.GetAsync<IEnumerable<Resource>>("resources").Result;
                if (apiResponse is {} && apiResponse.Any())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // This is a deferred query, so each use below runs it again against
                            // the repository. The non-favorites are deleted first, so it still
                            // returns the same favorites when AddRange runs.
                            var favorites = _resourcesRepo.Get().Where(r => r.IsFavorite);
                            // ToList takes a snapshot first, so the deletes do not run while the
                            // repository query is still being enumerated.
                            foreach (var resource in _resourcesRepo.Get().Except(favorites).ToList()
                            ) //remove the non favs in order to prevent duplications
                                _resourcesRepo.Delete(resource);

                            // Server items whose Id matches a kept favorite are dropped, so the
                            // favorite is not stored twice.
                            _resourcesRepo.AddRange(apiResponse.Where(nr => favorites.All(f => f.Id != nr.Id))
                                .ToList()); //add only the api data not included in the favs
                        }
                        catch(Exception){
                            _hadError = true;
                        }
                    });
                }
            }
            catch(Exception)
            { 
                _hadError = true;
                return false;
            }

            return true;
        }

        public bool SyncCategories()
        {
            return Sync(_categoriesRepo, Categories);
        }

        public bool SyncCriteria()
        {
            return Sync(_criteriaRepo, Criteria);
        }

        public bool SyncTracers()
        {
            return Sync(_tracerRepo, "vaccinetracers");
        }

        public bool SyncMaxScores()
        {
            return Sync(_requirementScoresRepo, "requirementscores");
        }
        
        /// <summary>
        /// Copies the sections of one orphan questionnaire structure into every questionnaire that
        /// is an orphan and still has status New. It returns early when there are no stored
        /// structures, and it does nothing when the chosen structure has no sections.
        /// </summary>
        private void UpdateNewOrphans()
        {
            var orphans = _orphanQuestionnaireRepo.Get();
            if (orphans is null || !orphans.Any())
                return;
                
            var latestVersion = _questionnairesRepo.GetHighestVersion(_versionsRepo);
            // Prefers the structure whose VersionId equals the highest questionnaire version. When
            // none matches, it takes the highest Major, then the highest Minor: structures 3.1,
            // 3.0 and 2.9 give 3.1.
            var activeOrphan = orphans.FirstOrDefault(o => o.VersionId == latestVersion) ??
                               orphans.OrderByDescending(s => s.Major).ThenByDescending(s => s.Minor)
                                   .FirstOrDefault();

            var sections = activeOrphan?.Sections;

            if (sections != null && sections.Any())
            {
                var orphanQuestionnaires = _questionnairesRepo.Get().Where(q =>
                    q.IsOrphan && q.StatusCode == QuestionnaireStatus.New.Code);
                orphanQuestionnaires.ForEach(q =>
                {
                    // Each questionnaire is changed in its own write transaction on that
                    // questionnaire's Realm.
                    q.Realm.Write(() =>
                    {
                        // Clearing before adding replaces the sections instead of merging them, so
                        // sections missing from the new structure are removed.
                        q.Sections.Clear();
                        sections.ForEach(s => { q.Sections.Add(s); });
                    });
                });
            }
        }
        
        /// <summary>
        /// A null map means "sync everything". Otherwise only the sets flagged true are synced, in
        /// the fixed order below, and the AppInfo timestamps are stamped last. Only the orphan sync
        /// result is kept; the others matter only through _hadError. The returned value covers only
        /// failures caught before this method returns.
        /// </summary>
        bool syncMobileResources(Dictionary<string, bool> toUpdate)
        {
            _hadError = false;
            bool questionnaireUpdated = false;
  
            // The null check short-circuits, so the indexer is never reached for a null map.
            if (toUpdate is null || toUpdate[Translations])
                SyncTranslations();
            if (toUpdate is null || toUpdate[Cce3])
                SyncCCE3();
            if (toUpdate is null || toUpdate[Cce4])
                SyncCCE4();
            if (toUpdate is null || toUpdate[Cce5])
                SyncCCE5();
            if (toUpdate is null || toUpdate[Countries])
                SyncCountries();
            if (toUpdate is null || toUpdate[Vaccines])
                SyncVaccines();
            if (toUpdate is null || toUpdate[Scgroup])
                SyncSupplyChainGroups();
            if (toUpdate is null || toUpdate[Sclevel])
                SyncSupplyChainLevels();
            if (toUpdate is null || toUpdate[Versions])
                SyncVersions();
            if (toUpdate is null || toUpdate[Res])
                SyncResources();
            if (toUpdate is null || toUpdate[Cultures])
                SyncCultures();
            if (toUpdate is null || toUpdate[Orphan])
            {
                questionnaireUpdated = SyncOrphanQuestionnaireStructures();
                // Queued after the orphan sync has queued its own replace callback, so the section
                // update is scheduled behind that replace.
                Device.BeginInvokeOnMainThread(() => UpdateNewOrphans());
            }

            if (toUpdate is null || toUpdate[Categories])
                SyncCategories();
            if (toUpdate is null || toUpdate[Criteria])
                SyncCriteria();
            if (toUpdate is null || toUpdate[Tracers])
                SyncTracers();
            if (toUpdate is null || toUpdate[Reqscores])
                SyncMaxScores();
            // Queued on the main thread. ContentLastUpdate is set even when no flag was true or
            // every sync failed. QuestionnaireVersionLastUpdate is set only when the orphan sync
            // returned true.
            Device.BeginInvokeOnMainThread(()=> {
            
                var appInfo = _appInfoRepository.Get().FirstOrDefault();
                // On first run there is no AppInfo record. The new object is filled in before Add,
                // so no write transaction is needed here.
                if (appInfo is null)
                {
                    appInfo = new AppInfo {ContentLastUpdate = DateTimeOffset.Now};
                    if (questionnaireUpdated)
                    {
                        appInfo.QuestionnaireVersionLastUpdate = DateTimeOffset.Now;
                    }

                    _appInfoRepository.Add(appInfo);
                    return;
                }
                
                // An existing record is a managed Realm object, so its fields can only change
                // inside a write.
                appInfo.Realm.Write(() => {
                    appInfo.ContentLastUpdate = DateTimeOffset.Now;
                    
                    if (questionnaireUpdated)
                    {
                        appInfo.QuestionnaireVersionLastUpdate = DateTimeOffset.Now;
                    }
                });
            });

            return !_hadError;
        }
        
        /// <summary>
        /// Runs the sync on a thread-pool task. The token can only stop the task from starting; the
        /// sync itself never checks it.
        /// </summary>
        public Task<bool> SyncMobileResources(Dictionary<string, bool> contentToUpdate , CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() => syncMobileResources(contentToUpdate), cancellationToken);
        }

        /// <summary>
        /// Runs synchronously on the calling thread and resolves its own repository instances,
        /// which the finally block disposes. It requests translations for every questionnaire
        /// version stored locally and applies each one to the questionnaires of that version.
        /// Afterwards it refreshes CountryName on all questionnaires, whether or not any
        /// translation came back. Failures only set _hadError.
        /// </summary>
        public void SyncQuestionnaireTranslations()
        {
            List<QuestionnaireTranslation> questionnairesTranslations = null;
            var questionnaireRepo = DependencyService.Resolve<IQuestionnaireRepository>();
            var countryRepo = DependencyService.Resolve<ICountriesRepository>();
            try
            {
                var parameters = new Dictionary<string, object>();
                // The distinct version ids are sent as one JSON array in the "versions" parameter;
                // three questionnaires on two versions give a two-element array.
                var versions = questionnaireRepo.Get().Select(q => q.VersionId).Distinct();
                var versionIds = JsonConvert.SerializeObject(versions);

                parameters[Versions] = versionIds;
                questionnairesTranslations =
                    _apiClient.GetAsync<List<QuestionnaireTranslation>>("QuestionnaireTranslations", parameters)
                        .Result;
                if (questionnairesTranslations is {} && questionnairesTranslations.Any())
                {
                    foreach (var translation in questionnairesTranslations)
                    {
                        var questionnaires = questionnaireRepo.Get().Where(
                            q => q.VersionId == translation.VersionId).ToList();

                        if (questionnaires.Any())
                        {
                            // The write is opened on the first questionnaire's Realm and covers
                            // the changes made by TranslateQuestionnaires to the whole list.
                            questionnaires.FirstOrDefault().Realm.Write(() =>
                            {
                                TranslateQuestionnaires(questionnaires, translation);
                            });
                        }
                    }
                }
                
                //update country name 
                var questionneTranslated = questionnaireRepo.Get().ToList();
                var country = countryRepo.Get().ToList();
                foreach (var quest in questionneTranslated)
                {
                    // Countries are matched by CountryId. When no country matches, or its name is
                    // empty, the questionnaire keeps its current CountryName.
                    var countryName = country.FirstOrDefault(c => c.CountryId == quest.CountryId)?.Name;
                    
                    if (!string.IsNullOrEmpty(countryName))
                    {
                        quest.Realm.Write(()=> { quest.CountryName = countryName; });
                    }
                }
                
            }
            catch(Exception)
            { 
                _hadError = true;
            }
            finally
            {
                questionnaireRepo.Dispose();
                countryRepo.Dispose();
            }
        }

        /// <summary>
        /// Mutates managed objects, so it has to run inside a Realm write, as its caller does.
        /// Sections, questions, options, requirements, categories and criteria are each matched by
        /// Id; anything without a match keeps its current text.
        /// </summary>
        private void TranslateQuestionnaires(List<Questionnaire> questionnaires, QuestionnaireTranslation translation)
        {
            foreach (var quest in questionnaires)
            {
                foreach (var section in quest.Sections)
                {
                    var sectionTranslated =
                        translation.Sections.FirstOrDefault(sc => sc.Id == section.Id);
                   
                    if (sectionTranslated != null)
                    {
                        section.Title = sectionTranslated.Title;
                        section.Guidance = sectionTranslated.Guidance;
                        
                        foreach (var qstion in section.Questions)
                        {
                            // Questions and Options on the translation may be null; the
                            // null-conditional turns that into "no match".
                            var qstTranslated = sectionTranslated.Questions?.FirstOrDefault(qt =>
                                qstion.Id == qt.Id);
                            if (qstTranslated != null)
                            {
                                qstion.Title = qstTranslated.Title;
                                qstion.Guidance = qstTranslated.Guidance;

                                foreach (var option in qstion.Options)
                                {
                                    var optionTranslated = qstTranslated.Options?.FirstOrDefault(ot =>
                                        ot.Id == option.Id);
                                    if (optionTranslated != null) 
                                        option.Key = optionTranslated.Title;
                                }
                            }
                        }
                    }
                }

                foreach (var requirement in quest.Requirements)
                {
                    var reqTranslated =
                        translation.Requirements.FirstOrDefault(rt => rt.Id == requirement.Id);
                    if (reqTranslated != null)
                    {
                        requirement.Guidance = reqTranslated.Guidance;
                        requirement.Name = reqTranslated.Title;
                    }

                    // The category lookup runs even when the requirement itself had no
                    // translation.
                    var categoryTranslated =
                        translation.Categories.FirstOrDefault(c => c.Id == requirement.Category.Id);
                    if (categoryTranslated != null)
                    {
                        requirement.Category.Name = categoryTranslated.Title;
                        requirement.Category.Guidance = categoryTranslated.Guidance;
                    }

                    foreach (var criterion in requirement.Criteria)
                    {
                        var criterionTranslated =
                            translation.Criteria.FirstOrDefault(c => c.Id == criterion.Id);
                        if (criterionTranslated != null)
                        {
                            criterion.Guidance = criterionTranslated.Guidance;
                            criterion.Name = criterionTranslated.Title;
                        }
                    }
                    // Each requirement's resources are cleared and rebuilt from the full
                    // translation.Resources list, so every requirement in the questionnaire ends
                    // up with the same resource entries.
                    requirement.Resources.Clear();
                    foreach (var resource in translation.Resources)
                    {
                        requirement.Resources.Add(new RequirementResource(resource.ResourceId, resource.AssessorPriority,
                            resource.ManagerPriority, resource.SectionReference));
                    }
                }
            }
        }

        /// <summary>
        /// Hashes are computed on the calling thread before the request is sent. If the token is
        /// already cancelled, it throws before any network call. The returned map uses the same
        /// keys as the hashes and can be passed directly to SyncMobileResources.
        /// </summary>
        public Task<Dictionary<string, bool>> CheckForUpdates(CancellationToken cancellationToken = default)
        {
            var hashes = GetContentHash();
            var hashesSerializeObject = JsonConvert.SerializeObject(hashes);
            var culture = UserViewModel.Current.CultureName;

            var parameters = new Dictionary<string, object>
            {
                {"id", culture},
                {
                    "serializedHashDictionary",
                    hashesSerializeObject}
            };
            cancellationToken.ThrowIfCancellationRequested();
            return _apiClient.GetAsync<Dictionary<string, bool>>("checkupdates", parameters, cancellationToken);
        }

        /// <summary>
        /// Each content set is serialized to compact JSON with MyContractResolver and hashed with
        /// the keyed hasher. Where ordering is applied, the same content gives the same hash
        /// whatever order the storage returns. Countries, vaccines, supply chain groups and
        /// versions are serialized in repository order. Resources, requirement scores and supply
        /// chain levels are projected to a few fields, so changes to their other fields do not
        /// change the hash.
        /// </summary>
        Dictionary<string, string> GetContentHash()
        {
            var hasher = new HMACMD5("key");

            //requirementscores
            var resultReq = _requirementScoresRepo.Get()
                .Select(reqScore =>
                    new
                    {
                        reqScore.RequirementId,
                        reqScore.VersionId,
                        reqScore.SupplyChainCode,
                        reqScore.Score
                    }).OrderBy(c => c.RequirementId).ThenBy(c => c.VersionId).ThenBy(c => c.SupplyChainCode);
            
            // Resources sort by Code and fall back to Title when Code is null.
            var resultResources = _resourcesRepo.Get()
                .Select(r => new{r.Code, r.Title, r.LastUpdate}).OrderBy(r=>r.Code ?? r.Title);
            
            // For orphans, only the VersionId of the highest Major/Minor structure is hashed; with
            // no structures, null is serialized. Tracer options are sorted inside each tracer, so
            // their stored order does not affect the hash.
            var result = new Dictionary<string, string>
            {
                [Translations] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(
                        _translationsRepo.GetAllForCurrentCulture().OrderBy(t=>t.ResourceKey),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Cce3] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_coldChainEquipmentE003Repo.Get().OrderBy(c=>c.Id),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Cce4] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_coldChainEquipmentE004Repo.Get().OrderBy(c=>c.Id),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Cce5] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_coldChainEquipmentE005Repo.Get().OrderBy(c=>c.Id),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Countries] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_countriesRepo.Get(),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Vaccines] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_vaccinesRepo.Get(),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Scgroup] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_supplyChainGroupsRepo.Get(),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Sclevel] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_supplyChainLevelsRepo.Get()
                            .OrderBy(l => l.Code)
                            .Select(l=> new{l.Id, l.Code, l.GroupId, l.Members}),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Versions] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(_versionsRepo.Get(),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Res] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(resultResources,
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Orphan] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(
                        _orphanQuestionnaireRepo.Get().OrderByDescending(o => o.Major).ThenByDescending(o => o.Minor)
                            .FirstOrDefault()?.VersionId,
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Cultures] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(
                        _supportedCulturesRepo.Get().OrderBy(s=>s.Culture),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Criteria] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(
                        _criteriaRepo.Get().OrderBy(c=>c.Code).ThenBy(c=>c.VersionId).ThenBy(c=>c.Id),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Categories] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(
                        _categoriesRepo.Get().OrderBy(c=>c.Code).ThenBy(c=>c.VersionId).ThenBy(c=>c.Id),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Tracers] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(
                        _tracerRepo.Get().OrderBy(c=>c.Code).Select(c=>new {c.Code, Options = c.Options.OrderBy(o=>o).ToList()}),
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance})),
                [Reqscores] =
                    hasher.ComputeHashToBase64String(JsonConvert.SerializeObject(resultReq,
                        Formatting.None,
                        new JsonSerializerSettings {ContractResolver = MyContractResolver.Instance}))
            };
            return result;
        }

        /// <summary>
        /// Only the translations repository is disposed here; the other injected repositories are
        /// not.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        
        private bool _disposedValue;
        
        /// <summary>
        /// _disposedValue turns repeated calls into no-ops. With disposing false, nothing is
        /// released; the call only marks the service as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _translationsRepo?.Dispose();
                }
                _disposedValue = true;
            }
        }
    }
}
