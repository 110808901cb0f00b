/*
 * Shows a two-page carousel of score charts: a master bar chart in percent (max 100) and a detail
 * chart of requirements (max 5) for one criterion. The master chart is built when a "createGraphs"
 * message arrives. Tapping a master bar builds the detail chart for that criterion and moves to
 * it. The first swipe to the detail page without a tap builds it with a null criterion. The
 * _isDetailInitialized flag keeps a later swipe from replacing the chart already built.
 */
using Prism.Events;
using System;
using BRADAVEL.App.Controls;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SCE : CarouselPage
    {
        private DashboardMainPageViewModel model => (DashboardMainPageViewModel)BindingContext;
        /// <summary>
        /// Set once either path has built the detail chart.
        /// </summary>
        private bool _isDetailInitialized;

        public SCE()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<object>(this, "createGraphs", GetMasterGraphicData);
            CurrentPageChanged += OnCurrentPageChanged;
        }

        private void OnCurrentPageChanged(object sender, EventArgs e)
        {
            if (CurrentPage == DetailGraphic && !_isDetailInitialized)
            {
                _isDetailInitialized = true;

                GetDetailedGraphic(null);

                CurrentPage = DetailGraphic;
            }
        }

        private void GetMasterGraphicData(object o)
        {
            var graphic =
                new BarGraph("%", 100, scoreDecimalPlaces: 2)
                {
                    Data = model.GetSCEData()
                };
            graphic.BarTapped += OnRowTapped;
            MasterGraphic.Content = graphic;
        }

        private void OnRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // The label joins code and name, e.g. code "C1" and name "Quality" give "C1 -
            // Quality". It is both the data query key and the title suffix.
            GetDetailedGraphic(args.Point.Code + " - " + args.Point.Name);
            CurrentPage = DetailGraphic;
        }

        private void GetDetailedGraphic(string criterionCode)
        {
            var graphic =
                new BarGraph(string.Empty, 5, showMaxScoreBox: true, scoreDecimalPlaces: 2)
                {
                    Data = model.GetSCERequirementData(criterionCode)
                };
            var extension = new TranslateExtension();
            graphic.Title = extension.GetTranslation("CategoryScoreDetailGraphTitle", "Requirements from criterion ")
                             + criterionCode;
            graphic.BarTapped += OnRequirementRowTapped;
            DetailGraphic.Content = graphic;
            _isDetailInitialized = true;
            extension.Dispose();
        }

        private void OnRequirementRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // A requirement with no children opens its own detail; otherwise it drills into a
            // further chart page.
            if (args.Point.Children.Count == 0)
                model.GoToRequirementDetail(args.Point.Code);
            else
                model.GoToDetailChartPage(args.Point.Code);
        }


        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage == DetailGraphic)
                CurrentPage = MasterGraphic;
            else model?.GoBackCommand.Execute(null);

            // Returning true marks the press as handled, so leaving this page happens only through
            // GoBackCommand.
            return true;
        }
    }
}
