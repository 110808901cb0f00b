/*
 * Returns the download page's English texts from read-only properties, each getter yielding the
 * same literal every time. The texts with {0}-style placeholders are composite format strings for
 * the caller to fill with string.Format, which throws FormatException when given fewer arguments
 * than the highest placeholder needs.
 */
namespace BRADAVEL.App.Resources
{
    /// <summary>
    /// English texts of the download page; their names are also the translation keys.
    /// </summary>
    public static class AppResources
    {
        public static string Approved => "Approved";
        public static string Cancel => "Cancel";
        /// <summary>
        /// Takes one argument, placed where {0} stands; the same holds for the other texts whose
        /// only placeholder is {0}.
        /// </summary>
        public static string CheckingForConflictsWaitMessage => "Checking questionnaire {0} for conflicts, please wait";
        public static string Confirmation => "Confirmation";
        /// <summary>
        /// Takes two arguments and ends with a Windows line break (\r\n) after the colon, written
        /// into the literal on every platform, so text appended to it starts on a new line.
        /// </summary>
        public static string DownloadAllFinished => "{0} of {1} questionnaires successfully downloaded: \r\n";
        /// <summary>
        /// Needs four arguments: {2} and {3} each start after line breaks, with a blank line
        /// between the two parts.
        /// </summary>
        public static string DownloadAllFinishedWithErrors => "{0} of {1} questionnaires successfully downloaded: \r\n{2}\r\n\r\nError downloading the following questionnaires: \r\n{3}";
        public static string DownloadAllProgress => "Downloading {0} of {1}: {2}";
        public static string DownloadingQuestionnaireWaitMessage => "Downloading questionnaire {0}, please wait";
        public static string DownloadPageTitle => "Download Questionnaires";
        /// <summary>
        /// Needs three arguments; if any is missing, string.Format throws.
        /// </summary>
        public static string DownloadUserQuestionnaireOption => "{0}: {1} (uploaded {2})";
        public static string Error => "Error";
        public static string GetBlankQuestionnaire => "Get blank questionnaire";
        public static string GetMyAnswers => "Get my answers and comments";
        public static string ListingQuestionnairesDownloadErrorMessage => "Unable to load questionnaires, check your network connection";
        public static string ListingQuestionnairesDownloadMessage => "Getting available questionnaires, please wait";
        public static string NoInternetConnectionWarning => "Warning: Not able to acquire an internet connection, please try again later";
        public static string Pending => "Pending";
        public static string PreparingThisQuestionnaireMessage => "Preparing questionnaire {0}, please wait";
        public static string QuestionnaireDownloadErrorMessage => "An error occurred when downloading questionnaire {0}. Please try again later.";
        public static string QuestionnaireDownloadSuccessMessage => "{0} was successfully downloaded.";
        public static string QuestionnaireWillBeDownloadedConflictsMessage => "This questionnaire is already on your device. Do you wish to download it again? If you do, the two versions of the questionnaire will be merged and you will need to resolve any conflicts.";
        public static string QuestionnaireWillBeDownloadedMessage => "The questionnaire will be downloaded from the central database. Confirm?";
        public static string ServiceUnavailable => "Service unavailable";
    }
}
