/*
 * Builds a grid heatmap of scores, with criteria as rows and categories as columns, on one
 * carousel page, plus a bar-graph drill-down on a second page. The constructor subscribes to the
 * "createGraphs" message, and each message rebuilds the whole grid from the view model held in
 * BindingContext. Rows 0–1 and columns 0–1 are headers, interior cells are colored by score band,
 * and the last column and last row hold totals. Tapping a scored cell, a total or the grand total
 * fills the shared BarGraph in DetailGraphic and switches the carousel to it. The back button
 * returns from there to the master page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.ViewModels;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.Controls;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Heatmap : CarouselPage
    {
        /// <summary>
        /// Casts BindingContext on every read, so the context must be a DashboardMainPageViewModel
        /// before SetUpHeatMap or any tap handler runs; an unset context gives null here.
        /// </summary>
        private DashboardMainPageViewModel model {
            get { return (DashboardMainPageViewModel)this.BindingContext; }
        }

        /// <summary>
        /// Cancel-button text for every description alert; the constructor replaces it with the
        /// translated text, which is allowed for a readonly field.
        /// </summary>
        readonly string _back = "Back";

        public Heatmap ()
        {
            InitializeComponent();
            // The sender type is object, so a "createGraphs" message from any sender triggers a
            // rebuild; each rebuild replaces MasterGraphic.Content, so repeated messages do not
            // stack grids.
            MessagingCenter.Subscribe<object>(this, "createGraphs", SetUpHeatMap);
            _back = new TranslateExtension().GetTranslation("Back", _back);
        }

        private void SetUpHeatMap(object o)
        {
            List<HeatMapCell> data = model.GetHeatMapData();
            List<DashboardChartDataPoint> categories = model.GetCategoryData();
            // Moves O and P to the end, sorted by code, and keeps every other category in its
            // original order, e.g. [O, A, P, B] becomes [A, B, O, P]. Score cells and the total
            // row walk this list by position, so it must match the order of the two header loops
            // below.
            categories = categories.Where(c => c.Code != "O" && c.Code != "P").Concat(categories.Where(c => c.Code == "O" || c.Code == "P").OrderBy(c => c.Code)).ToList();
            // Drops criteria whose code starts with "SY". The query is lazy and is enumerated
            // twice, once for the header rows and once for the score rows, so both passes see the
            // same rows only if the source list does not change in between.
            IEnumerable<DashboardChartDataPoint> criteria = model.GetCriterionData().Where(c => !c.Code.StartsWith("SY"));
            Grid map = new Grid();
            Color mainEvmColor = (Color)Application.Current.Resources["mainEvmColor"];
            Color iconColor = Color.FromHex("#009E9F");

            map.ColumnSpacing = 1;
            map.RowSpacing = 1;
            map.Padding = 2;
            // The background shows through the 1-unit spacing and padding, drawing the lines
            // between cells.
            map.BackgroundColor = mainEvmColor;
            // set grid column and row definitions
            map.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            map.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // Columns 0 and 1 hold criterion names and codes, and rows 0 and 1 hold category names
            // and codes, so data cells start at row 2, column 2.
            map.ColumnDefinitions.Add(new ColumnDefinition());
            map.ColumnDefinitions.Add(new ColumnDefinition());
            // add top-left placeholder box
            var empty = new Label
            {
                BackgroundColor = Color.White
            };
            map.Children.Add(empty);
            Grid.SetColumn(empty, 0);
            Grid.SetRow(empty, 0);
            // The blank corner covers both header rows and both header columns.
            Grid.SetRowSpan(empty, 2);
            Grid.SetColumnSpan(empty, 2);

            int row = 2;
            // add each criterion
            foreach (var crit in criteria)
            {
                map.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Both the name label and the colored code label below open the same alert, titled
                // "code - name" and showing the description.
                var label = new Label { Text = crit.Name, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                label.BackgroundColor = Color.White;
                label.HorizontalOptions = LayoutOptions.FillAndExpand;
                label.FontSize = 10;
                label.LineBreakMode = LineBreakMode.WordWrap;

                var button = new Label
                {
                    Text = crit.Code,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White
                };
                button.BackgroundColor = iconColor;

                // In C# 5 and later, each foreach iteration has its own crit, so every closure
                // shows the alert for its own criterion.
                label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => DisplayAlert(crit.Code + " - " + crit.Name, crit.Description, _back)) });
                button.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => DisplayAlert(crit.Code + " - " + crit.Name, crit.Description, _back)) });

                map.Children.Add(label, 0, row);
                map.Children.Add(button, 1, row);
                row++;
            }

            // add total row header
            map.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // After the loop, row is 2 plus the criterion count; with 3 criteria, rows 2–4 hold
            // them and the TOTAL header lands on row 5.
            var bottomLeftCell = new Label { Text = "TOTAL", FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = mainEvmColor };
            bottomLeftCell.BackgroundColor = Color.White;
            bottomLeftCell.Margin = new Thickness(2, 2, 0, 2);

            map.Children.Add(bottomLeftCell);
            Grid.SetColumn(bottomLeftCell, 0);
            Grid.SetRow(bottomLeftCell, row);
            Grid.SetColumnSpan(bottomLeftCell, 2);

            int col = 2;
            //add each category main
            foreach (var cat in categories.Where(c => c.Code != "O" && c.Code != "P"))
            {
                // Main categories get a name label in row 0 and a code badge in row 1, so the
                // first one sits at column 2.
                map.ColumnDefinitions.Add(new ColumnDefinition());
                var label = new Label { Text = cat.Name, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                label.VerticalOptions = LayoutOptions.FillAndExpand;
                label.BackgroundColor = Color.White;
                label.FontSize = 10;
                label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => DisplayAlert(cat.Code + " - " + cat.Name, cat.Description, _back)) });

                var button = new Label
                {
                    Text = cat.Code,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                button.VerticalOptions = LayoutOptions.FillAndExpand;
                button.BackgroundColor = iconColor;
                button.TextColor = Color.White;
                button.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => DisplayAlert(cat.Code + " - " + cat.Name, cat.Description, _back)) });
                map.Children.Add(label);
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, col);
                map.Children.Add(button);
                Grid.SetRow(button, 1);
                Grid.SetColumn(button, col);
                col++;
            }

            //add each cat from the sub level (O - P)
            foreach (var cat in categories.Where(c => c.Code == "O" || c.Code == "P").OrderBy(c => c.Code))
            {
                // O and P columns put the category name in the colored row-1 badge and leave row 0
                // as a blank white cell, unlike the main categories.
                map.ColumnDefinitions.Add(new ColumnDefinition());
                var button = new Label
                {
                    Text = cat.Name,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                button.VerticalOptions = LayoutOptions.FillAndExpand;
                button.BackgroundColor = iconColor;
                button.TextColor = Color.White;
                button.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => DisplayAlert(cat.Code + " - " + cat.Name, cat.Description, _back)) });
                map.Children.Add(button);
                Grid.SetRow(button, 1);
                Grid.SetColumn(button, col);

                var label = new Label();
                label.BackgroundColor = Color.White;
                label.VerticalOptions = LayoutOptions.FillAndExpand;
                map.Children.Add(label);
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, col);

                col++;
            }

            // After both loops, col equals 2 plus the category count, which is the extra column
            // added here for the totals.
            map.ColumnDefinitions.Add(new ColumnDefinition());

            var topRightCell = new Label { Text = "TOTAL", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = mainEvmColor };
            topRightCell.BackgroundColor = Color.White;
            topRightCell.Margin = new Thickness(2, 2, 2, 0);
            map.Children.Add(topRightCell);
            Grid.SetRow(topRightCell, 0);
            Grid.SetRowSpan(topRightCell, 2);
            // The post-increment places the header in the totals column and then moves col past
            // it.
            Grid.SetColumn(topRightCell, col++);

            // Score rows restart at row 2 so each one lines up with its criterion header.
            row = 2;
            criteria.ForEach(crit =>
            {
                col = 2;
                // Score cells follow the categories list order, which matches the headers: O and P
                // last, ordered by code.
                categories.ForEach(cat =>
                {
                    // Assumes data holds a cell for every shown category/criterion pair; a missing
                    // pair makes FirstOrDefault return the type's default instead of a cell.
                    HeatMapCell cc = data.FirstOrDefault(c => c.CategoryId == cat.Id && c.CriterionId == crit.Id);
                    // Math.Round uses banker's rounding by default, so 72.5 shows as 72 and 73.5
                    // as 74. Cells with ShowScore false stay blank and white.
                    Label scoreCell = new Label { Text = cc.ShowScore ? Math.Round(cc.Score).ToString() : "" };

                    if (cc.ShowScore)
                        scoreCell.TextColor = GetTextColorForScore(cc.Score);

                    scoreCell.BackgroundColor = cc.ShowScore ? GetCellColorForScore(cc.Score) : Color.White;
                    scoreCell.WidthRequest = 3;
                    scoreCell.HeightRequest = 2;
                    scoreCell.HorizontalTextAlignment = TextAlignment.Center;
                    scoreCell.VerticalTextAlignment = TextAlignment.Center;
                    map.Children.Add(scoreCell);
                    Grid.SetColumn(scoreCell, col);
                    Grid.SetRow(scoreCell, row);
                    // Only cells that show a score can be tapped; the cell itself becomes the
                    // parameter of GoToCellDetail.
                    if (cc.ShowScore)
                        scoreCell.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command<HeatMapCell>(GoToCellDetail), CommandParameter = cc });
                    col++;
                });

                //labels for the totals 

                Label critScore = new Label { Text = Math.Round(crit.Score).ToString() };
                // After the inner loop, col points at the totals column, so each criterion's own
                // score ends its row. Scores are read as percentages against the 80/50 bands.
                critScore.BackgroundColor = GetCellColorForScore(crit.Score);
                critScore.TextColor = GetTextColorForScore(crit.Score);
                critScore.VerticalTextAlignment = TextAlignment.Center;
                critScore.HorizontalTextAlignment = TextAlignment.Center;
                critScore.Margin = new Thickness(2, 0);
                // The parameter is the combined "code - name" text, not the bare code, and
                // GoToCriterionDetail passes it unchanged to GetRequirementsForCriterion. The
                // category totals below work the same way.
                critScore.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command<string>(GoToCriterionDetail), CommandParameter = crit.Code + " - " + crit.Name });
                map.Children.Add(critScore);
                Grid.SetColumn(critScore, col++);
                Grid.SetRow(critScore, row);
                row++;
            });

            //add per col score row
            col = 2;
            // After the criterion loop, row is the TOTAL row, and the category totals follow the
            // same order as the headers, starting again at column 2.
            categories.ForEach(c =>
            {
                Label totScore = new Label { Text = Math.Round(c.Score).ToString() };
                totScore.BackgroundColor = GetCellColorForScore(c.Score);
                totScore.TextColor = GetTextColorForScore(c.Score);
                totScore.VerticalTextAlignment = TextAlignment.Center;
                totScore.HorizontalTextAlignment = TextAlignment.Center;
                totScore.Margin = new Thickness(0, 2);
                totScore.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command<string>(GoToCategoryDetail), CommandParameter = c.Code + " - " + c.Name });
                map.Children.Add(totScore);
                Grid.SetColumn(totScore, col);
                Grid.SetRow(totScore, row);
                col++;
            });

            //add total score
            var reqs = model.GetAllRequirements();
            // The overall percentage is summed score over summed maximum, not an average of the
            // category scores: scores 30 and 45 out of 50 each give 75 / 100 × 100 = 75.
            double total = (reqs.Sum(r => r.Score) / reqs.Sum(r => r.MaxScore)) * 100;
            Label tot = new Label { Text = Math.Round(total).ToString() };
            tot.BackgroundColor = GetCellColorForScore(total);
            tot.TextColor = GetTextColorForScore(total);
            tot.VerticalTextAlignment = TextAlignment.Center;
            tot.HorizontalTextAlignment = TextAlignment.Center;
            tot.FontAttributes = FontAttributes.Bold;
            tot.Margin = new Thickness(2, 2);
            tot.FontSize = 16;
            tot.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(GoToAllRequirements) });

            map.Children.Add(tot);
            Grid.SetRow(tot, row);
            // col is the totals column again here, so the grand total fills the bottom-right
            // corner.
            Grid.SetColumn(tot, col++);

            // Assigning the new grid drops the previous one, so each rebuild starts from nothing.
            MasterGraphic.Content = map;
        }

        /// <summary>
        /// All four GoTo methods follow one pattern: reuse or create the detail graph, load its
        /// data from the view model, resize it, place it in DetailGraphic and switch the carousel
        /// there. This one loads requirements by the cell's criterion and category codes.
        /// </summary>
        private void GoToCellDetail(HeatMapCell cell)
        {
            BarGraph barGraph = GetDetailGraph();
            barGraph.Data = model.GetRequirementsForHeatMapCell(cell.CriterionCode, cell.CategoryCode);
            barGraph.Resize();
            DetailGraphic.Content = barGraph;
            this.CurrentPage = DetailGraphic;
        }

        /// <summary>
        /// categoryCode receives the "code - name" text set on the total-row labels.
        /// </summary>
        private void GoToCategoryDetail(string categoryCode)
        {
            BarGraph barGraph = GetDetailGraph();
            barGraph.Data = model.GetRequirementsForCategory(categoryCode);
            barGraph.Resize();
            DetailGraphic.Content = barGraph;
            this.CurrentPage = DetailGraphic;
        }

        private void GoToCriterionDetail(string criterionCode)
        {
            BarGraph barGraph = GetDetailGraph();
            barGraph.Data = model.GetRequirementsForCriterion(criterionCode);
            barGraph.Resize();
            DetailGraphic.Content = barGraph;
            this.CurrentPage = DetailGraphic;
        }

        /// <summary>
        /// Reached from the grand-total cell; loads every requirement, the same set used to compute
        /// the total.
        /// </summary>
        private void GoToAllRequirements()
        {
            BarGraph barGraph = GetDetailGraph();
            barGraph.Data = model.GetAllRequirements();
            barGraph.Resize();
            DetailGraphic.Content = barGraph;
            this.CurrentPage = DetailGraphic;
        }

        /// <summary>
        /// Reuses the BarGraph already shown in DetailGraphic, so OnRequirementRowTapped is
        /// attached only once; a new graph is built only while the page holds no BarGraph, that is,
        /// on first use.
        /// </summary>
        private BarGraph GetDetailGraph()
        {
            BarGraph barGraph = DetailGraphic.Content as BarGraph;
            if (barGraph == null)
            {
                barGraph = new BarGraph(String.Empty, 5, 2, true, false);
                barGraph.BarTapped += OnRequirementRowTapped;
            }
            return barGraph;
        }

        protected virtual void OnRequirementRowTapped(object source, ChartRowTappedEventArgs args)
        {
            // A point with no children opens that requirement's detail; a point with children
            // opens a further chart page for its code.
            if (args.Point.Children.Count == 0)
            {
                model.GoToRequirementDetail(args.Point.Code);
            }
            else
            {
                model.GoToDetailChartPage(args.Point.Code);
            }
        }

        /// <returns>Color based on evm inspection score background where 80% - 100% = very good, 50% - 79% = fair, 0 - 49% = poor</returns>
        private Color GetCellColorForScore(double score)
        {
            // Bands are inclusive at the bottom: 80 is very good, 79.9 is fair, 49.9 is poor.
            // Negative scores, and NaN, which fails both comparisons, fall through to poor.
            if (score >= 80)
            {
                // very good
                return Color.FromHex("#C6EFCE");
            }
            else if (score >= 50)
            {
                // fair
                return Color.FromHex("#FFFFCC");
            }

            // poor
            return Color.FromHex("#FFC7CE");
        }

        /// <returns>Color based on evm inspection score font color where 80% - 100% = very good, 50% - 79% = fair, 0 - 49% = poor</returns>
        private Color GetTextColorForScore(double score)
        {
            // Only the very good band gets dark green text; fair and poor both get dark red, so
            // yellow and red cells are told apart by background alone.
            if (score >= 80)
            {
                // very good
                return Color.FromRgb(0, 97, 0);
            }

            // fair and poor use same font color
            return Color.FromRgb(156, 0, 6);
        }

        protected override bool OnBackButtonPressed()
        {
            // On the detail page, back returns to the heatmap page; on the heatmap page, it runs
            // the view model's GoBackCommand instead.
            if (this.CurrentPage == DetailGraphic)
            {
                this.CurrentPage = MasterGraphic;
            }
            else
            {
                model.GoBackCommand.Execute(null);
            }
            // Returning true stops the platform's default back navigation in both cases.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
