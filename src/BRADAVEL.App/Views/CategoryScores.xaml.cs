/*
 * Drives a two-page carousel of bar charts: a master chart of category scores and a detail chart
 * of requirement scores. A "createGraphs" message builds the master chart from the view model. Its
 * picker reloads the master data per criterion, and tapping a bar rebuilds the detail chart for
 * the selected criterion and switches to it. Otherwise the detail chart is built the first time
 * the carousel shows it, tracked by _isDetailInitialized. The back button goes from the detail
 * page to the master page before leaving the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Controls;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static BRADAVEL.App.Controls.BarGraph;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryScores : CarouselPage
    {
        #region Private Properties

        /// <summary>
        /// Casts the binding context on every access, so it must be a DashboardMainPageViewModel
        /// before any chart is built.
        /// </summary>
        private DashboardMainPageViewModel model => (DashboardMainPageViewModel)BindingContext;

        private string _selectedCriterion
        {
            // Reads the master chart's picker value; it is null until the "createGraphs" message
            // has put a BarGraph into MasterGraphic.
            get => (MasterGraphic.Content as BarGraph)?.SelectedFilter;
        }

        /// <summary>
        /// Set once the detail chart exists, so later page switches do not rebuild it and lose its
        /// current filter.
        /// </summary>
        private bool _isDetailInitialized;

        #endregion

        #region Constructor

        public CategoryScores()
        {
            InitializeComponent();

            // The master chart is created only when this message is sent; until then MasterGraphic
            // holds no BarGraph.
            MessagingCenter.Subscribe<Object>(this, "createGraphs", PrepareCharts);
            CurrentPageChanged += CategoryScores_CurrentPageChanged;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// When the detail graphic page is shown for the first time, initialize it
        /// </summary>
        private void CategoryScores_CurrentPageChanged(object sender, EventArgs e)
        {
            if (CurrentPage == DetailGraphic && !_isDetailInitialized)
            {
                _isDetailInitialized = true;

                GetDetailedGraphic();
            }
        }

        private void PrepareCharts(object o)
        {
            GetMasterGraphicData();
        }

        private void GetMasterGraphicData()
        {
            var mainGraph = new BarGraph("%", 100, 2, false, true) { Data = model.GetCategoryData() };
            mainGraph.BarTapped += OnRowTapped;

            var translate = new TranslateExtension();
            // The handlers compare filters by string against this translated "All Criteria" text,
            // so they must use the same key and default.
            var itemList = new List<string> { translate.GetTranslation("AllCriteria", "All Criteria", false) };
            // Entries starting with "SY" are left out of the picker.
            itemList.AddRange(mainGraph.Data.SelectMany(d => d.FilterMapping).Where(d => !d.StartsWith("SY")).Distinct().OrderBy(c => c, new SortComparer()));

            mainGraph.Filter = itemList;
            mainGraph.FilterChanged += OnFilterChanged;

            MasterGraphic.Content = mainGraph;
            translate.Dispose();
        }

        private void GetDetailedGraphic()
        {
            var detailGraph = new BarGraph(string.Empty, 5, 2, true, true);
            DetailGraphic.Content = detailGraph;

            detailGraph.BarTapped += OnMainRequirementRowTapped;
            detailGraph.FilterChanged += OnDetailGraphFilterChanged;

            var translate = new TranslateExtension();
            IEnumerable<DashboardChartDataPoint> list;

            // For "All Criteria" the detail chart uses every category's requirements.
            if (_selectedCriterion == translate.GetTranslation("AllCriteria", "All Criteria", false))
            {
                list = model.GetCategoryDataByRequirement();

                detailGraph.Title = translate.GetTranslation("AllCriteria", "All Criteria", false);
            }
            else
            {
                var criteriaScores = model.GetCriterionDataByRequirement().Where(c => c.FilterMapping.Any(f => f == _selectedCriterion)).AsEnumerable();

                // Keeps the category points whose Code equals a criterion point carrying the
                // selected filter. If criterion points A and C carry it, the result is category
                // points A and C, in criterion order.
                list =
                    from crit in criteriaScores
                    join cat in model.GetCategoryDataByRequirement() on crit.Code equals cat.Code
                    select cat;

                detailGraph.Title = $"{translate.GetTranslation("CategoryScoreDetailGraphTitle", "Requirements from criterion", false)} {_selectedCriterion}";
            }

            var filterList = new List<string>();
            // Unlike the master picker, this list has no "All Criteria" entry and keeps "SY"
            // codes.
            filterList.AddRange(list.SelectMany(d => d.FilterMapping).Distinct().OrderBy(c => c, new SortComparer()));

            detailGraph.Filter = filterList;
            translate.Dispose();
        }

        protected virtual void OnMainRequirementRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // A point without children opens the requirement detail; a point with children opens a
            // further detail chart page.
            if (args.Point.Children.Count == 0)
                model.GoToRequirementDetail(args.Point.Code);
            else
                model.GoToDetailChartPage(args.Point.Code);
        }

        /// <summary>
        /// Used when the picker content changes
        /// </summary>
        protected virtual void OnDetailGraphFilterChanged(object source, EventArgs e)
        {
            var filter = source.ToString();

            var graph = (BarGraph)DetailGraphic.Content;
            var translate = new TranslateExtension();
            // A filter reads "code - text": the part before the first '-', with spaces removed, is
            // the category code. For example, "C 1 - Safety" gives "C1".
            var id = model.GetCategoryData().FirstOrDefault(c => c.Code == filter.Split('-')[0].Replace(" ", "")).Id;

            string criterionId = null;
            // criterionId stays null for "All Criteria", and the requirement scores are filtered
            // by category only.
            if (_selectedCriterion != translate.GetTranslation("AllCriteria", "All Criteria", false))
                criterionId = model.GetCriterionData().FirstOrDefault(c => c.Code == _selectedCriterion.Split('-')[0].Replace(" ", "")).Id;

            graph.Data = model.GetFilteredRequirementScores(id, criterionId);
            // Called after Data is replaced, so the picker shows the entry that produced the new
            // data.
            graph.SetFilter(source.ToString());
            translate.Dispose();
        }

        /// <summary>
        /// When a row in the category score overview chart is tapped
        /// </summary>
        protected virtual void OnRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // Rebuilds the detail chart for the current criterion on every tap, replacing the
            // previous graph and its handlers.
            GetDetailedGraphic();

            // Must be set before CurrentPage changes below, because that raises
            // CurrentPageChanged, which would otherwise build the detail chart a second time.
            _isDetailInitialized = true;

            var graph = (BarGraph)DetailGraphic.Content;
            graph.SetFilter(args.Filter);

            CurrentPage = DetailGraphic;
        }

        /// <summary>
        /// When the selected criterion changes
        /// </summary>
        protected virtual void OnFilterChanged(object source, EventArgs e)
        {
            var filter = source.ToString();
            var graph = (BarGraph)MasterGraphic.Content;
            var translate = new TranslateExtension();

            if (filter == translate.GetTranslation("AllCriteria", "All Criteria", false))
            {
                var list = model.GetCategoryData();

                graph.Data = list;
            }
            else
            {
                // The criterion code is parsed the same way as the category code in
                // OnDetailGraphFilterChanged.
                var criterionId = model.GetCriterionData().FirstOrDefault(c => c.Code == filter.Split('-')[0].Replace(" ", "")).Id;
                var list = model.GetFilteredScores(criterionId);

                graph.Data = list;
            }

            graph.SetFilter(filter);
            translate.Dispose();
        }

        /// <summary>
        /// Get or create the detail graph that is shown when a row in the main graph is tapped
        /// </summary>
        private BarGraph GetDetailGraph()
        {
            // Reuses whatever BarGraph DetailGraphic already holds; only a newly created graph
            // gets the tap handler here.
            if (!(DetailGraphic.Content is BarGraph detailGraph))
            {
                detailGraph = new BarGraph(string.Empty, 5, 2, true, false);
                detailGraph.BarTapped += OnRequirementRowTapped;
            }

            return detailGraph;
        }

        /// <summary>
        /// When a row in the main graph is tapped: Fill the detail graph and switch to it
        /// </summary>
        private void OnRequirementRowTapped(object source, ChartRowTappedEventArgs args)
        {
            var item = args.Point;

            if (item.Children.Count == 0)
            {
                model.GoToRequirementDetail(args.Point.Code);
                return;
            }

            var graph = GetDetailGraph();

            // A copy of the tapped point with an empty Children list heads the chart, so it shows
            // as a single bar above its children.
            var chart = new DashboardChartDataPoint
            {
                Id = item.Id,
                Code = item.Code,
                Description = item.Description,
                Score = item.Score,
                MaxScore = item.MaxScore,
                Name = item.Name,
                Children = new List<DashboardChartDataPoint>()
            };

            var list = new List<DashboardChartDataPoint> { chart };
            // Marks the children as sub-entities on the original points, then appends them sorted
            // by code. A parent with children B2 and B1 yields [parent, B1, B2].
            item.Children.ForEach(c => c.IsSubEntity = true);
            list.AddRange(item.Children.OrderBy(r => r.Code, new SortComparer()));

            graph.Data = list;

            // Re-attaching after ResetSubscriptions makes this method the tap handler of the
            // rebuilt chart, so tapping a child that has children drills one level further.
            graph.ResetSubscriptions();
            graph.BarTapped += OnRequirementRowTapped;
            graph.Resize();

            DetailGraphic.Content = graph;

            CurrentPage = DetailGraphic;
        }

        #endregion

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<Object>(this, "categoryScores");
        }

        // Use back arrow to go back to the master graph
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes every back press; leaving the view goes only through
            // GoBackCommand.
            if (CurrentPage == DetailGraphic)
                CurrentPage = MasterGraphic;
            else
                model.GoBackCommand.Execute(null);

            return true;
        }
    }
}
