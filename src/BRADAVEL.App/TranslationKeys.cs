/*
 * String keys gathered in one static class, so callers write a compile-checked name instead of a
 * literal. Most constants hold a value identical to their name, but several do not, and callers
 * receive only the value. Four members are two-letter codes matching the SupplyChainLevel enum
 * member names rather than words. Because these are const fields, C# copies each value into every
 * calling assembly at compile time, so changing a value also requires rebuilding code in other
 * assemblies that uses it.
 */
using System;
using System.Collections.Generic;

namespace BRADAVEL.App
{
    /// <summary>
    /// Static, so it can never be instantiated or hold instance state. Each member is a public
    /// const string, which also allows use in attribute arguments and switch case labels. Members
    /// run roughly in alphabetical order, though a few sit beside a related key instead;
    /// declaration order has no effect on any value.
    /// </summary>
    public static class TranslationKeys
    {
        /// <summary>
        /// About and AboutText are separate keys; adding a suffix to a name never derives one value
        /// from another, as each constant is an independent literal.
        /// </summary>
        public const string About = "About";
        public const string AboutText = "AboutText";
        /// <summary>
        /// AcceptMerge and AcceptMergeMessage show the Message-suffix pairing used by many keys
        /// below; the two strings have no lookup relation to each other.
        /// </summary>
        public const string AcceptMerge = "AcceptMerge";
        public const string AcceptMergeMessage = "AcceptMergeMessage";
        public const string Add = "Add";
        public const string AddRow = "AddRow";
        public const string AdminRoute = "AdminRoute";
        public const string Alert = "Alert";
        public const string All = "All";
        /// <summary>
        /// AllCriteria is declared before AllCategories, one of the spots where the listing departs
        /// from strict alphabetical order.
        /// </summary>
        public const string AllCriteria = "AllCriteria";
        public const string AllCategories = "AllCategories";
        public const string AllFieldsMandatoryMessage = "AllFieldsMandatoryMessage";
        public const string AllResources = "AllResources";
        public const string AluminumAdjuvant = "AluminumAdjuvant";
        public const string AppContent = "AppContent";
        public const string AppName = "AppName";
        public const string Approved = "Approved";
        public const string AppVersion = "AppVersion";
        public const string Assessment = "Assessment";
        public const string AssessmentDescription = "AssessmentDescription";
        public const string AssessmentName = "AssessmentName";
        public const string Assigned = "Assigned";
        public const string Attachments = "Attachments";
        public const string Authentication = "Authentication";
        public const string AuthenticationErrorMessage = "AuthenticationErrorMessage";
        public const string Author = "Author";
        public const string AutomaticDefrosting = "AutomaticDefrosting";
        /// <summary>
        /// Capacity keys are spread by alphabet: AvailableCapacity here, Capacity and its two
        /// CapacityCalculator keys next, and RequiredCapacity plus the StorageCapacity and
        /// TransportCapacity groups further down.
        /// </summary>
        public const string AvailableCapacity = "AvailableCapacity";
        public const string Back = "Back";
        public const string CalculatingDownloadedQuestionnaireMessage = "CalculatingDownloadedQuestionnaireMessage";
        public const string CalculatingQuestionApplicabilityMessage = "CalculatingQuestionApplicabilityMessage";
        public const string Cancel = "Cancel";
        public const string CancelDownload = "CancelDownload";
        public const string CancelMergeMessage = "CancelMergeMessage";
        public const string CancelOrphanCreationMessage = "CancelOrphanCreationMessage";
        public const string Capacity = "Capacity";
        public const string CapacityCalculator = "CapacityCalculator";
        public const string CapacityCalculatorGuidance = "CapacityCalculatorGuidance";
        public const string Categories = "Categories";
        public const string CategoryScore = "CategoryScore";
        public const string CategoryScoreDetailGraphTitle = "CategoryScoreDetailGraphTitle";
        /// <summary>
        /// CCEquipment3 to CCEquipment5 hold different strings from ColdChainEquipment003 to
        /// ColdChainEquipment005, so the two sets are distinct keys and one cannot stand in for the
        /// other.
        /// </summary>
        public const string CCEquipment3 = "CCEquipment3";
        public const string CCEquipment4 = "CCEquipment4";
        public const string CCEquipment5 = "CCEquipment5";
        /// <summary>
        /// The value begins with Checking, not the CheckFor of the constant name, so a text search
        /// for the value will not find this member; callers always pass
        /// CheckingForConflictsWaitMessage.
        /// </summary>
        public const string CheckForConflictsWaitMessage = "CheckingForConflictsWaitMessage";
        /// <summary>
        /// Six keys share the CheckForUpdates stem: the bare one and variants ending in
        /// ErrorMessage, CancelledMessage, SuccessMessage, Message and WaitMessage, each holding
        /// its own name as value.
        /// </summary>
        public const string CheckForUpdates = "CheckForUpdates";
        public const string CheckForUpdatesErrorMessage = "CheckForUpdatesErrorMessage";
        public const string CheckForUpdatesCancelledMessage = "CheckForUpdatesCancelledMessage";
        public const string CheckForUpdatesSuccessMessage = "CheckForUpdatesSuccessMessage";
        public const string CheckForUpdatesMessage = "CheckForUpdatesMessage";
        public const string CheckForUpdatesWaitMessage = "CheckForUpdatesWaitMessage";
        public const string Chest = "Chest";
        public const string Children = "Children";
        /// <summary>
        /// The Btn suffix exists only in the name; the value is ClearFilters, with a plural noun
        /// and no suffix.
        /// </summary>
        public const string ClearFilterBtn = "ClearFilters";
        public const string ClimateZone = "ClimateZone";
        public const string ColdChainEquipment003 = "ColdChainEquipment003";
        public const string ColdChainEquipment004 = "ColdChainEquipment004";
        public const string ColdChainEquipment005 = "ColdChainEquipment005";
        public const string CombinedRefrigeratorAndFreezer = "CombinedRefrigeratorAndFreezer";
        public const string CommentIsEmptyMessage = "CommentIsEmptyMessage";
        public const string Comments = "Comments";
        public const string CommentsReturnToQuestionnaireMessage = "CommentsReturnToQuestionnaireMessage";
        public const string CopiedToClipboardMessage = "CopiedToClipboardMessage";
        /// <summary>
        /// Flags sits among the Co keys rather than under F; its value is the plain name.
        /// </summary>
        public const string Flags = "Flags";
        public const string CommercialName = "CommercialName";
        public const string Complete = "Complete";
        public const string Confirmation = "Confirmation";
        /// <summary>
        /// ContentIsOutDated and ContentIsUpToDate form a pair, and ContentLastUpdatedOn is a
        /// separate string from the LastUpdatedOn key further down.
        /// </summary>
        public const string ContentIsOutDated = "ContentIsOutDated";
        public const string ContentIsUpToDate = "ContentIsUpToDate";
        public const string ContentLastUpdatedOn = "ContentLastUpdatedOn";
        public const string Contents = "Contents";
        public const string Copy = "Copy";
        public const string CoolantPack = "CoolantPack";
        public const string CoolantPackNominalCapacity = "CoolantPackNominalCapacity";
        public const string CouldNotRetrieveGpsLocationMessage = "CouldNotRetrieveGpsLocationMessage";
        public const string Country = "Country";
        public const string CoverPage = "CoverPage";
        /// <summary>
        /// Unlike ClearFilterBtn, this value keeps the Btn suffix, so a Btn in a constant name does
        /// not tell whether the value carries it; check each value.
        /// </summary>
        public const string CreateBtn = "CreateBtn";
        public const string CreatedBy = "CreatedBy";
        public const string CreatedOn = "CreatedOn";
        /// <summary>
        /// CreateOrphanQuestionnaire pairs with EditOrphanQuestionnaire, while
        /// CancelOrphanCreationMessage and NoOrphanStructuresMessage are further strings with the
        /// Orphan stem.
        /// </summary>
        public const string CreateOrphanQuestionnaire = "CreateOrphanQuestionnaire";
        public const string Criteria = "Criteria";
        public const string CriterionScore = "CriterionScore";
        public const string CriterionScoreDetailGraphTitle = "CriterionScoreDetailGraphTitle";
        public const string Dashboard = "Dashboard";
        public const string Description = "Description";
        public const string Device = "Device";
        /// <summary>
        /// The four Diluent keys sit beside plain SecondaryVolume, StorageTemperature and
        /// TertiaryVolume keys further down; each prefixed and unprefixed pair holds different
        /// strings.
        /// </summary>
        public const string DiluentBundledVaccine = "DiluentBundledVaccine";
        public const string DiluentSecondaryVolume = "DiluentSecondaryVolume";
        public const string DiluentStorageTemperature = "DiluentStorageTemperature";
        public const string DiluentTertiaryVolume = "DiluentTertiaryVolume";
        public const string DoorAlarm = "DoorAlarm";
        public const string DosesPrimaryContainer = "DosesPrimaryContainer";
        public const string Download = "Download";
        /// <summary>
        /// DownloadAllBtn keeps Btn in its value, as DownloadBtn below does; DownloadAllFinished,
        /// DownloadAllFinishedWithErrors and DownloadAllProgress share its DownloadAll stem.
        /// </summary>
        public const string DownloadAllBtn = "DownloadAllBtn";
        public const string DownloadAllFinished = "DownloadAllFinished";
        public const string DownloadAllFinishedWithErrors = "DownloadAllFinishedWithErrors";
        public const string DownloadAllProgress = "DownloadAllProgress";
        public const string DownloadBtn = "DownloadBtn";
        public const string Downloaded = "Downloaded";
        public const string DownloadingContent = "DownloadingContent";
        public const string DownloadResourceError = "DownloadResourceError";
        public const string DownloadStatus = "DownloadStatus";
        public const string DownloadUserQuestionnaireOption = "DownloadUserQuestionnaireOption";
        public const string DownloadPageTitle = "DownloadPageTitle";
        public const string DownloadingQuestionnaireWaitMessage = "DownloadingQuestionnaireWaitMessage";
        public const string Dry = "Dry";
        public const string Edit = "Edit";
        public const string EditOrphanQuestionnaire = "EditOrphanQuestionnaire";
        public const string EnergySource = "EnergySource";
        public const string EnterMaximumStackingHeight = "EnterMaximumStackingHeight";
        public const string EquipmentDetails = "EquipmentDetails";
        public const string Error = "Error";
        public const string ErrorInRequirementFormulaMessage = "ErrorInRequirementFormulaMessage";
        public const string ErrorOpeningSection = "ErrorOpeningSection";
        public const string ErrorUploadingMessage = "ErrorUploadingMessage";
        public const string ExitAppMessage = "ExitAppMessage";
        /// <summary>
        /// Share is declared between Export and ExternalVolume rather than under S;
        /// ExportErrorMessage and ExportSuccessMessage follow it.
        /// </summary>
        public const string Export = "Export";
        public const string Share = "Share";
        public const string ExternalVolume = "ExternalVolume";
        public const string ExportErrorMessage = "ExportErrorMessage";
        public const string ExportSuccessMessage = "ExportSuccessMessage";
        /// <summary>
        /// Value is Filters; as with ClearFilterBtn, the Btn suffix is dropped from the string.
        /// </summary>
        public const string FiltersBtn = "Filters";
        public const string FloorToBottomShelf = "FloorToBottomShelf";
        public const string Formulation = "Formulation";
        public const string Freezer = "Freezer";
        public const string FreezeProtection = "FreezeProtection";
        /// <summary>
        /// FreezerGrossStorageCapacity and FreezerNetStorageCapacity mirror the
        /// RefrigeratorGrossStorageCapacity and RefrigeratorNetStorageCapacity pair;
        /// NetStorageCapacity and VaccineNetStorageCapacity are further net-capacity keys.
        /// </summary>
        public const string FreezerGrossStorageCapacity = "FreezerGrossStorageCapacity";
        public const string FreezerNetStorageCapacity = "FreezerNetStorageCapacity";
        public const string FreezeSensitive = "FreezeSensitive";
        public const string FromApplicabilityFormulaLabel = "FromApplicabilityFormulaLabel";
        public const string FromScoreFormulaLabel = "FromScoreFormulaLabel";
        public const string Generic = "Generic";
        public const string Get = "Get";
        public const string GetBlankQuestionnaire = "GetBlankQuestionnaire";
        public const string GetMyAnswers = "GetMyAnswers";
        public const string GpsLocation = "GpsLocation";
        public const string GpsLocationAccessDeniedMessage = "GpsLocationAccessDeniedMessage";
        public const string GpsLocationNotEnabledMessage = "GpsLocationNotEnabledMessage";
        public const string GpsLocationUpdatedMessage = "GpsLocationUpdatedMessage";
        public const string GrossingFactor = "GrossingFactor";
        public const string GrossVolume = "GrossVolume";
        public const string Guidance = "Guidance";
        public const string HasInvalidAnswersMessage = "HasInvalidAnswersMessage";
        public const string HeatMap = "HeatMap";
        public const string Home = "Home";
        /// <summary>
        /// The value ImportLink differs from the name in both words, so searching for the string
        /// ImportBtn will never find the key value callers pass.
        /// </summary>
        public const string ImportBtn = "ImportLink";
        public const string Imported = "Imported";
        public const string ImportSuccessMessage = "ImportSuccessMessage";
        public const string IncorrectFileFormatMessage = "IncorrectFileFormatMessage";
        public const string Info = "Info";
        /// <summary>
        /// Spelled like the AssessmentStatus.InProgress enum member, but an independent string;
        /// calling ToString on that enum member gives the same text, InProgress.
        /// </summary>
        public const string InProgress = "InProgress";
        public const string InternalRoomDimensions = "InternalRoomDimensions";
        /// <summary>
        /// InvalidEmailAddressMessage, InvalidRealNumberMessage, InvalidTelephoneNumberMessage and
        /// InvalidWholeNumberMessage use the Message suffix, while InvalidLinkError among them ends
        /// in Error instead.
        /// </summary>
        public const string InvalidEmailAddressMessage = "InvalidEmailAddressMessage";
        public const string InvalidLinkError = "InvalidLinkError";
        public const string InvalidRealNumberMessage = "InvalidRealNumberMessage";
        public const string InvalidTelephoneNumberMessage = "InvalidTelephoneNumberMessage";
        public const string InvalidWholeNumberMessage = "InvalidWholeNumberMessage";
        public const string ISCPerformance = "ISCPerformance";
        public const string Language = "Language";
        /// <summary>
        /// The value ModificationDate shares no word with the name LastModified; renaming the
        /// constant must keep this value for callers to go on passing the same key.
        /// </summary>
        public const string LastModified = "ModificationDate";
        public const string LastUpdatedOn = "LastUpdatedOn";
        public const string Latitude = "Latitude";
        public const string LeaveQuestionnairePageMessage = "LeaveQuestionnairePageMessage";
        public const string Level = "Level";
        public const string Lining = "Lining";
        public const string Link = "Link";
        /// <summary>
        /// Value List, without the Btn suffix.
        /// </summary>
        public const string ListBtn = "List";
        public const string ListingQuestionnairesDownloadErrorMessage = "ListingQuestionnairesDownloadErrorMessage";
        public const string ListingQuestionnairesDownloadMessage = "ListingQuestionnairesDownloadMessage";
        public const string Location = "Location";
        public const string LowestDistribution = "LowestDistribution";
        /// <summary>
        /// Not a word key but the code LD, the same text as SupplyChainLevel.LD.ToString(), so
        /// comparing that result with this constant by ordinary string equality matches.
        /// </summary>
        public const string LowestDistributionCode = "LD";
        public const string Logout = "Logout";
        public const string LogoutSuccess = "LogoutSuccess";
        public const string Longitude = "Longitude";
        /// <summary>
        /// UnMarkAsComplete is declared right after MarkAsComplete instead of under U.
        /// </summary>
        public const string MarkAsComplete = "MarkAsComplete";
        public const string UnMarkAsComplete = "UnMarkAsComplete";
        public const string MainPage = "MainPage";
        public const string Manufacturer = "Manufacturer";
        public const string MaybeLater = "MaybeLater";
        public const string MdvpDiscardTime = "MdvpDiscardTime";
        public const string MeasurementDiagramLabel = "MeasurementDiagramLabel";
        public const string Menu = "Menu";
        /// <summary>
        /// The Merge keys hold their own names as values; MergeTakeMine and MergeTakeTheirs are
        /// distinct from TakeMine, TakeTheirs, Mine and Theirs, which are declared as separate
        /// keys.
        /// </summary>
        public const string MergeConcludedMessage = "MergeConcludedMessage";
        public const string MergeConflictsFoundMessage = "MergeConflictsFoundMessage";
        public const string MergeManually = "MergeManually";
        public const string MergeNoConflicts = "MergeNoConflicts";
        public const string MergePageTitle = "MergePageTitle";
        public const string MergeTakeMine = "MergeTakeMine";
        public const string MergeTakeTheirs = "MergeTakeTheirs";
        public const string Mine = "Mine";
        /// <summary>
        /// Inside this class the simple name Model binds to this constant, so code added here would
        /// need a qualified path to reach the BRADAVEL.App.Model namespace.
        /// </summary>
        public const string Model = "Model";
        public const string MoreEVMInfoLinkLabel = "MoreEVMInfoLinkLabel";
        public const string MyFavourites = "MyFavourites";
        public const string NeedGpsLocationMessage = "NeedGpsLocationMessage";
        public const string Negative = "Negative";
        public const string NetStorageCapacity = "NetStorageCapacity";
        public const string New = "New";
        public const string Next = "Next";
        public const string NextSectionButton = "NextSectionButton";
        public const string No = "No";
        public const string NoApplicableQuestions = "NoApplicableQuestions";
        public const string NoApplicableRequirements = "NoApplicableRequirements";
        public const string NoCamera = "NoCamera";
        public const string NoCameraAvailable = "NoCameraAvailable";
        public const string NoDataToShow = "NoDataToShow";
        public const string NoInternetConnectionWarning = "NoInternetConnectionWarning";
        public const string NominalCapacity = "NominalCapacity";
        public const string NonRefrigerated = "NonRefrigerated";
        public const string NoPermissonForResource = "NoPermissonForResource";
        public const string NoOrphanStructuresMessage = "NoOrphanStructuresMessage";
        public const string NoResourcesToShow = "NoResourcesToShow";
        public const string NotAnswered = "NotAnswered";
        /// <summary>
        /// Value NotApplicable omits the Option word in the name.
        /// </summary>
        public const string NotApplicableOption = "NotApplicable";
        /// <summary>
        /// NotDownloadable and NotDownloaded differ by one word and hold different strings, as does
        /// Downloaded, declared earlier.
        /// </summary>
        public const string NotDownloadable = "NotDownloadable";
        public const string NotDownloaded = "NotDownloaded";
        public const string NotSignedIn = "NotSignedIn";
        public const string NumberCoolantPacks = "NumberCoolantPacks";
        public const string NumberOfShelves = "NumberOfShelves";
        /// <summary>
        /// The value is all capitals, OK, while the name is Ok; default .NET string equality is
        /// case-sensitive, so Ok or ok would not equal this value.
        /// </summary>
        public const string Ok = "OK";
        public const string Overwrite = "Overwrite";
        public const string Open = "Open";
        public const string OSVersion = "OSVersion";
        public const string OzoneFriendlyRefrigerant = "OzoneFriendlyRefrigerant";
        public const string Parent = "Parent";
        public const string Pending = "Pending";
        public const string PermissionPromptText = "PermissionPromptText";
        public const string PermissionPromptTitle = "PermissionPromptTitle";
        public const string PharmaceuticalForm = "PharmaceuticalForm";
        public const string PickFile = "PickFile";
        public const string PickPhoto = "PickPhoto";
        public const string Positive = "Positive";
        public const string PQSCategory = "PQSCategory";
        public const string PQSFinder = "PQSFinder";
        public const string PQSNumber = "PQSNumber";
        public const string PQSStatus = "PQSStatus";
        public const string PreparingQuestionnaireMessage = "PreparingQuestionnaireMessage";
        public const string PreparingThisQuestionnaireMessage = "PreparingThisQuestionnaireMessage";
        public const string PrequalificationStatus = "PrequalificationStatus";
        public const string Presentation = "Presentation";
        public const string PreviousSectionButton = "PreviousSectionButton";
        public const string Primary = "Primary";
        /// <summary>
        /// PR is the text of SupplyChainLevel.PR, the enum's first member and so integer 0.
        /// </summary>
        public const string PrimaryCode = "PR";
        public const string Programme = "Programme";
        /// <summary>
        /// Unlike the level codes PrimaryCode, SubnationalCode, LowestDistributionCode and
        /// ServicePointCode, ProgrammeCode holds its own name, not a two-letter code.
        /// </summary>
        public const string ProgrammeCode = "ProgrammeCode";
        public const string ProgrammeQuestionnaire = "ProgrammeQuestionnaire";
        /// <summary>
        /// Declared between ProgrammeQuestionnaire and Progress rather than with the other
        /// Questionnaire keys; position has no effect.
        /// </summary>
        public const string Questionnaire = "Questionnaire";
        public const string Progress = "Progress";
        public const string QuestionCodePrefix = "QuestionCodePrefix";
        public const string QuestionCommentsPageTitle = "QuestionCommentsPageTitle";
        public const string QuestionIsFromTabularViewSection = "QuestionIsFromTabularViewSection";
        /// <summary>
        /// The Questionnaire count and empty-state labels come in three kinds, for comments,
        /// attachments and flags, matching the Section count labels further down, though the
        /// Section attachment key uses singular Attachment where this set uses plural Attachments.
        /// </summary>
        public const string QuestionnaireCommentCountLabel = "QuestionnaireCommentCountLabel";
        public const string QuestionnaireAttachmentsCountLabel = "QuestionnaireAttachmentsCountLabel";
        public const string QuestionnaireFlagCountLabel = "QuestionnaireFlagCountLabel";
        public const string QuestionnaireDownloadErrorMessage = "QuestionnaireDownloadErrorMessage";
        public const string QuestionnaireDownloadSuccessMessage = "QuestionnaireDownloadSuccessMessage";
        public const string QuestionnaireHasUnansweredQuestionsMessage = "QuestionnaireHasUnansweredQuestionsMessage";
        public const string QuestionnaireIsPendingMessage = "QuestionnaireIsPendingMessage";
        /// <summary>
        /// Value ListOfQuestionnaires does not follow the name; SectionListPage uses the same
        /// ListOf pattern with ListOfSections.
        /// </summary>
        public const string QuestionnairesListingPageTitle = "ListOfQuestionnaires";
        public const string QuestionnaireNoCommentsLabel = "QuestionnaireNoCommentsLabel";
        public const string QuestionnaireNoAttachmentsLabel = "QuestionnaireNoAttachmentsLabel";
        public const string QuestionnaireNoFlagsLabel = "QuestionnaireNoFlagsLabel";
        public const string QuestionnaireNotSavedMessage = "QuestionnaireNotSavedMessage";
        public const string QuestionnaireSavedButErrorMessage = "QuestionnaireSavedButErrorMessage";
        public const string QuestionnaireUploadMessage = "QuestionnaireUploadMessage";
        public const string QuestionnaireVersion = "QuestionnaireVersion";
        public const string QuestionnaireWasRemovedMessage = "QuestionnaireWasRemovedMessage";
        public const string QuestionnaireWasSavedMessage = "QuestionnaireWasSavedMessage";
        /// <summary>
        /// Several keys pair a WillBe form with a Was form for the same action, namely set to
        /// complete, set to in progress and removal, each pair being two independent strings.
        /// </summary>
        public const string QuestionnaireWasSetToCompleteMessage = "QuestionnaireWasSetToCompleteMessage";
        public const string QuestionnaireWillBeSetToCompleteMessage = "QuestionnaireWillBeSetToCompleteMessage";
        public const string QuestionnaireWasUploadedMessage = "QuestionnaireWasUploadedMessage";
        public const string QuestionnaireWillBeDownloadedMessage = "QuestionnaireWillBeDownloadedMessage";
        public const string QuestionnaireWillBeDownloadedConflictsMessage = "QuestionnaireWillBeDownloadedConflictsMessage";
        /// <summary>
        /// The value spells WIll with two capitals, unlike the name; since default .NET string
        /// comparison is case-sensitive, changing that casing would change the string callers pass.
        /// </summary>
        public const string QuestionnaireWillBeRemoved = "QuestionnaireWIllBeRemoved";
        public const string QuestionnaireWillBeSetToInProgressMessage = "QuestionnaireWillBeSetToInProgressMessage";
        public const string QuestionnaireWasSetToInProgressMessage = "QuestionnaireWasSetToInProgressMessage";
        public const string QuestionRequirementResourcesPageTitle = "QuestionRequirementResourcesPageTitle";
        public const string QuestionResourcesPageTitle = "QuestionResourcesPageTitle";
        public const string Questions = "Questions";
        /// <summary>
        /// Four QuestionType description keys, for the interview, verification, observation and
        /// calculation types, each equal to its name.
        /// </summary>
        public const string QuestionTypeInterviewDescription = "QuestionTypeInterviewDescription";
        public const string QuestionTypeVerificationDescription = "QuestionTypeVerificationDescription";
        public const string QuestionTypeObservationDescription = "QuestionTypeObservationDescription";
        public const string QuestionTypeCalculationDescription = "QuestionTypeCalculationDescription";
        public const string Refrigerated = "Refrigerated";
        public const string Refrigerator = "Refrigerator";
        public const string RefrigeratorGrossStorageCapacity = "RefrigeratorGrossStorageCapacity";
        public const string RefrigeratorNetStorageCapacity = "RefrigeratorNetStorageCapacity";
        public const string Rejected = "Rejected";
        public const string Remove = "Remove";
        public const string RemoveAllBtn = "RemoveAllBtn";
        public const string RemoveAllMessage = "RemoveAllMessage";
        public const string RemoveResourceMessage = "RemoveResourceMessage";
        public const string RemoveRowMessage = "RemoveRowMessage";
        public const string RemoveSectionMessage = "RemoveSectionMessage";
        public const string RequiredCapacity = "RequiredCapacity";
        public const string RequiredFielsLabel = "RequiredFielsLabel";
        public const string Requirement = "Requirement";
        /// <summary>
        /// The three RequirementQuestionOrigin keys cover applicability, applicability and score
        /// together, and score alone; FromApplicabilityFormulaLabel and FromScoreFormulaLabel are
        /// separate keys built on the same two words.
        /// </summary>
        public const string RequirementQuestionOriginApplicability = "RequirementQuestionOriginApplicability";
        public const string RequirementQuestionOriginApplicabilityAndScore = "RequirementQuestionOriginApplicabilityAndScore";
        public const string RequirementQuestionOriginScore = "RequirementQuestionOriginScore";
        public const string Requirements = "Requirements";
        public const string ResolveConflicts = "ResolveConflicts";
        /// <summary>
        /// The value writes SuccessFully with a capital F while the name uses Successfully; under
        /// case-sensitive comparison these are different strings, and callers pass the value.
        /// </summary>
        public const string ResourceDownloadedSuccessfully = "ResourceDownloadedSuccessFully";
        public const string ResourcePublished = "ResourcePublished";
        /// <summary>
        /// Value Resources, the Btn suffix dropped as for FiltersBtn.
        /// </summary>
        public const string ResourcesBtn = "Resources";
        public const string ResourceTitle = "ResourceTitle";
        /// <summary>
        /// Value Tools without Btn; declared among the R keys rather than under T.
        /// </summary>
        public const string ToolsBtn = "Tools";
        public const string RoomLength = "RoomLength";
        public const string RoomMeasurementsLabel = "RoomMeasurementsLabel";
        public const string RoomStackingHeight = "RoomStackingHeight";
        public const string RoomWidth = "RoomWidth";
        public const string Save = "Save";
        public const string SCE = "SCE";
        public const string SecondaryVolume = "SecondaryVolume";
        public const string SectionCommentCountLabel = "SectionCommentCountLabel";
        public const string SectionAttachmentCountLabel = "SectionAttachmentCountLabel";
        public const string SectionFlagCountLabel = "SectionFlagCountLabel";
        public const string SectionList = "SectionList";
        /// <summary>
        /// Value ListOfSections, unlike the neighbouring SectionList, whose value equals its name;
        /// the two are distinct keys.
        /// </summary>
        public const string SectionListPage = "ListOfSections";
        public const string SectionReference = "SectionReference";
        public const string Select = "Select";
        public const string SelectCategories = "SelectCategories";
        public const string SelectCriteria = "SelectCriteria";
        public const string ServicePoint = "ServicePoint";
        /// <summary>
        /// SP is the text of SupplyChainLevel.SP, the enum's last member and so integer 3.
        /// </summary>
        public const string ServicePointCode = "SP";
        public const string ServiceUnavailable = "ServiceUnavailable";
        /// <summary>
        /// Value Settings, with Btn dropped.
        /// </summary>
        public const string SettingsBtn = "Settings";
        public const string SettingsOfflineMessage = "SettingsOfflineMessage";
        /// <summary>
        /// The Shelf keys cover length, life, thickness, unit dimensions, unit volume and width,
        /// alongside NumberOfShelves, ShelvingUnitLabel and FloorToBottomShelf declared elsewhere.
        /// </summary>
        public const string ShelfLength = "ShelfLength";
        public const string ShelfLife = "ShelfLife";
        public const string ShelfThickness = "ShelfThickness";
        public const string ShelfUnitDimensions = "ShelfUnitDimensions";
        public const string ShelfUnitVolume = "ShelfUnitVolume";
        public const string ShelfWidth = "ShelfWidth";
        public const string ShelvingUnitLabel = "ShelvingUnitLabel";
        public const string SignedInAs = "SignedInAs";
        public const string Subnational = "Subnational";
        /// <summary>
        /// SN is the text of SupplyChainLevel.SN, integer 1; LD is integer 2, so the four codes in
        /// enum order are PR, SN, LD, SP.
        /// </summary>
        public const string SubnationalCode = "SN";
        public const string SolveConflicts = "SolveConflicts";
        public const string SortBy = "SortBy";
        /// <summary>
        /// Eight sort keys, an ascending and a descending one for each of author, date, title and
        /// type, every value matching its name.
        /// </summary>
        public const string SortResourceByAuthorAsc = "SortResourceByAuthorAsc";
        public const string SortResourceByAuthorDesc = "SortResourceByAuthorDesc";
        public const string SortResourceByDateAsc = "SortResourceByDateAsc";
        public const string SortResourceByDateDesc = "SortResourceByDateDesc";
        public const string SortResourceByTitleAsc = "SortResourceByTitleAsc";
        public const string SortResourceByTitleDesc = "SortResourceByTitleDesc";
        public const string SortResourceByTypeAsc = "SortResourceByTypeAsc";
        public const string SortResourceByTypeDesc = "SortResourceByTypeDesc";
        public const string Source = "Source";
        public const string Standalone = "Standalone";
        public const string Status = "Status";
        public const string StockStatus = "StockStatus";
        public const string StockStatusChartTitle = "StockStatusChartTitle";
        public const string StorageCapacity = "StorageCapacity";
        /// <summary>
        /// The StorageCapacity keys add CoolantPacks, DryGoods, Negative and Positive suffixes to
        /// the bare StorageCapacity key; Negative and Positive also exist as standalone keys.
        /// </summary>
        public const string StorageCapacityCoolantPacks = "StorageCapacityCoolantPacks";
        public const string StorageCapacityDryGoods = "StorageCapacityDryGoods";
        public const string StorageCapacityNegative = "StorageCapacityNegative";
        public const string StorageCapacityPositive = "StorageCapacityPositive";
        public const string StorageTemperature = "StorageTemperature";
        public const string Success = "Success";
        /// <summary>
        /// This string shares its name with the SupplyChainLevel enum in Helpers; inside this class
        /// the simple name means the constant, so the enum needs a qualified name in any code added
        /// here.
        /// </summary>
        public const string SupplyChainLevel = "SupplyChainLevel";
        public const string TakeMine = "TakeMine";
        public const string TakeTheirs = "TakeTheirs";
        public const string TakePhoto = "TakePhoto";
        public const string TechnicalId = "TechnicalId";
        public const string TertiaryVolume = "TertiaryVolume";
        public const string Theirs = "Theirs";
        /// <summary>
        /// TransportCapacity has Refrigerated and NonRefrigerated variants, and Refrigerated and
        /// NonRefrigerated also exist as keys on their own.
        /// </summary>
        public const string TransportCapacity = "TransportCapacity";
        public const string TransportCapacityNonRefrigerated = "TransportCapacityNonRefrigerated";
        public const string TransportCapacityRefrigerated = "TransportCapacityRefrigerated";
        /// <summary>
        /// Inside this class the simple name Type binds to this constant, hiding System.Type.
        /// </summary>
        public const string Type = "Type";
        public const string TypeName = "TypeName";
        public const string Unassigned = "Unassigned";
        public const string Unit = "Unit";
        public const string UnresolvedConflictsFoundMessage = "UnresolvedConflictsFoundMessage";
        public const string UnresolvedConflictsPendingMessage = "UnresolvedConflictsPendingMessage";
        public const string UpdatingCompletionPercentages = "UpdatingCompletionPercentages";
        public const string UpdatingRequirementScoresMessage = "UpdatingRequirementScoresMessage";
        public const string Upload = "Upload";
        public const string Uploaded = "Uploaded";
        /// <summary>
        /// Vaccine and Vaccines are separate keys that differ only by the plural s, next to four
        /// keys with the Vaccine prefix.
        /// </summary>
        public const string Vaccine = "Vaccine";
        public const string VaccineDetails = "VaccineDetails";
        public const string VaccineNetStorageCapacity = "VaccineNetStorageCapacity";
        public const string VaccinePreservative = "VaccinePreservative";
        public const string Vaccines = "Vaccines";
        public const string VaccineVialMonitor = "VaccineVialMonitor";
        /// <summary>
        /// Likewise hides System.Version for the simple name Version inside this class.
        /// </summary>
        public const string Version = "Version";
        public const string VoltageRegulator = "VoltageRegulator";
        public const string Warning = "Warning";
        /// <summary>
        /// Yes and No, like the other plain-word keys, hold the word itself as value.
        /// </summary>
        public const string Yes = "Yes";
    }
}
