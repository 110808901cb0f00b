/*
 * A two-page carousel: the master page shows criterion scores as percentage bars, and the detail
 * page shows requirement scores out of 5. The master graph is built only when a "createGraphs"
 * message arrives. The detail graph is built on the first swipe to it, or again whenever a master
 * bar is tapped, and it reads the master graph's selected filter to choose its requirements.
 * Filter changes on either graph reload data from the view model. Tapping a requirement that has
 * children drills into it in place, and the back button returns from detail to master before
 * leaving the page.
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

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CriteriaScores : CarouselPage
    {
        /// <summary>
        /// Stops the detail graph being rebuilt on every swipe; it is set by the page-change
        /// handler or by OnRowTapped and never cleared, so after the first build only a master bar
        /// tap rebuilds the detail graph.
        /// </summary>
        bool _isDetailInitialized;

        DashboardMainPageViewModel model => (DashboardMainPageViewModel)BindingContext;

        /// <summary>
        /// Null until PrepareCharts has placed a BarGraph in MasterGraphic.
        /// </summary>
        string _selectedCategory => (MasterGraphic.Content as BarGraph)?.SelectedFilter;

        public CriteriaScores()
        {
            InitializeComponent();

            // The master page stays empty until some sender publishes this message.
            MessagingCenter.Subscribe<object>(this, "createGraphs", PrepareCharts);
            this.CurrentPageChanged += CriteriaScores_CurrentPageChanged;
        }

        private void CriteriaScores_CurrentPageChanged(object sender, EventArgs e)
        {
            if (this.CurrentPage == DetailGraphic && !_isDetailInitialized)
            {
                _isDetailInitialized = true;
                GetDetailedGraphic();
            }
        }

        void PrepareCharts(object o)
        {
            GetMasterGraphicData();
        }

        private void GetMasterGraphicData()
        {
            // Bars are scaled against 100 with a percent label.
            var barGraph = new BarGraph("%", 100, scoreDecimalPlaces: 2, showMaxScoreBox: false, showFilter: true)
            {
                // Removed sysreq items from criterion domain graph
                Data = model.GetCriterionData().Where(c => !c.Code.StartsWith("SY")).ToList()
            };

            var extension = new TranslateExtension();
            var filterData = new List<string> { extension.GetTranslation("AllCategories", "All Categories", false) };
            // The filter list starts with the translated all-categories entry, followed by each
            // distinct FilterMapping value across the bars, ordered by SortComparer.
            filterData.AddRange(barGraph.Data.SelectMany(d => d.FilterMapping).Distinct().OrderBy(c => c, new SortComparer()));
            barGraph.BarTapped += OnRowTapped;
            barGraph.Filter = filterData;
            barGraph.FilterChanged += OnFilterChanged;
            MasterGraphic.Content = barGraph;
            extension.Dispose();
        }

        private void GetDetailedGraphic()
        {
            var barGraph = new BarGraph(string.Empty, 5, scoreDecimalPlaces: 2, showMaxScoreBox: true, showFilter: true);

            DetailGraphic.Content = barGraph;
            barGraph.BarTapped += OnMainRequirementRowTapped;
            barGraph.FilterChanged += OnDetailGraphFilterChanged;

            var extension = new TranslateExtension();

            IEnumerable<DashboardChartDataPoint> data;
            // With all categories selected, every requirement is shown. Otherwise, category
            // requirement points whose FilterMapping contains the selected category are joined by
            // Code to the criterion-based points, keeping the criterion version, so one row
            // appears per matching pair.
            if (_selectedCategory == extension.GetTranslation("AllCategories", "All Categories", false))
            {
                data = model.GetCriterionDataByRequirement();
                barGraph.Title = extension.GetTranslation("AllCategories", "All Categories", false);
            }
            else
            {
                data = model.GetCategoryDataByRequirement()
                            .Where(c => c.FilterMapping.Any(f => f == _selectedCategory))
                            .Join(model.GetCriterionDataByRequirement(),
                            cat => cat.Code,
                            crit => crit.Code,
                            (cat, crit) => crit);
                barGraph.Title = extension.GetTranslation("CriterionScoreDetailGraphTitle", "Requirements from category", false) + " " + _selectedCategory;
            }

            var filterdata = new List<string>();
            // Unlike the master filter, there is no all-categories entry here, and "SY" entries
            // are dropped by filter text rather than by point code.
            filterdata.AddRange(data.SelectMany(d => d.FilterMapping).Where(d => !d.StartsWith("SY")).Distinct().OrderBy(c => c, new SortComparer()));

            barGraph.Filter = filterdata;
            extension.Dispose();
        }

        protected virtual void OnMainRequirementRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // A requirement with no children opens its own detail; any other requirement opens a
            // separate detail chart page.
            if (args.Point.Children.Count == 0)
            {
                model.GoToRequirementDetail(args.Point.Code);
                return;
            }

            model.GoToDetailChartPage(args.Point.Code);
        }

        protected virtual void OnFilterChanged(object source, EventArgs e)
        {
            string filter = source.ToString();
            var graph = (BarGraph)MasterGraphic.Content;
            var extension = new TranslateExtension();
            if (filter == extension.GetTranslation("AllCategories", "All Categories", false))
            {
                var criterionData = model.GetCriterionData().Where(c => !c.Code.StartsWith("SY")).ToList();
                graph.Data = criterionData;
            }
            else
            {
                // The filter text is expected to look like "C1 - Name"; its part before the first
                // '-', with spaces removed, gives "C1", which must match a category Code because
                // Id is read from the match directly.
                var id = model.GetCategoryData().FirstOrDefault(c => c.Code == filter.Split('-')[0].Replace(" ", "")).Id;
                var data = model.GetFilteredScores(id);
                graph.Data = data;
            }
            graph.SetFilter(filter);
            extension.Dispose();
        }

        protected virtual void OnDetailGraphFilterChanged(object source, EventArgs e)
        {
            string filter = source.ToString();
            var graph = (BarGraph)DetailGraphic.Content;
            var extension = new TranslateExtension();
            // The same code extraction is applied against criterion codes; categoryId stays null
            // when all categories are selected, so scores are then filtered by criterion alone.
            var criterionId = model.GetCriterionData().FirstOrDefault(c => c.Code == filter.Split('-')[0].Replace(" ", "")).Id;
            string categoryId = null;

            if (_selectedCategory != extension.GetTranslation("AllCategories", "All Categories", false))
                categoryId = model.GetCategoryData().FirstOrDefault(c => c.Code == _selectedCategory.Split('-')[0].Replace(" ", "")).Id;

            graph.Data = model.GetFilteredRequirementScores(categoryId, criterionId);
            graph.SetFilter(source.ToString());
            extension.Dispose();
        }

        protected virtual void OnRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // The detail graph is rebuilt from the master's current selection and marked
            // initialized before the page switch, so the page-change handler does not build it a
            // second time; the tapped bar's filter is then applied.
            GetDetailedGraphic();
            _isDetailInitialized = true;
            ((BarGraph)DetailGraphic.Content).SetFilter(args.Filter);
            this.CurrentPage = DetailGraphic;
        }

        private BarGraph GetDetailGraph()
        {
            // An existing detail graph is reused, so the handler below is attached only to a newly
            // created graph.
            if (DetailGraphic.Content is BarGraph graph)
                return graph;

            graph = new BarGraph(string.Empty, 5, scoreDecimalPlaces: 2, showMaxScoreBox: true, showFilter: false);
            graph.BarTapped += OnRequirementRowTapped;
            return graph;
        }

        private void OnRequirementRowTapped(object source, ChartRowTappedEventArgs args)
        {
            var selectedRequirement = args.Point;
            if (selectedRequirement.Children.Count == 0)
            {
                model.GoToRequirementDetail(args.Point.Code);
                return;
            }

            var graph = GetDetailGraph();

            var masterReq = new DashboardChartDataPoint
            {
                Id = selectedRequirement.Id,
                Code = selectedRequirement.Code,
                Description = selectedRequirement.Description,
                Score = selectedRequirement.Score,
                MaxScore = selectedRequirement.MaxScore,
                Name = selectedRequirement.Name,
                Children = new List<DashboardChartDataPoint>()
            };

            var data = new List<DashboardChartDataPoint> { masterReq };

            // The copied parent row has empty Children, so tapping it opens requirement detail
            // instead of drilling again; the real children follow it, sorted by code.
            selectedRequirement.Children.ForEach(c => c.IsSubEntity = true);
            data.AddRange(selectedRequirement.Children.OrderBy(r => r.Code, new SortComparer()));
            graph.Data = data;
            graph.ResetSubscriptions();
            graph.BarTapped += OnRequirementRowTapped;
            graph.Resize();

            DetailGraphic.Content = graph;
            this.CurrentPage = DetailGraphic;
        }

        protected override bool OnBackButtonPressed()
        {
            // Always returns true, so the system back action is consumed: detail goes back to
            // master, and master runs the view model's back command.
            if (this.CurrentPage == DetailGraphic)
                this.CurrentPage = MasterGraphic;
            else model.GoBackCommand.Execute(null);

            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the subscription made in the constructor.
            MessagingCenter.Unsubscribe<object>(this, "createGraphs");
        }
    }
}
