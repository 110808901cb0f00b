using System;
using BRADAVEL.App.Model;
using BRADAVEL.App.ViewModels;
using BRADAVEL.App.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    /// <summary>
    /// The EVM Storage Capacity Score Page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StorageCapacityScores : CarouselPage
    {
        /// <summary>
        /// The ViewModel for this page.
        /// </summary>
        private DashboardMainPageViewModel model
        {
            get
            {
                // Throws if BindingContext is another type and returns null while it is unset.
                return (DashboardMainPageViewModel)BindingContext;
            }
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public StorageCapacityScores()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<object>(this, "createGraphs", PrepareCharts);
        }

        /// <summary>
        /// Prepare the bar chart.
        /// </summary>
        private void PrepareCharts(object obj)
        {
            // Percentages use a fixed 100 scale, not one derived from the data.
            var storageCapacityGraph = new BarGraph("%", 100, 2, false, false);
            storageCapacityGraph.Data = model.GetStorageCapacity();
            // Each message builds a new graph, so each graph gets exactly one tap handler.
            storageCapacityGraph.BarTapped += OnRowTapped;

            // Replacing the content also removes the busy spinner.
            StorageGraph.Content = storageCapacityGraph;
        }

        /// <summary>
        /// User has tapped one of the rows.
        /// </summary>
        /// <param name="source">The sender.</param>
        /// <param name="args">Event arguments.</param>
        protected virtual void OnRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // Only the tapped point's Id is passed on.
            this.model.ShowCapacityInfo(args.Point.Id);
        }

        /// <summary>
        /// Handle the hardware back button.
        /// </summary>
        /// <returns>
        /// False to exit the page, true to prevent unintentional exit.
        /// </returns>
        protected override bool OnBackButtonPressed()
        {
            // True blocks the default back navigation, so going back is left to the view model.
            // Nothing happens while there is no binding context.
            model?.GoBackCommand.Execute(null);

            return true;
        }
    }
}
