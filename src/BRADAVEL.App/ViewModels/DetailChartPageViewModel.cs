/*
 * Builds the data for a drill-down chart of one requirement node taken from a dashboard data tree.
 * On forward navigation OnNavigatedTo reads the data model, questionnaire id and requirement id.
 * It finds the node with a depth-first search in FindDataPoint, puts a childless copy of it first
 * in Data followed by its direct children, then messages the chart view to redraw.
 * GoToDetailChartPage reopens this same page for a child with the same data model, while
 * GoToRequirementDetail opens the requirement's questions.
 */
using Prism.Common;
using Prism.Navigation;
using System.Collections.Generic;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using System.Linq;
using System;

namespace BRADAVEL.App.ViewModels
{
    public class DetailChartPageViewModel : BaseQuestionnaireComponentViewModel
    {
        public List<DashboardChartDataPoint> Data { get; set; }

        DashboardDataSource DataSource { get; set; }

        public DetailChartPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning to this page leaves Data and DataSource as they were, without reading the
            // parameters again.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                return;

            DataSource = parameters["datamodel"] as DashboardDataSource;
            QuestionnaireId = parameters["qid"].ToString();
            string requirementId = parameters["requirementId"].ToString();
            DashboardChartDataPoint chapterDataPoint = FindDataPoint(requirementId, DataSource.RequirementsData);
            // The copy gets an empty Children list, so the first entry stands for the node alone
            // and not as a parent of the entries after it.
            DashboardChartDataPoint chapter = new DashboardChartDataPoint()
            {
                Id = chapterDataPoint.Id,
                Code = chapterDataPoint.Code,
                Description = chapterDataPoint.Description,
                Score = chapterDataPoint.Score,
                MaxScore=chapterDataPoint.MaxScore,
                Name=chapterDataPoint.Name,
                Children = new List<DashboardChartDataPoint>()
            };


            Data = new List<DashboardChartDataPoint>() { chapter };
            // This sets the flag on the child objects inside DataSource itself, so it stays set
            // when the same model is handed to the next page.
            chapterDataPoint.Children.ForEach(c => c.IsSubEntity = true);
            Data.AddRange(chapterDataPoint.Children.OrderBy(r => r.Code, new SortComparer()).ToList());

            PageTitle = new TranslateExtension().GetTranslation("Dashboard", "Dashboard");

            // Send a message to reload the chart.
            MessagingCenter.Send(chapterDataPoint.Code + " - " + chapterDataPoint.Name, "createChart");
        }

        public async void GoToDetailChartPage(string code)
        {
            // Codes are matched against Data, which holds the node itself as well as its children.
            DashboardChartDataPoint dataPoint = Data.FirstOrDefault(r => r.Code == code);
            INavigationParameters parameters = new NavigationParameters();
            parameters.Add("requirementId", dataPoint.Id);
            parameters.Add("datamodel", DataSource);
            parameters.Add("qid", QuestionnaireId);
            await _navigationService.NavigateAsync(new Uri($"/{Constants.Constants.Pages.DetailChartPage}/", UriKind.Relative), parameters);
        }

        public async void GoToRequirementDetail(string code)
        {
            DashboardChartDataPoint dataPoint = Data.FirstOrDefault(r => r.Code == code);
            INavigationParameters parameters = new NavigationParameters();
            parameters.Add("rid", dataPoint.Id);
            parameters.Add("qid", QuestionnaireId);
            await _navigationService.NavigateAsync(new Uri($"/{Constants.Constants.Pages.QuestionRequirementPage}/", UriKind.Relative), parameters);
        }

        /// <summary>
        /// Searches one level first, then descends into each node that has children, in list order,
        /// and returns the first match or null. A null list yields null. Example: with roots A and
        /// B, where A has child A1, the id of A1 is not found among the roots, so A's children are
        /// searched and A1 is returned before B's children are visited.
        /// </summary>
        private DashboardChartDataPoint FindDataPoint(string id, List<DashboardChartDataPoint> nodes)
        {
            DashboardChartDataPoint result = nodes?.FirstOrDefault(n => n.Id == id);
            if (result == null)
            {
                foreach (var node in nodes?.Where(n => n.Children.Any()) ?? new List<DashboardChartDataPoint>())
                {
                    result = FindDataPoint(id, node.Children);
                    if (result != null)
                        break;
                }
            }
            return result;
        }
    }
}
