/*
 * String constants used as navigation names for pages. Because each value comes from nameof,
 * renaming a constant also changes its value, so the name a page is registered under and the name
 * used to navigate to it stay the same.
 */
namespace BRADAVEL.App.Constants
{
    public static class Constants
    {
        /// <summary>
        /// Navigation names the pages are registered under: each is its page class's name.
        /// </summary>
        public static class Pages
        {
            public const string DetailChartPage = nameof(DetailChartPage);
            public const string QuestionRequirementPage = nameof(QuestionRequirementPage);
            public const string MainPage = nameof(MainPage);
            public const string NavigationPage = nameof(NavigationPage);
            public const string QuestionnairesDownloadPage = nameof(QuestionnairesDownloadPage);
            public const string UserSettingsPage = nameof(UserSettingsPage);
            public const string OrphanQuestionnairePage = nameof(OrphanQuestionnairePage);
        }
    }
}
