/*
 * Draws a horizontal bar graph with a title, an optional filter picker, a six-marker axis and one
 * tappable row per data point. Setting Data rebuilds the axis and all rows, and a size change or a
 * picker change then sets their widths. Row widths are set by position, so the i-th child of
 * BarContainer must belong to Data[i]. Row taps and filter changes are passed to callers through
 * the BarTapped and FilterChanged delegates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Controls;
using BRADAVEL.App.Model;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    /// <summary>
    /// A class for displaying a horizontal bar graph with a filter
    /// </summary>
    public class BarGraph : ContentView
    {
        /// <summary>
        /// Any change to Data rebuilds the whole graph through UpdateData.
        /// </summary>
        public static readonly BindableProperty DataProperty =
            BindableProperty.Create("Data", typeof(IList<DashboardChartDataPoint>), typeof(BarGraph), null,
                BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) => { ((BarGraph) bindable).UpdateData((IList<DashboardChartDataPoint>) newValue); });
        public IList<DashboardChartDataPoint> Data
        {
            get => (IList<DashboardChartDataPoint>)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <summary>
        /// A new filter list fills the picker and selects its first entry.
        /// </summary>
        public static readonly BindableProperty FilterProperty =
            BindableProperty.Create("Filter", typeof(IList), typeof(BarGraph), null,
                BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) => { ((BarGraph) bindable).UpdateFilter((IList) newValue); });
        public IList Filter
        {
            get => (IList)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        /// <summary>
        /// A new title is copied into the label beside the picker.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(BarGraph), null,
                BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) => { ((BarGraph) bindable).UpdateTitle((string) newValue); });

        /// <summary>
        /// -1 means no size has been allocated yet; ResizeBars does nothing while either value is
        /// negative.
        /// </summary>
        double _width = -1;
        double _height = -1;
        /// <summary>
        /// Default display settings; the optional-argument constructor replaces them after the
        /// parameterless constructor has built the layout.
        /// </summary>
        readonly string _scoreSuffix = "%";
        readonly double _maximumScore = 100.0;
        readonly int _scoreDecimalPlaces = 0;
        readonly bool _showMaxScoreBox = false;
        readonly bool _showFilter = true;
        readonly string _noContentMessage = "No data to show";
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        StackLayout MainContainer { get; set; }
        StackLayout DropdownContainer { get; set; }
        ScrollView BarScroll { get; set; }
        StackLayout BarContainer { get; set; }
        Picker FilterPicker { get; set; }
        /// <summary>
        /// Null when the picker has nothing selected.
        /// </summary>
        public string SelectedFilter { get { return FilterPicker?.SelectedItem?.ToString(); } }
        /// <summary>
        /// Holds the first non-empty dataset received; later datasets do not replace it.
        /// </summary>
        IList<DashboardChartDataPoint> AllPoints { get; set; }
        StackLayout Axis { get; set; }
        Label TitleLabel { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor first, so all child views exist before the
        /// settings are stored. Nothing is drawn until Data is set.
        /// </summary>
        public BarGraph(string scoreSuffix = "%", double maxScore = 100, int scoreDecimalPlaces = 0, bool showMaxScoreBox = false, bool showFilter = true) : this()
        {
            _scoreSuffix = scoreSuffix;
            _maximumScore = maxScore;
            _scoreDecimalPlaces = scoreDecimalPlaces;
            _showMaxScoreBox = showMaxScoreBox;
            _showFilter = showFilter;
        }
        /// <summary>
        /// Builds the layout tree: MainContainer holds the title-and-picker row, the axis and a
        /// vertical scroller around BarContainer.
        /// </summary>
        public BarGraph()
        {
            MainContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 5
            };

            DropdownContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 5,
                Orientation = StackOrientation.Horizontal
            };

            BarContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5),
                Spacing = 2
            };

            BarScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
            };

            this.Axis = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                HeightRequest = 30,
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Margin = 0,
                Spacing = 0,
            };

            this.TitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(20, 20, 20, 10),
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes=FontAttributes.Bold
            };
            DropdownContainer.Children.Add(TitleLabel);

            // The picker colour comes from the application resource "mainEvmColor", so that key
            // must exist before a BarGraph is created.
            FilterPicker = new Picker() 
            { 
                HorizontalOptions = LayoutOptions.EndAndExpand, 
                TextColor = (Color)Application.Current.Resources["mainEvmColor"],
                Margin = new Thickness(20,20,100,10)
            };
            this.FilterPicker.SelectedIndexChanged += FilterPicker_SelectedIndexChanged;
            DropdownContainer.Children.Add(FilterPicker);
            
            BarScroll.Content = BarContainer;
            MainContainer.Children.Add(DropdownContainer);
            MainContainer.Children.Add(Axis);
            MainContainer.Children.Add(BarScroll);
            this.Content = MainContainer;

            AllPoints = new List<DashboardChartDataPoint>();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Non-positive sizes are skipped so the stored size stays valid for later resizes.
            if (width <= 0 || height <= 0)
                return;

            // Acts only on a real change in size, since the WidthRequest updates below can cause
            // this method to run again.
            if (this._width != width || this._height != height)
            {
                this._width = width;
                this._height = height;
                this.MainContainer.WidthRequest = this.DropdownContainer.WidthRequest = this.BarScroll.WidthRequest = this.BarContainer.WidthRequest = this.Axis.WidthRequest = _width;
                // The picker takes a sixth of the width in landscape and a quarter in portrait,
                // the same ratio ResizeBars uses for the description column.
                this.FilterPicker.WidthRequest = this._width / (this._width > this._height ? 6 : 4);
                
                // Needed this check because resizing caused this to be called. Also, no point in resizing empty graph
                if (this.Data?.Any() == true)
                    ResizeBars(this._width > this._height ? 6 : 4);
            }
        }
        
        /// <summary>
        /// Sets each row and axis width from the stored size. Example: width 600 and height 400
        /// give ratio 6, descriptionWidth 100 and plotWidth 500. A score of 40 with maximum 100
        /// then gives 100 + 500 × 40 / 100 = 300. The first axis cell becomes 105 and the other
        /// five become (500 − 5) / 5 = 99.
        /// </summary>
        void ResizeBars(int descriptionRatio)
        {
            if (this._width < 0 || this._height < 0)
                return;

            // Needs the six axis frames that UpdateData builds, so it has no effect until Data has
            // been set at least once.
            if (this.Data == null || !this.Data.Any() || this.Axis.Children.Count < 6)
                return;

            var descriptionWidth = this._width / descriptionRatio;
            var plotWidth = this._width - descriptionWidth;

            for (var i = 0; i < this.Data.Count; i++)    
            {
                //-----------------------------------
                // Resize the inner scorebar
                //-----------------------------------
                var outerFrame = (Frame)this.BarContainer.Children[i];
                // The names are shifted by one level: outerFrame is the tappable frame, scoreFrame
                // is the bordered background frame, and scoreBar is the transparent frame that
                // holds the grid.
                var scoreFrame = (Frame)outerFrame.Content;
                var scoreBar = (Frame)scoreFrame.Content;

                double score = this.Data[i].Score;
                // Every bar starts with the full description width, so a score of 0 still leaves
                // room for the code and name text.
                double scorebarWidth = descriptionWidth + plotWidth * score / this._maximumScore;

                double maxscore;
                // With the max-score box on, the background frame stretches to the point's
                // MaxScore. The part beyond the score bar then shows how far the point could
                // reach.
                if (this._showMaxScoreBox)
                {
                    maxscore = this.Data[i].MaxScore;
                    double maxbarWidth = descriptionWidth + plotWidth * maxscore / this._maximumScore;
                    scoreFrame.WidthRequest = maxbarWidth;
                }
                else
                {
                    scoreFrame.WidthRequest = scorebarWidth;
                }

                scoreBar.WidthRequest = scorebarWidth;(scoreBar.Content as Grid).WidthRequest = scorebarWidth;

                // Set row length
                outerFrame.WidthRequest = scoreFrame.WidthRequest;
                scoreBar.HeightRequest = (scoreBar.Content as Grid).HeightRequest;
            }

            Axis.Children.ElementAt(0).WidthRequest = descriptionWidth + 5.0;
            for(int i=1; i<=5;i++)
            {
                Axis.Children.ElementAt(i).WidthRequest = (plotWidth - 5) / 5;
            }
        }

        /// <summary>
        /// Null or empty data replaces the whole content with a message. The next non-empty dataset
        /// puts MainContainer back and rebuilds the axis and every row from scratch.
        /// </summary>
        void UpdateData(IList<DashboardChartDataPoint> data)
        {
            if (data == null || !data.Any())
            {
                this.Content = new Label()
                {
                    Text = this._noContentMessage,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 40
                };
                return;
            }

            this.Content = MainContainer;

            if (!AllPoints.Any())
                this.AllPoints = data;

            // Writes the value back so that a call arriving through the Data property and any
            // other path leave Data equal to what was drawn.
            this.Data = data;

            if (this.Data == null || !this.Data.Any())
                return;

            Axis.Children.Clear();
            // Axis markers 1 to 6 show 0%, 20%, … 100% of _maximumScore. The first cell lines up
            // with the description column.
            for(int i=1; i<=6; i++)
            {
                Axis.Children.Add(GetAxisFrame(i));
            }

            BarContainer.Children.Clear();
            // Each row nests four views: a tappable frame, a bordered background frame, a
            // transparent frame and a grid of labels. ResizeBars relies on exactly this nesting.
            foreach (var point in Data)
            {
                //-----------------------------------
                // Build the inner scorebar
                //-----------------------------------
                Color minBarColor = (Color)Application.Current.Resources["mainEvmColor"];

                var scoreFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    CornerRadius = 0,
                    HasShadow = false,
                    BorderColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = 0,
                    Padding = 0,
                };

                var innerGrid = new Grid
                {
                    WidthRequest = scoreFrame.WidthRequest,
                    BackgroundColor = minBarColor,
                    Padding = 5
                };

                // Grid layout: row 0 holds the code on the left and the score on the right; row 1
                // holds the name across both columns.
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


                // A point with children shows their count, for example code "A1" with three
                // children becomes "A1 [3]".
                var code = (point.Children != null && point.Children.Any())
                    ? $"{point.Code} [{point.Children.Count}]"
                    : point.Code;

                var scoreLabel = new Label
                {
                    Text = $"{Math.Round(point.Score, this._scoreDecimalPlaces)}{_scoreSuffix}",
                    TextColor = Color.White,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                var codeLabel = new Label
                {
                    Text = code,
                    TextColor = Color.Black,
                    FontSize = 20,
                    FontAttributes = point.IsSubEntity ? FontAttributes.None : FontAttributes.Bold,
                };
                var nameLabel = new Label
                {
                    Text = point.Name,
                    TextColor = Color.Black,
                    FontSize = 18,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };

                innerGrid.Children.Add(scoreLabel, 1, 0);
                innerGrid.Children.Add(nameLabel, 0, 1);
                innerGrid.Children.Add(codeLabel, 0, 0);
                Grid.SetColumnSpan(nameLabel, 2);

                innerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;

                scoreFrame.Content = innerGrid;
                scoreFrame.HeightRequest = innerGrid.HeightRequest;

                //-----------------------------------
                // Build the outer bar
                //-----------------------------------
                var finalScoreBar = new Frame
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColor"],
                    CornerRadius = 0,
                    HasShadow = false,
                    BorderColor = minBarColor,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = 0,
                    Padding = 0,
                    HeightRequest = scoreFrame.HeightRequest
                };

                var barFrame = new Frame
                {
                    BackgroundColor = minBarColor,
                    CornerRadius = 0,
                    HasShadow = false,
                    BorderColor = minBarColor,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = 0,
                    Padding = new Thickness(0,1,1,1),
                    HeightRequest = scoreFrame.HeightRequest
                };

                // A tap passes this row's point to OnRowTapped.
                barFrame.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command<DashboardChartDataPoint>(OnRowTapped),
                    CommandParameter = point
                });

                finalScoreBar.Content = scoreFrame;
                barFrame.Content = finalScoreBar;

                this.BarContainer.Children.Add(barFrame);
            }

            // Return the scroller back to the top incase of resizing
            BarScroll.ScrollToAsync(0,0,true);

            // The picker is shown or hidden only here, so the setting takes effect once data is
            // drawn.
            this.FilterPicker.IsVisible = _showFilter;
        }

        void UpdateFilter(IList filter)
        {
            this.FilterPicker.ItemsSource = filter;
            // Selects the first entry of the new list.
            this.FilterPicker.SelectedIndex = 0;
        }

        void UpdateTitle(string title)
        {
            TitleLabel.Text = title;
        }

        // --------------------------------
        // EVENTS
        // --------------------------------
        public delegate void ChartRowTappedEventHandler(object source, ChartRowTappedEventArgs args);
        /// <summary>
        /// Delegate fields, not events: callers assign or combine handlers directly, and
        /// ResetSubscriptions clears only BarTapped.
        /// </summary>
        public ChartRowTappedEventHandler BarTapped;

        public EventHandler FilterChanged;

        /// <summary>
        /// Checks that the index is within Filter before reading it. The chosen item is passed as
        /// the sender with null arguments, and then the bars are resized.
        /// </summary>
        void FilterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var index = ((Picker)sender).SelectedIndex;
            if (Filter == null || index < 0 || index >= Filter.Count)
                return;
            var s = Filter[index];
            FilterChanged?.Invoke(s, null);
            Resize();
        }

        /// <summary>
        /// Uses the same landscape/portrait ratio as OnSizeAllocated and relies on the last stored
        /// size.
        /// </summary>
        public void Resize()
        {
            ResizeBars(this._width > this._height ? 6 : 4);
        }

        protected virtual void OnRowTapped(DashboardChartDataPoint point)
        {
            // The Filter text joins the code and name, for example "A1 - Sales".
            BarTapped?.Invoke(this, new ChartRowTappedEventArgs()
            {
                Filter=point.Code + " - " + point.Name, 
                Point = point 
            });
        }

        protected virtual void OnFilterSelected(string option)
        {
            FilterChanged?.Invoke(option, null);
        }

        public void ResetSubscriptions()
        {
            BarTapped = null;
        }

        /// <summary>
        /// Selects the picker item equal to key. Changing the selection raises FilterChanged
        /// through the picker handler.
        /// </summary>
        public void SetFilter(string key)
        {
            FilterPicker.SelectedItem = key;
        }
        Frame GetAxisFrame(int markerNumber)
        {
            var axisFrame = new Frame
            {
                CornerRadius = 0,
                Padding = 0,
                HasShadow = false,
                BorderColor = Color.Transparent,
                BackgroundColor = (Color)Application.Current.Resources["backgroundColor"],
                Margin = new Thickness(0, 0, 1, 1)
            };
            
            // markerNumber 1 gives 0; with maximum 100, marker 6 gives 100 in steps of 20.
            double count = (_maximumScore/5.0) * (markerNumber-1);
            var label = new Label
            {
                Text = count.ToString(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = (Color)Application.Current.Resources["backgroundColor"],
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment=TextAlignment.End,
                Margin = 2,
                HeightRequest = 40
            };

            axisFrame.Content = label;

            return axisFrame;
        }
    }

    /// <summary>
    /// Event arguments for tapping on a bar
    /// </summary>
    public class ChartRowTappedEventArgs : EventArgs
    {
        public DashboardChartDataPoint Point { get; set; }
        public string Filter { get; set; }
    }
}
