/*
 * Carousel page that, on each "createGraphs" message, replaces its graph with a new bar graph of
 * the view model's transport capacity; tapping a bar sends that row's id back to the view model.
 */
using System;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.Controls;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransportCapacityScores : CarouselPage
    {
        /// <summary>
        /// Re-cast on each access; PrepareCharts and OnRowTapped need a binding context to be set
        /// already.
        /// </summary>
        private DashboardMainPageViewModel model => (DashboardMainPageViewModel)BindingContext;
        public TransportCapacityScores()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<Object>(this, "createGraphs", PrepareCharts);
        }

        private void PrepareCharts(object obj)
        {
            BarGraph transport = new BarGraph("%", 100, 2, false, false);
            transport.Data = model.GetTransportCapacity();
            transport.BarTapped += OnRowTapped;
            TransportGraph.Content = transport;
        }

        protected virtual void OnRowTapped(object source, ChartRowTappedEventArgs args)
        {
            model.ShowCapacityInfo(args.Point.Id);
        }

        protected override bool OnBackButtonPressed()
        {
            if (model != null)
                model.GoBackCommand.Execute(null);
            // Returning true stops the default back navigation, even when there is no model.
            return true;
        }
    }
}
