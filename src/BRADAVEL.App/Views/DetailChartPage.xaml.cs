/*
 * Builds a tappable bar chart from the bound view model's data each time a "createChart" message
 * arrives, titled with the message text. Tapping a bar with no children opens the requirement
 * detail for its code. Any other bar opens a deeper chart page. The subscription ends when the
 * page disappears.
 */
using System.Collections.Generic;
using BRADAVEL.App.Controls;
using BRADAVEL.App.Model;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailChartPage : ContentPage
	{
		public DetailChartPage()
		{
			InitializeComponent();
			// This constructor is the only place that subscribes, so after OnDisappearing the page
			// no longer rebuilds its chart.
			MessagingCenter.Subscribe<string>(this, "createChart", CreateGraph);
		}

		private void CreateGraph(string title)
		{
			// The cast throws unless BindingContext is a DetailChartPageViewModel.
			List<DashboardChartDataPoint> data = ((DetailChartPageViewModel)BindingContext).Data;

			var bar = new BarGraph(string.Empty, 5.0, 2, true, false)
			{
				Data = data,
				Title = title,
			};

			bar.BarTapped += OnBarTapped;

			bar.Resize();

			// Each message replaces the whole page content with a new chart.
			Content = bar;
		}

		protected virtual void OnBarTapped(object source, ChartRowTappedEventArgs args)
		{
			DashboardChartDataPoint point = args.Point;
			DetailChartPageViewModel vm = (DetailChartPageViewModel)BindingContext;

			// this is the leaf node
			if (point.Children.Count == 0)
			{
				vm.GoToRequirementDetail(args.Point.Code);
				return;
			}

			vm.GoToDetailChartPage(args.Point.Code);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<string>(this, "createChart");
		}
	}
}
