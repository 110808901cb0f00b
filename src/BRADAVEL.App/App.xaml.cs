/*
 * Sets up the Prism-based app: Prism calls RegisterTypes to fill the container, then OnInitialized
 * to build the UI. OnInitialized attaches crash-report handlers, starts App Center, applies the
 * stored culture, records the first launch of each build, resets the update-check setting and
 * shows MainPage. RegisterTypes keeps the Realm configuration in a field that
 * CreateUnitOfWorkFactory reads later, when the container resolves a unit of work. The App Center
 * callbacks show dialogs on the current MainPage. They report the user's choice back to the SDK
 * from task continuations.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;
using Realms;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Essentials;
using BRADAVEL.App.Views;
using Device = Xamarin.Forms.Device;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using BRADAVEL.App.Services;
using BRADAVEL.App.Infrastructure.Services.Resources;
using BRADAVEL.ScoreFormula;
using Application = Xamarin.Forms.Application;

namespace BRADAVEL.App
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Tag passed with every attachment text built by the crash-report handlers below.
        /// </summary>
        const string LogTag = "BRADAVEL.AssessmentTool";

        /// <summary>
        /// Set in RegisterTypes. CreateUnitOfWorkFactory opens the database from it only when no
        /// Realm named "EvmContext" is registered.
        /// </summary>
        public RealmConfiguration RealmConfiguration;

        public static object ParentWindow { get; set; }

        public bool IsCheckedForUpdates { get; set; }

        public enum Theme { Light, Dark }

        public static Theme AppTheme { get; set; }

        public App() : this(null) { }

        /// <summary>
        /// The parameterless constructor forwards a null initializer, so a platform with no extra
        /// registrations can use it.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer, true) { }

        protected override void OnInitialized()
        {
            // Loads the XAML-declared parts of the app before the rest of start-up uses them.
            InitializeComponent();

            // The handlers are attached before App Center starts, so reports sent during start-up
            // also reach them.
            Crashes.SendingErrorReport += SendingErrorReportHandler;
            Crashes.SentErrorReport += SentErrorReportHandler;
            Crashes.FailedToSendErrorReport += FailedToSendErrorReportHandler;

            // Not awaited: the async method runs synchronously up to its first await. App Center
            // is therefore started before the culture is set, while the enable calls may finish
            // later.
            MobileCenterConfiguration();

            SetInitialCulture();

            // Written only on the first launch of a new build, as local time in day/month/year
            // 24-hour form. Later launches of the same build keep the stored value.
            if (VersionTracking.IsFirstLaunchForCurrentBuild)
            {
                Preferences.Set("EVM_INSTALL_DATE", DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
            }

            // Reset on every start, so a true stored in an earlier session does not carry over.
            SettingsHelper.Set("IsCheckedForUpdates", false);

            var currentTheme = Xamarin.Essentials.AppInfo.RequestedTheme;

            // Assigned directly rather than through Prism navigation. The update and crash dialogs
            // below are shown on this page.
            MainPage = new MainPage();
        }

        async void MobileCenterConfiguration()
        {
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            // The callbacks are assigned before AppCenter.Start, so they are already in place when
            // the SDK handles pending reports or releases.
            Crashes.ShouldProcessErrorReport = ShouldProcess;
            Crashes.ShouldAwaitUserConfirmation = ConfirmationHandler;
            Distribute.ReleaseAvailable = OnReleaseAvailable;
            
            var droidKey = AppSettingsManager.Settings["MobileCenterDroidKey"];
            var iosKey = AppSettingsManager.Settings["MobileCenterIOSKey"];
            var UWPKey = AppSettingsManager.Settings["MobileCenterUWPKey"];

            // One start string carries the key for each platform as "uwp=…;android=…;ios=…", and
            // the SDK uses the entry that matches the running platform.
            AppCenter.Start("uwp=" + UWPKey + ";" +
                        "android=" + droidKey + ";" +
                        "ios=" + iosKey,
                       typeof(Analytics), typeof(Crashes), typeof(Distribute));

            // The three services are enabled one after another. VersionTracking.Track runs only
            // after all three awaits complete.
            await Analytics.SetEnabledAsync(true);
            await Crashes.SetEnabledAsync(true);
            await Distribute.SetEnabledAsync(true);

            VersionTracking.Track();

        }

        /// <summary>
        /// Returning true tells Distribute that the app shows its own dialog, so the SDK waits for
        /// NotifyUpdateAction instead of showing its default one. The title joins the short version
        /// and the build number with a dot.
        /// </summary>
        bool OnReleaseAvailable(ReleaseDetails releaseDetails)
        {
            var versionName = releaseDetails.ShortVersion;
            var versionCodeOrBuildNumber = releaseDetails.Version;
            var releaseNotes = releaseDetails.ReleaseNotes;
            var releaseNotesUrl = releaseDetails.ReleaseNotesUrl;
            var customDialogTitle = "Version " + versionName + "." + versionCodeOrBuildNumber + " is now available!";

            // A mandatory update gets a one-button alert, so it cannot be postponed. That overload
            // returns a plain Task, while the two-button form returns Task<bool> that is true for
            // "Download and Install".
            var dialogTask = (releaseDetails.MandatoryUpdate ?
                (Application.Current.MainPage).DisplayAlert(customDialogTitle, releaseNotes, "Download and Install") :
                (Application.Current.MainPage).DisplayAlert(customDialogTitle, releaseNotes, "Download and Install", "Maybe later!"));

            dialogTask.ContinueWith((task) =>
            {
                // The || short-circuits, so the Task<bool> cast is reached only for the two-button
                // dialog. In the mandatory case the task has no bool result.
                if (releaseDetails.MandatoryUpdate || ((Task<bool>)task).Result)
                {
                    Distribute.NotifyUpdateAction(UpdateAction.Update);
                }
                else
                {
                    Distribute.NotifyUpdateAction(UpdateAction.Postpone);
                }
            });

            return true;
        }

        static void SendingErrorReportHandler(object sender, SendingErrorReportEventArgs e)
        {
            ErrorAttachmentLog.AttachmentWithText(LogTag, "Sending error report");
            var report = e.Report;

            // Attaches the stack trace when there is one. The Android thread name is used only as
            // a fallback when it is absent.
            if (report.StackTrace != null)
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, report.StackTrace.ToString());
            }
            else if (report.AndroidDetails != null)
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, report.AndroidDetails.ThreadName);
            }
        }

        static void SentErrorReportHandler(object sender, SentErrorReportEventArgs e)
        {
            ErrorAttachmentLog.AttachmentWithText(LogTag, "Sent error report");
            var report = e.Report;

            // Unlike the sending handler, this one records an explicit note when there is no stack
            // trace.
            if (report.StackTrace != null)
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, report.StackTrace.ToString());
            }
            else
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, "No system exception was found");
            }

            // Checked on its own, so a report with both a stack trace and Android details gets
            // both texts.
            if (report.AndroidDetails != null)
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, report.AndroidDetails.ThreadName);

            }
        }

        static void FailedToSendErrorReportHandler(object sender, FailedToSendErrorReportEventArgs e)
        {
            ErrorAttachmentLog.AttachmentWithText(LogTag, "Failed to send error report");
            var report = e.Report;

            if (report.StackTrace != null)
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, report.StackTrace.ToString());
            }
            else if (report.AndroidDetails != null)
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, report.AndroidDetails.ThreadName);
            }

            // Only notes that an exception exists. Its message and details are not attached.
            if (e.Exception != null)
            {
                ErrorAttachmentLog.AttachmentWithText(LogTag, "There is an exception associated with the failure");
            }
        }

        /// <summary>
        /// Accepts every report without looking at it, logging a line each time.
        /// </summary>
        bool ShouldProcess(ErrorReport report)
        {
            ErrorAttachmentLog.AttachmentWithText(LogTag, "Determining whether to process error report");
            return true;
        }

        /// <summary>
        /// Returning true makes the SDK hold reports until Crashes.NotifyUserConfirmation is
        /// called. The action sheet is posted to the main thread, and the choice is reported from
        /// its continuation.
        /// </summary>
        bool ConfirmationHandler()
        {
            void confirmationAction()
            {
                (Current.MainPage).DisplayActionSheet("Crash detected. Send anonymous crash report?", null, null,
                    "Send", "Always Send", "Don't Send")
                .ContinueWith(arg =>
                {
                    var result = arg.Result;
                    UserConfirmation userConf;
                    // The sheet has no cancel or destruction button, so the result is one of the
                    // three labels or null if dismissed. Anything other than "Send" or "Always
                    // Send" maps to DontSend.
                    if (result == "Send")
                    {
                        userConf = UserConfirmation.Send;
                    }
                    else if (result == "Always Send")
                    {
                        userConf = UserConfirmation.AlwaysSend;
                    }
                    else
                    {
                        userConf = UserConfirmation.DontSend;
                    }
                    Crashes.NotifyUserConfirmation(userConf);
                });
            }
            Device.BeginInvokeOnMainThread(confirmationAction);

            return true;
        }

        void SetInitialCulture()
        {
            // A missing, empty or whitespace-only culture name, e.g. " ", is replaced by the
            // default. The value is then read back, so UserViewModel always receives a stored
            // name.
            if (string.IsNullOrWhiteSpace(SettingsHelper.Get("CultureName")?.ToString()))
            {
                SettingsHelper.Set("CultureName", SettingsHelper.DefaultCultureName);
            }

            UserViewModel.Current.SetModel(SettingsHelper.Get("CultureName")?.ToString());
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Runs before the RealmConfiguration is built, so the configuration is created after
            // module initialization.
            RealmModuleInitializer.Initialize();
            RealmConfiguration = new RealmConfiguration(System.IO.Path.Combine(FileSystem.AppDataDirectory, "evm.realm"))
            {
                // Version 2 is the highest the migration knows, so older realms are migrated.
                SchemaVersion = 2,
                MigrationCallback = RealmMigrations.CallMigration
            };

            // Each repository gets its own unit of work, opened by the factory.
            var container = containerRegistry.GetContainer();
            // With no lifetime manager given, the factory delegate runs on every resolve. Each
            // IUnitOfWork resolve therefore calls CreateUnitOfWorkFactory again and begins a new
            // unit from the fresh factory.
            container.RegisterFactory<IUnitOfWorkFactory>(CreateUnitOfWorkFactory);
            container.RegisterFactory<IUnitOfWork>(c => c.Resolve<IUnitOfWorkFactory>().BeginUnitOfWork());

            // Plain Register gives a new repository instance per resolve.
            containerRegistry.Register<IAppInfoRepository, AppInfoRepository>();
            containerRegistry.Register<ICategoriesGeneralRepository, CategoriesGeneralRepository>();
            containerRegistry.Register<IColdChainEquipmentE003Repository, ColdChainEquipmentE003Repository>();
            containerRegistry.Register<IColdChainEquipmentE004Repository, ColdChainEquipmentE004Repository>();
            containerRegistry.Register<IColdChainEquipmentE005Repository, ColdChainEquipmentE005Repository>();
            containerRegistry.Register<IConflictedQuestionnaireRepository, ConflictedQuestionnaireRepository>();
            containerRegistry.Register<ICountriesRepository, CountriesRepository>();
            containerRegistry.Register<ICriteriaGeneralRepository, CriteriaGeneralRepository>();
            containerRegistry.Register<ILocationsRepository, LocationsRepository>();
            containerRegistry.Register<IOrphanQuestionnaireStructureRepository, OrphanQuestionnaireStructureRepository>();
            containerRegistry.Register<IQuestionnaireRepository, QuestionnaireRepository>();
            containerRegistry.Register<IRequirementScoresRepository, RequirementScoresRepository>();
            containerRegistry.Register<IResourceCategoriesRepository, ResourceCategoriesRepository>();
            containerRegistry.Register<IResourcesRepository, ResourcesRepository>();
            containerRegistry.Register<ISupplyChainGroupsRepository, SupplyChainGroupsRepository>();
            containerRegistry.Register<ISupplyChainLevelRepository, SupplyChainLevelRepository>();
            containerRegistry.Register<ISupportedCulturesRepository, SupportedCulturesRepository>();
            containerRegistry.Register<ITranslationsRepository, TranslationsRepository>();
            containerRegistry.Register<IVaccineTracerRepository, VaccineTracerRepository>();
            containerRegistry.Register<IVaccinesRepository, VaccinesRepository>();
            containerRegistry.Register<IVersionsRepository, VersionsRepository>();

            containerRegistry.Register<IQuestionnairesService, QuestionnairesService>();
            containerRegistry.Register<ISynchronizationService, SynchronizationService>();
            // TranslateExtension is the implementation handed out for ITranslateExtensionService.
            containerRegistry.Register<ITranslateExtensionService, TranslateExtension>();
            containerRegistry.Register<IExpressionEvaluator, ExpressionEvaluator>();
            containerRegistry.Register<IDialogService, DialogService>();
            containerRegistry.Register<IResourcesService, ResourcesService>();

            // Each page is keyed by its type name. NavigationPage is paired with its view model
            // explicitly, while the other pages rely on Prism's default view-model lookup.
            containerRegistry.RegisterForNavigation<NavigationPage, ViewModels.NavigationPageViewModel>(nameof(NavigationPage));
            containerRegistry.RegisterForNavigation<MainPage>(nameof(MainPage));
            containerRegistry.RegisterForNavigation<QuestionnairesCardListing>(nameof(QuestionnairesCardListing));
            containerRegistry.RegisterForNavigation<QuestionnairesDownloadPage>(nameof(QuestionnairesDownloadPage));
            containerRegistry.RegisterForNavigation<OrphanQuestionnairePage>(nameof(OrphanQuestionnairePage));
            containerRegistry.RegisterForNavigation<EditOrphanQuestionnairePage>(nameof(EditOrphanQuestionnairePage));
            containerRegistry.RegisterForNavigation<MergeQuestionnairePage>(nameof(MergeQuestionnairePage));
            containerRegistry.RegisterForNavigation<UserSettingsPage>(nameof(UserSettingsPage));
            containerRegistry.RegisterForNavigation<ResourcesPage>(nameof(ResourcesPage));
            containerRegistry.RegisterForNavigation<CapacityCalculator>(nameof(CapacityCalculator));
            containerRegistry.RegisterForNavigation<PqsFinderPage>(nameof(PqsFinderPage));
            containerRegistry.RegisterForNavigation<PQSDetailPage>(nameof(PQSDetailPage));
            containerRegistry.RegisterForNavigation<AboutPage>(nameof(AboutPage));
            containerRegistry.RegisterForNavigation<QuestionnaireMainPage>(nameof(QuestionnaireMainPage));
            containerRegistry.RegisterForNavigation<QuestionnaireCoverPage>(nameof(QuestionnaireCoverPage));
            containerRegistry.RegisterForNavigation<QuestionnaireSectionListPage>(nameof(QuestionnaireSectionListPage));
            containerRegistry.RegisterForNavigation<SectionCoverPage>(nameof(SectionCoverPage));
            containerRegistry.RegisterForNavigation<QuestionnairePage>(nameof(QuestionnairePage));
            containerRegistry.RegisterForNavigation<QuestionCommentsPage>(nameof(QuestionCommentsPage));
            containerRegistry.RegisterForNavigation<QuestionResourcesPage>(nameof(QuestionResourcesPage));
            containerRegistry.RegisterForNavigation<QuestionRequirementResourcesPage>(nameof(QuestionRequirementResourcesPage));
            containerRegistry.RegisterForNavigation<QuestionRequirementPage>(nameof(QuestionRequirementPage));
            containerRegistry.RegisterForNavigation<DashboardMainPage>(nameof(DashboardMainPage));
            containerRegistry.RegisterForNavigation<DetailChartPage>(nameof(DetailChartPage));
            containerRegistry.RegisterForNavigation<CriteriaPage>(nameof(CriteriaPage));
            containerRegistry.RegisterForNavigation<CategoryPage>(nameof(CategoryPage));
            containerRegistry.RegisterForNavigation<RequirementsPage>(nameof(RequirementsPage));
            containerRegistry.RegisterForNavigation<QuestionnaireAttachmentsPage>(nameof(QuestionnaireAttachmentsPage));
            containerRegistry.RegisterForNavigation<QuestionnaireCommentsPage>(nameof(QuestionnaireCommentsPage));
            containerRegistry.RegisterForNavigation<QuestionnaireFlagsPage>(nameof(QuestionnaireFlagsPage));
        }

        /// <summary>
        /// Prefers a Realm already registered in the app container under the name "EvmContext",
        /// resolving it through the container passed in. Otherwise the factory opens the database
        /// file from RealmConfiguration, which RegisterTypes must have set by then.
        /// </summary>
        object CreateUnitOfWorkFactory(IUnityContainer m)
        {
            if (Container.GetContainer().IsRegistered(typeof(Realm), "EvmContext"))
            {
                return new DbContextFactory(m.Resolve<Realm>("EvmContext"));
            }

            else
            {
                return new DbContextFactory(RealmConfiguration);
            }
        }
    }
}
