/*
 * Renders a table question as a grid of labels and command buttons, built from a list of string
 * rows and the column headers of the bound QuestionViewModel. Assigning Rows triggers the build.
 * OnRowsChanged throws away the previous content and creates a new grid, wraps it in a horizontal
 * scroll view and, when adding is allowed, places an Add Row button below it. The CanEdit, CanAdd
 * and CanDelete flags decide which action columns appear, but they are read only during that
 * build, so they need their final values before Rows is assigned. Each row button sends its row
 * index to a command on the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    public class TabularQuestion: ContentView
    {
        /// <summary>
        /// Each inner list is one table row. Its entries are indexed by the same positions as
        /// vm.ColumnHeaders, hidden positions included.
        /// </summary>
        public List<List<string>> Rows
        {
            get { return (List<List<string>>)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        public bool CanDelete
        {
            get { return (bool)GetValue(CanDeleteProperty); }
            set { SetValue(CanDeleteProperty, value); }
        }

        public bool CanAdd
        {
            get { return (bool)GetValue(CanAddProperty); }
            set { SetValue(CanAddProperty, value); }
        }

        public TabularQuestion()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// TwoWay by default, and the only property with a change callback. Xamarin runs
        /// OnRowsChanged only when a different value is assigned, so adding items to the same list
        /// instance does not redraw the table.
        /// </summary>
        public static readonly BindableProperty RowsProperty =
            BindableProperty.Create(
                "Rows",
                typeof(List<List<string>>),
                typeof(TabularQuestion),
                null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnRowsChanged);


            /// <summary>
            /// Defaults to true, like CanAdd and CanDelete. Changing any of the three later has no
            /// visible effect until Rows is assigned again.
            /// </summary>
            public static readonly BindableProperty CanEditProperty =
                BindableProperty.Create(
                    "CanEdit",
                    typeof(bool),
                    typeof(TabularQuestion),
                    true,
                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CanAddProperty =
                BindableProperty.Create(
                    "CanAdd",
                    typeof(bool),
                    typeof(TabularQuestion),
                    true,
                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CanDeleteProperty =
                BindableProperty.Create(
                    "CanDelete",
                    typeof(bool),
                    typeof(TabularQuestion),
                    true,
                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Rebuilds the whole view from scratch. BindingContext must already be a
        /// QuestionViewModel, because its headers, hidden column indexes and row commands are read
        /// here.
        /// </summary>
        private static void OnRowsChanged(BindableObject o, object oldValue, object newValue)
        {
            var that = (TabularQuestion)o;

            var vm = (QuestionViewModel)that.BindingContext;

            var rows = (List<List<string>>)newValue;

            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 1,
                RowSpacing = 1,
                ColumnSpacing = 1,
                BackgroundColor = Color.Gray
            };

            var mainGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            grid.Children.Clear();
            // Row 0 of the table is the header row, 40 units high. Each data row added below it
            // gets the same height.
            grid.RowDefinitions.Add(new RowDefinition { Height = 40 });

            // Counts the visible data columns. Example: 5 headers with hidden indexes {1, 3} give
            // 3 columns. The count matches the visible headers only when each hidden index is
            // distinct and below ColumnHeaders.Count.
            var columns = vm.ColumnHeaders.Count - (vm.InvisibleColumnsIndexes?.Count ?? 0);
            // Up to three leading Auto columns hold the action buttons, and the data columns
            // follow them.
            if(that.CanEdit)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            if (that.CanDelete)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            if (that.CanAdd)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            // Column definitions for the visible columns.
            for (var i = 0; i < columns; i++)
            {
                var columnDefinition = new ColumnDefinition() { Width = GridLength.Auto };
                grid.ColumnDefinitions.Add(columnDefinition);
            }
            


            // And the headers.
            if ((that.CanEdit || that.CanDelete))
            {
                // A blank label that gives the header colour to the header cells above the button
                // columns. It is added only when Edit or Remove is enabled, but its span also
                // counts the Copy column.
                var info = new Label()
                {
                    TextColor = Color.Black,
                    BackgroundColor = Color.FromHex("#c0c0c0"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center
                  
                };

                grid.Children.Add(info, 0, 0);

                var span = (that.CanEdit ? 1 : 0) + (that.CanAdd ? 1 : 0) + (that.CanDelete ? 1 : 0);
                Grid.SetColumnSpan(info, span);
            }
            // columnIndex counts only visible headers, so hidden positions leave no gap in the
            // grid.
            var columnIndex = 0;
            for (var i = 0; i < vm.ColumnHeaders.Count; i++)
            {
                if (vm.InvisibleColumnsIndexes?.Contains(i) != true)
                {
                    var header = new Label()
                    {
                        Text = "\t" + vm.ColumnHeaders[i] + "\t",
                        TextColor = Color.Black,
                        BackgroundColor = Color.FromHex("#c0c0c0"),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 14,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    // offset is the number of action columns, or 1 when there are none, which
                    // matches the empty column skipped in data rows. Example: CanEdit and
                    // CanDelete true and CanAdd false give offset 2, so the first visible header
                    // lands in grid column 2.
                    var offset = (that.CanEdit ? 1 : 0) + (that.CanAdd ? 1 : 0) + (that.CanDelete ? 1 : 0) == 0
                    ? 1 : (that.CanEdit ? 1 : 0) + (that.CanAdd ? 1 : 0) + (that.CanDelete ? 1 : 0);

                    grid.Children.Add(header, columnIndex + offset, 0);
                    columnIndex++;
                }             
            }

            var translateExtension = new TranslateExtension();
            // Grid row 1 holds rows[0], so row - 1 is the zero-based index each button sends as
            // its CommandParameter.
            var row = 1;
            foreach (var r in rows)
            {
                var column = 0;
                grid.RowDefinitions.Add(new RowDefinition() { Height = 40 });

                // Buttons are laid out left to right as Edit, Copy, Remove. Each is skipped when
                // its flag is false, and column advances only for the buttons actually placed.
                if (that.CanEdit)
                {
                    var button = new Button() 
                    {
                        Text = translateExtension.GetTranslation("Edit", "Edit", false), 
                        TextColor = Color.White,
                        BackgroundColor = Color.FromHex("#59C6B9"),
                        HeightRequest = 40,
                        MinimumHeightRequest = 40,
                        FontSize = 14,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BorderWidth = 0,
                        CornerRadius = 0,
                        Command = vm.EditRowCommand,
                        CommandParameter = row - 1,
                        WidthRequest = 100

                    };
                 
                    grid.Children.Add(button, column, row);
                    column++;
                }

                // The Copy button depends on CanAdd rather than on a flag of its own.
                if (that.CanAdd)
                {
                    var button =  new Button() 
                    {
                        Text = translateExtension.GetTranslation("Copy", "Copy", false), 
                        TextColor = Color.White,
                        BackgroundColor = Color.FromHex("#59C6B9"),
                        HeightRequest = 40,
                        MinimumHeightRequest = 40,
                        FontSize = 14,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BorderWidth = 0,
                        CornerRadius = 0,
                        Command = vm.CopyRowCommand,
                        CommandParameter = row - 1,
                        WidthRequest = 100
                    };
                    grid.Children.Add(button, column, row);
                    column++;
                }

                if (that.CanDelete)
                {
                    var button = new Button() 
                    {
                        Text = translateExtension.GetTranslation("Remove", "Remove", false), 
                        TextColor = Color.White,
                        BackgroundColor = Color.FromHex("#59C6B9"),
                        HeightRequest = 40,
                        MinimumHeightRequest = 40,
                        FontSize = 14,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BorderWidth = 0,
                        CornerRadius = 0,
                        Command = vm.RemoveRowCommand,
                        CommandParameter = row - 1,
                        WidthRequest = 100

                    };
                    grid.Children.Add(button, column, row);
                    column++;
                }

                // With no action columns, column 0 is left empty so the cells start in column 1,
                // under the headers placed with offset 1.
                if (!that.CanDelete && !that.CanEdit && !that.CanAdd)
                {
                    column++;
                }

                for (var i = 0; i < vm.ColumnHeaders.Count; i++)
                {
                    if (vm.InvisibleColumnsIndexes?.Contains(i) != true)
                    {
                        // r[i] uses the full header index, so every row needs at least
                        // ColumnHeaders.Count entries even though hidden ones are not shown. Tabs
                        // pad the text on both sides.
                        var text = "\t" + r[i] + "\t";
                        var cell = new Label()
                        {
                            Text = text,
                            TextColor = Color.Black,
                            BackgroundColor = Color.FromHex("#ededed"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        };
                        grid.Children.Add(cell, column, row);
                        column++;
                    }                   
                }
                row++;
            }

            // The outer grid holds the horizontally scrolling table in row 0 and, when CanAdd is
            // true, the Add Row button in row 1.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var scrollView = new ScrollView() { Orientation = ScrollOrientation.Horizontal };
            scrollView.Content = grid;
            mainGrid.Children.Add(scrollView, 0, 0);
            if (that.CanAdd)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Unlike the per-row buttons, this button sends no CommandParameter to
                // AddRowCommand.
                var addRowButton = new Button() 
                {
                    Text = translateExtension.GetTranslation("AddRow", "Add Row", false),
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#59C6B9"),
                    HeightRequest = 40,
                    MinimumHeightRequest = 40,
                    FontSize = 14,
                    VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true), //align vertically to the center of the available space,
                    BorderWidth = 0,
                    Command = vm.AddRowCommand
                };
                mainGrid.Children.Add(addRowButton, 0, 1);
            }

            // Replacing Content discards the previous table, so each Rows assignment leaves one
            // rendered copy.
            that.Content = mainGrid;
        }
    }
}
