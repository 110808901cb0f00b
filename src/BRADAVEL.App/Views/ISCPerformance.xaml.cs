/*
 * Shows two swipeable bar charts: an ISC percentage chart and a requirements chart for one
 * criterion. The first is built when a "createGraphs" message arrives, using data from the view
 * model in the BindingContext. Tapping one of its bars rebuilds the second chart and swipes to it,
 * while taps on the second hand navigation to the view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.Controls;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ISCPerformance : CarouselPage
    {
        /// <summary>
        /// Once true, swiping to the detail page no longer rebuilds it, so a chart built from a
        /// tapped bar is kept.
        /// </summary>
        private bool _isDetailInitialized;

        private DashboardMainPageViewModel model
        {
            get { return (DashboardMainPageViewModel) BindingContext; }
        }

        public ISCPerformance()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<object>(this, "createGraphs", GetMasterGraphicData);
            CurrentPageChanged += OnCurrentPageChanged;
        }

        private void OnCurrentPageChanged(object sender, EventArgs e)
        {
            // Swiping over before any bar was tapped fills the detail page with null-criterion
            // data.
            if (CurrentPage == DetailGraphic && !_isDetailInitialized)
            {
                _isDetailInitialized = true;
                GetDetailedGraphic(null);
                CurrentPage = DetailGraphic;
            }
        }

        private void GetMasterGraphicData(object o)
        {
            var graphic = new BarGraph("%", 100, 2)
            {
                Data = model.GetISCData()
            };
            graphic.BarTapped += OnRowTapped;
            MasterGraphic.Content = graphic;
        }

        private void OnRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // Code 1.2 with name X gives the criterion "1.2 - X".
            GetDetailedGraphic($"{args.Point.Code} - {args.Point.Name}");
            CurrentPage = DetailGraphic;
        }

        private void GetDetailedGraphic(string criterionCode)
        {
            TranslateExtension extension = new TranslateExtension();
            var graphic = new BarGraph(string.Empty, 5, 2, true)
            {
                Data = model.GetISCRequirementsData(criterionCode),
                Title = extension.GetTranslation("CategoryScoreDetailGraphTitle", "Requirements from criterion ") + criterionCode
            };

            graphic.BarTapped += OnRequirementRowTapped;
            DetailGraphic.Content = graphic;
            _isDetailInitialized = true;
            extension.Dispose();
        }

        private void OnRequirementRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // A bar without children opens that requirement's detail, and any other bar opens a
            // further chart for its code.
            if (args.Point.Children.Count == 0)
            {
                model.GoToRequirementDetail(args.Point.Code);
                return;
            }

            model.GoToDetailChartPage(args.Point.Code);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage == DetailGraphic)
                CurrentPage = MasterGraphic;
            else
                model?.GoBackCommand.Execute(null);

            // Returning true marks the press as handled, so default back navigation never runs.
            return true;
        }
    }
}
