/*
 * Shows a grid of string cells under a header row and a title, with the grid inside a horizontal
 * ScrollView so wide tables scroll sideways. The constructor builds a fixed container tree once,
 * and the bindable property callbacks then fill it. Setting Headers clears the grid and adds one
 * auto-width column and one header cell per name in row 0. Setting Rows keeps those header cells,
 * drops earlier data rows and adds one grid row per inner list. Headers must therefore be set
 * before Rows, and each inner list needs at least as many entries as there are headers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRADAVEL.App.Controls
{
    public class Table : ContentView
    {
        public delegate void TableRowTappedEventHandler(object source, TableRowTappedEventArgs args);
        /// <summary>
        /// Public delegate field rather than an event; within this class it is invoked only by
        /// OnRowTapped.
        /// </summary>
        public TableRowTappedEventHandler RowTapped;
        /// <summary>
        /// Rows, Headers, Title and MainColor do their work in change callbacks, so assigning the
        /// same list instance again, or mutating a list in place, does not trigger a rebuild.
        /// </summary>
        public static readonly BindableProperty RowsProperty = BindableProperty.Create("Rows", typeof(List<List<string>>), typeof(Table), null, BindingMode.OneTime, null, OnRowsChanged);
        public List<List<string>> Rows { get => (List<List<string>>)GetValue(RowsProperty); set => SetValue(RowsProperty, value); }

        public static readonly BindableProperty HeadersProperty = BindableProperty.Create("Headers", typeof(List<String>), typeof(Table), null, BindingMode.OneTime, null, OnHeadersChanged);
        public List<string> Headers { get => (List<String>)GetValue(HeadersProperty); set => SetValue(HeadersProperty, value); }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(Table), null, BindingMode.OneTime, null, OnTitleChanged);
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        /// <summary>
        /// Registered under the name "MainColor". The callback repaints the grid background, which
        /// shows through the 1-unit padding and spacing as cell borders, and recolors the header
        /// labels already in row 0.
        /// </summary>
        public static readonly BindableProperty HeaderColorProperty =
            BindableProperty.Create("MainColor", typeof(Color), typeof(Table), null, BindingMode.OneTime, null, OnHeaderColorChanged);
        public Color MainColor { get => (Color)GetValue(HeaderColorProperty); set => SetValue(HeaderColorProperty, value); }

        /// <summary>
        /// Each data cell's tap recognizer reads this command when Rows is set, so the command has
        /// to be assigned before Rows to take effect.
        /// </summary>
        public static readonly BindableProperty RowTappedCommandProperty = BindableProperty.Create("RowTappedCommand", typeof(System.Windows.Input.ICommand), typeof(ToggleButton), null, BindingMode.TwoWay);
        public System.Windows.Input.ICommand RowTappedCommand { get => (System.Windows.Input.ICommand)GetValue(RowTappedCommandProperty); set => SetValue(RowTappedCommandProperty, value); }

        /// <summary>
        /// Container chain: MainContainer holds TitleLabel above OuterGrid, a StackLayout that
        /// holds the ScrollView around MainGrid.
        /// </summary>
        Grid MainGrid { get; set; }
        StackLayout OuterGrid { get; set; }
        Label TitleLabel { get; set; }
        StackLayout MainContainer { get; set; }
        public Table()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            MainGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 1,
                RowSpacing = 1,
                ColumnSpacing = 1
            };
            OuterGrid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Horizontal scrolling lets the auto-width columns extend past the screen width
            // instead of being squeezed.
            var scrollView = new ScrollView { Orientation = ScrollOrientation.Horizontal};
            scrollView.Content = this.MainGrid;
            OuterGrid.Children.Add(scrollView);
            TitleLabel = new Label
            {
                FontSize = 20
            };
            MainContainer = new StackLayout();
            MainContainer.Children.Add(TitleLabel);
            
            MainContainer.Children.Add(OuterGrid);
            Content = MainContainer;
        }

        static void OnHeaderColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = (Table)bindable;
            var color = (Color)newValue;
            grid.MainGrid.BackgroundColor = color;
            // Header cells are ContentViews wrapping a Label in row 0. The filter relies on that
            // shape, so data cells, which are bare Labels, keep their white background.
            grid.MainGrid.Children.Where(c => c is ContentView && ((ContentView)c).Content is Label && Grid.GetRow(c) == 0).Select(c => ((ContentView)c).Content as Label).ForEach(h => h.BackgroundColor = color);
        }

        static void OnTitleChanged(BindableObject o, object oldValue, object newValue)
        {
            var grid = (Table)o;
            grid.TitleLabel.Text = (string)newValue;
            
        }

        static void OnHeadersChanged(BindableObject o, object oldValue, object newValue)
        {
            var grid = (Table)o;
            var list = (List<string>)newValue;
            // A null list leaves the existing grid untouched.
            if (list == null)
                return;

            // Clearing the children as well as the definitions also removes any data rows, so Rows
            // must be assigned again after Headers changes.
            grid.MainGrid.ColumnDefinitions.Clear();
            grid.MainGrid.RowDefinitions.Clear();
            grid.MainGrid.Children.Clear();

            // Row 0 is the header row, and OnRowsChanged later reuses this exact definition.
            grid.MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var count = list.Count;

            for (int i = 0; i < count; i++)
            {
                ColumnDefinition column = new ColumnDefinition();
                column.Width = GridLength.Auto;

                grid.MainGrid.ColumnDefinitions.Add(column);
            }

            for (int i = 0; i < count; i++)
            {
                var name = list[i];

                var b = new Label()
                {
                    Text = name,
                    TextColor = Color.White,
                    BackgroundColor = grid.MainColor,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The wrapper adds padding around the header text, and OnHeaderColorChanged finds
                // header cells by this wrapper-around-Label shape.
                var cv = new ContentView()
                {
                    Padding = new Thickness(10, 15, 10, 15),
                    BackgroundColor = grid.MainColor,
                    Content = b
                };

                grid.MainGrid.Children.Add(cv, i, 0);
            }
        }

        static void OnRowsChanged(BindableObject o, object oldValue, object newValue)
        {
            var grid = (Table)o;
            var list = (List<List<string>>)newValue;
            if (list == null)
                return;

            //Make sure the grid is not visible yet
            grid.Content = null;

            // Reading RowDefinitions[0] expects Headers to be set already. The header definition
            // and views are saved before clearing, so they can be put back without being rebuilt.
            var headerDef = grid.MainGrid.RowDefinitions[0];

            var headerList = new List<View>();
            for (int i = 0; i < grid.Headers.Count; ++i)
            {
                // Takes the first Headers.Count children, which are the header cells because
                // OnHeadersChanged and the restore loop below add them before any data cells.
                headerList.Add(grid.MainGrid.Children[i]);
            }

            //Remove all data rows
            grid.MainGrid.RowDefinitions.Clear();
            grid.MainGrid.Children.Clear();

            //Restore headers definitions and elements
            grid.MainGrid.RowDefinitions.Add(headerDef);
            
            for (int i = 0; i < grid.Headers.Count; ++i)
            {
                grid.MainGrid.Children.Add(headerList[i], i, 0);
            }

            // Grid row 1 holds the first data row. Its CommandParameter is row - 1, so the first
            // data row reports index 0.
            int row = 1;

            foreach (var rowvalue in list)
            {
                int cellIndex = 0;
                grid.MainGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Star
                });
                // The column count comes from Headers.Count, not the inner list length. Extra
                // values are ignored, and a shorter list throws ArgumentOutOfRangeException at
                // rowvalue[i].
                for (int i = 0; i < grid.Headers.Count; i++)
                {
                    var columnValue = rowvalue[i];
                    
                    // Tabs pad the text on both sides. The text color comes from the application
                    // resource dictionary, which must hold a Color under the key darkTextColor, or
                    // the lookup throws.
                    var b = new Label()
                    {
                        
                        Text = "\t" + columnValue + "\t",
                        TextColor =  (Color)Application.Current.Resources["darkTextColor"],
                        BackgroundColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // Each cell in a row gets its own recognizer carrying the same zero-based row
                    // index, so a tap anywhere in the row runs the command with that index.
                    b.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = grid.RowTappedCommand,
                        CommandParameter = row - 1
                    });

                    grid.MainGrid.Children.Add(b, cellIndex, row);
                    cellIndex++;
                }
                row++;
                
            }
            
            // Puts back the container removed at the start, so the rebuilt grid appears in one
            // step.
            grid.Content = grid.MainContainer;

        }
        /// <summary>
        /// Wraps the index in TableRowTappedEventArgs and invokes RowTapped if a handler is
        /// attached. The cell tap recognizers above run RowTappedCommand rather than this method.
        /// </summary>
        protected virtual void OnRowTapped(int index)
        {
            RowTapped?.Invoke(this, new TableRowTappedEventArgs { RowIndex = index });
        }
    }
    public class TableRowTappedEventArgs : EventArgs
    {
        public int RowIndex { get; set; }
    }
}
