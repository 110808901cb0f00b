using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Model;
using BRADAVEL.App.ViewModels;
using BRADAVEL.App.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    /// <summary>
    /// The EVM Stock Status Page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockStatus : CarouselPage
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
        public StockStatus()
        {
            InitializeComponent();

            // The chart is built only when a "createGraphs" message arrives, so the binding
            // context must be set by then.
            MessagingCenter.Subscribe<object>(this, "createGraphs", PrepareChart);
        }

        /// <summary>
        /// Prepare the bar chart.
        /// </summary>
        private void PrepareChart(object obj)
        {
            IList<DashboardChartDataPoint> data = model.GetStockStatus();
            TranslateExtension trans = new TranslateExtension();

            double scale = 1;
            // Scale stays 1 when data is empty or no score is positive, so the axis never tops out
            // at zero.
            if (data.Any(s => s.Score > 0))
            {
                // The axis maximum is the highest score rounded up, e.g. 2.3 gives 3.
                scale = Convert.ToDouble(Math.Ceiling(Convert.ToDecimal(data.Max(s => s.Score))));
            }

            string title = trans.GetTranslation("StockStatusChartTitle", "Doses supplied per surviving infant", false);

            var graph = new BarGraph("", scale, 1, false, false);
            graph.Title = title;

            graph.Data = data;

            // Replacing the content also removes the busy spinner.
            StockStatusGraph.Content = graph;

            trans.Dispose();
        }

        /// <summary>
        /// Handle the hardware back button.
        /// </summary>
        /// <returns>
        /// False to exit the page, true to prevent unintentional exit.
        /// </returns>
        protected override bool OnBackButtonPressed()
        {
            model?.GoBackCommand.Execute(null);

            // True blocks the default back navigation.
            return true;
        }
    }
}
