/*
 * Builds the template for the resource cells: each time the template is instantiated, a new
 * ViewCell wraps a white grid holding a colored side bar, a bound title, six caption and value
 * rows, and a star button. Caption texts come from translation lookups resolved once when the cell
 * is built, while the title, values and star color are bound to the item that becomes the cell's
 * binding context. The star's command is read from mainPage's binding context and receives the
 * whole item as its parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    public partial class ResourcesPage : TabbedPage
    {
        /// <summary>
        /// Uses the factory form of DataTemplate, so the lambda runs again for every cell created
        /// and nothing built inside it is shared between cells.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The same converter instance is registered in the grid's resources under a key
                // and also passed directly to the star's color binding further down.
                var hasItemsColorConverter = new FooterButtonColorConverter();

                // Column 0 sizes to the color bar, and the remaining width is split 2:12:1 among
                // caption, value and star; for example, 300 units left give 40, 240 and 20. Row 0
                // holds the title and the star, rows 1 to 6 hold the caption and value pairs, and
                // all rows size to their content.
                var grid = new Grid
                {
                    Resources = new ResourceDictionary {{"HasItemsColorConverter", hasItemsColorConverter}},
                    Margin = 10,
                    Padding = 0,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength (0, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength (12, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                    },
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) }
                    }
                };

                var colorBar = new BoxView
                {
                    WidthRequest = 5,
                    Color = (Color)Application.Current.Resources["mainEvmColor"],
                    Margin = new Thickness(0, 0, 20, 0),
                };
                Grid.SetColumn(colorBar, 0);
                Grid.SetRow(colorBar, 0);
                Grid.SetRowSpan(colorBar, 8);
                grid.Children.Add(colorBar);

                var titleLabel = new Label {
                    Style = (Style)Application.Current.Resources["bigLabelBoldDark"],
                    Margin = new Thickness(0,10,0,0),
                };
                Grid.SetColumn(titleLabel, 1);
                Grid.SetRow(titleLabel, 0);
                // Spanning columns 1 and 2 gives the title both the caption and the value width,
                // while column 3 in the same row stays free for the star.
                Grid.SetColumnSpan(titleLabel, 2);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                grid.Children.Add(titleLabel);

                // This local function captures grid. The caption text is assigned once from the
                // translate extension's value with a colon suffix, so it is not a binding and does
                // not follow later changes.
                void AddCaption(int row, string resourceId, string defaultText)
                {
                    var caption = new Label {
                        Text = (string)((IMarkupExtension)new TranslateExtension() { ResourceID = resourceId, Default = defaultText, IsRequired = false, Suffix = ":" }).ProvideValue(null),
                        Style = (Style)Application.Current.Resources["normalLabel"],
                    };
                    Grid.SetColumn(caption, 1);
                    Grid.SetRow(caption, row);
                    grid.Children.Add(caption);
                }

                // The label's text is bound to the given property path on the cell's item. Its row
                // must match the caption added with the same row number.
                void AddValue(int row, string path)
                {
                    var value = new Label {
                        Style = (Style)Application.Current.Resources["normalLabel"],
                        TextColor = (Color)Application.Current.Resources["darkTextColor"],
                    };
                    Grid.SetColumn(value, 2);
                    Grid.SetRow(value, row);
                    value.SetBinding(Label.TextProperty, new Binding(path));
                    grid.Children.Add(value);
                }

                // Each row pairs a resource key and fallback caption with a property path. Rows 1
                // to 6 must stay distinct, or labels overlap inside the cell.
                AddCaption(1, "Author", "Author");
                AddValue(1, "Author");
                AddCaption(2, "ResourcePublished", "Published");
                AddValue(2, "PublishYear");
                AddCaption(3, "Description", "Description");
                AddValue(3, "Description");
                AddCaption(4, "Type", "Type");
                AddValue(4, "Type");
                AddCaption(5, "Link", "Link");
                AddValue(5, "Link");
                AddCaption(6, "DownloadStatus", "Download status");
                AddValue(6, "DownloadStatus");

                var favoriteButton = new Button {
                    Text = FontAwesome.FAStar,
                    FontSize = 30,
                    BackgroundColor = Color.Transparent,
                };
                Grid.SetColumn(favoriteButton, 3);
                Grid.SetRow(favoriteButton, 0);
                favoriteButton.SetBinding(Button.TextColorProperty, new Binding("IsFavorite", converter: hasItemsColorConverter));
                // With mainPage as the source, the path reads the command from the page's binding
                // context rather than from the item, so one command serves every cell.
                favoriteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ToggleFavoriteCommand", source: mainPage));
                // The path "." passes the item bound to this cell itself as the command parameter.
                favoriteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(favoriteButton);

                return new ViewCell { View = grid };
            });
        }
    }
}
