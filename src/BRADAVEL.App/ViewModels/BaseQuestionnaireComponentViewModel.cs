/*
 * Holds the identifiers that locate a questionnaire component and sends navigation as a
 * MessagingCenter message rather than calling the navigation service. NavigationParameters builds
 * a new query string from the current fields on every read, so it reflects later field changes.
 * NavigateTo puts a path under /NavigationPage/, pairs it with those parameters, and sends the
 * pair as a "NavigateTo" message for a subscriber to act on.
 */
using System;
using Prism.Navigation;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
	public class BaseQuestionnaireComponentViewModel : BasePageViewModel
    {
		public string QuestionnaireId;
        public string QuestionnaireVersionId;

        public string SectionId;
        public string SectionVersionId;

		public string ParentSectionId;
        public string ParentSectionVersionId;
                      
		public string ParentQuestionId;
        public string ParentQuestionVersionId;

		public string QuestionId;
        public string QuestionVersionId;

        public string RepeatableSectionChildId;

        public bool IsSectionList;

        /// <summary>
        /// Null fields give empty values, and IsSectionList is written as "True" or "False".
        /// </summary>
        public NavigationParameters NavigationParameters => new NavigationParameters($"qid={QuestionnaireId}&qvid={QuestionnaireVersionId}&sid={SectionId}&svid={SectionVersionId}&psid={ParentSectionId}&psvid={ParentSectionVersionId}&qtnid={QuestionId}&qtnvid={QuestionVersionId}&rscId={RepeatableSectionChildId}&IsSectionList={IsSectionList}");

        protected IQuestionnaireRepository _questionnaireRepo;
        protected INavigationService _navigationService;

		public void NavigateTo(string path) => NavigateTo(path, NavigationParameters);

		public static void NavigateTo(string path, NavigationParameters n) => MessagingCenter.Send(new Tuple<Uri, NavigationParameters>(new Uri($"/NavigationPage/{path}", UriKind.Relative), n), "NavigateTo");
    }
}
