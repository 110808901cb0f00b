/*
 * Builds in code the cell shown for each resource item: a grid with a colored bar on the left, a
 * bound title, six caption/value detail rows and a favorite button. LoadResourceItemTemplate lays
 * out the grid and calls AddDetailRow once per detail. Captions come from Translate, and styles
 * and colors come from FindStaticResource. Every binding resolves against the displayed item
 * except the favorite command, which comes from mainPage's binding context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlFilePath("Views/ResourcesPage.xaml")]
    public partial class ResourcesPage : TabbedPage
    {
        private object LoadResourceItemTemplate()
        {
            var hasItemsColorConverter = new FooterButtonColorConverter();

            var grid = new Grid
            {
                Margin = new Thickness(10),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Resources = new ResourceDictionary()
            };
            // The same converter instance is also passed straight to the favorite button's binding
            // below.
            grid.Resources.Add("HasItemsColorConverter", hasItemsColorConverter);

            // The Auto column fits the color bar. The star columns split what is left 2:12:1, so
            // captions get 2/15, values 12/15 and the button 1/15.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Row 0 holds the title and rows 1 to 6 hold the detail rows.
            for (int row = 0; row < 7; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var colorBar = new BoxView
            {
                WidthRequest = 5,
                Color = (Color)FindStaticResource("mainEvmColor"),
                Margin = new Thickness(0, 0, 20, 0)
            };
            Grid.SetColumn(colorBar, 0);
            Grid.SetRow(colorBar, 0);
            Grid.SetRowSpan(colorBar, 8);
            grid.Children.Add(colorBar);

            var titleLabel = new Label
            {
                Style = (Style)FindStaticResource("bigLabelBoldDark"),
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetColumn(titleLabel, 1);
            Grid.SetRow(titleLabel, 0);
            // The title spans both the caption and value columns, leaving column 3 for the
            // favorite button on the same row.
            Grid.SetColumnSpan(titleLabel, 2);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            grid.Children.Add(titleLabel);

            AddDetailRow(grid, 1, "Author", "Author", "Author");
            AddDetailRow(grid, 2, "ResourcePublished", "Published", "PublishYear");
            AddDetailRow(grid, 3, "Description", "Description", "Description");
            AddDetailRow(grid, 4, "Type", "Type", "Type");
            AddDetailRow(grid, 5, "Link", "Link", "Link");
            AddDetailRow(grid, 6, "DownloadStatus", "Download status", "DownloadStatus");

            var favoriteButton = new Button
            {
                Text = FontAwesome.FAStar,
                BackgroundColor = Color.Transparent,
                FontSize = 30
            };
            Grid.SetColumn(favoriteButton, 3);
            Grid.SetRow(favoriteButton, 0);
            favoriteButton.SetBinding(Button.TextColorProperty, new Binding("IsFavorite", converter: hasItemsColorConverter));
            // The command belongs to the page's view model, not to the item, so the source is set
            // explicitly to mainPage.
            favoriteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ToggleFavoriteCommand", source: mainPage));
            // The "." path passes the displayed item itself, so the shared command knows which
            // resource to toggle.
            favoriteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(favoriteButton);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Places a translated caption in column 1 and a label bound to valuePath in column 2, both
        /// on the given row. The row must already be defined.
        /// </summary>
        private void AddDetailRow(Grid grid, int row, string captionResourceId, string captionDefault, string valuePath)
        {
            var captionLabel = new Label
            {
                Text = Translate(captionResourceId, captionDefault),
                Style = (Style)FindStaticResource("normalLabel")
            };
            Grid.SetColumn(captionLabel, 1);
            Grid.SetRow(captionLabel, row);
            grid.Children.Add(captionLabel);

            var valueLabel = new Label
            {
                Style = (Style)FindStaticResource("normalLabel"),
                TextColor = (Color)FindStaticResource("darkTextColor")
            };
            Grid.SetColumn(valueLabel, 2);
            Grid.SetRow(valueLabel, row);
            valueLabel.SetBinding(Label.TextProperty, new Binding(valuePath));
            grid.Children.Add(valueLabel);
        }

        /// <summary>
        /// Uses TranslateExtension outside XAML by calling ProvideValue directly with a null
        /// service provider. It asks for resourceId, falls back to defaultText and adds a ":"
        /// suffix.
        /// </summary>
        private static string Translate(string resourceId, string defaultText)
        {
            var translate = new TranslateExtension
            {
                ResourceID = resourceId,
                Default = defaultText,
                IsRequired = false,
                Suffix = ":"
            };
            return (string)((IMarkupExtension)translate).ProvideValue(null);
        }

        /// <summary>
        /// Entries in the page's dictionary win over application-wide ones with the same key. If
        /// neither dictionary has the key, the result is null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
