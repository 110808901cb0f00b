/*
 * Builds the resources screen in code as two tabs, "All" and "My favourites", each stacking a
 * filter grid above a list. Each filter grid holds two pickers bound to the category and criterion
 * properties of the inherited binding context. The two lists bind to the "Resources" and
 * "Favorites" properties and share one item template and one tap handler. Titles come through
 * TranslateExtension, and colours come from application resources by key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    public partial class ResourcesPage : TabbedPage
    {
        private ResourcesPage mainPage;
        /// <summary>
        /// Keeps the second tab so code elsewhere can reach it after InitializeComponent has run.
        /// </summary>
        private ContentPage FavoritesTab;

        private void InitializeComponent()
        {
            mainPage = this;

            Title = Translate(new TranslateExtension { ResourceID = "Resources", Default = "Resources" });
            BackgroundColor = (Color)Application.Current.Resources["backgroundColor"];
            BarBackgroundColor = (Color)Application.Current.Resources["darkBackgroundColor"];
            BarTextColor = (Color)Application.Current.Resources["whiteBackgroundColor"];

            var allTab = new ContentPage
            {
                Title = Translate(new TranslateExtension { ResourceID = "All", Default = "All" }),
                BackgroundColor = (Color)Application.Current.Resources["backgroundColor"],
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Children =
                    {
                        CreateFilterGrid(),
                        CreateListView("Resources", new DataTemplate(LoadResourceItemTemplate))
                    }
                }
            };
            Children.Add(allTab);

            var favoritesTab = new ContentPage
            {
                Title = Translate(new TranslateExtension { ResourceID = "MyFavourites", Default = "My favourites" }),
                BackgroundColor = (Color)Application.Current.Resources["backgroundColor"],
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Children =
                    {
                        CreateFilterGrid(),
                        CreateListView("Favorites", new DataTemplate(LoadResourceItemTemplate))
                    }
                }
            };
            FavoritesTab = favoritesTab;
            Children.Add(favoritesTab);
        }

        /// <summary>
        /// Called once per tab, because one view instance cannot be placed on two pages.
        /// </summary>
        private static Grid CreateFilterGrid()
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            // Grid.Children.Add takes the column first and then the row, so labels sit in row 0
            // and pickers sit in row 1.
            grid.Children.Add(new Label
            {
                Text = Translate(new TranslateExtension { ResourceID = "Categories", Default = "Categories", IsRequired = false, Suffix = ":" }),
                HorizontalOptions = LayoutOptions.Start
            }, 0, 0);
            grid.Children.Add(CreatePicker("CategoryOptions", "Category"), 0, 1);

            grid.Children.Add(new Label
            {
                Text = Translate(new TranslateExtension { ResourceID = "Criteria", Default = "Criteria", IsRequired = false, Suffix = ":" }),
                HorizontalOptions = LayoutOptions.Start
            }, 1, 0);
            grid.Children.Add(CreatePicker("CriterionOptions", "Criterion"), 1, 1);

            return grid;
        }

        private static Picker CreatePicker(string itemsSourcePath, string selectedItemPath)
        {
            var picker = new Picker
            {
                HorizontalOptions = LayoutOptions.Fill,
                MinimumWidthRequest = 100000
            };
            // The paths are resolved against the page's inherited BindingContext.
            picker.SetBinding(Picker.ItemsSourceProperty, itemsSourcePath);
            picker.SetBinding(Picker.SelectedItemProperty, selectedItemPath);
            return picker;
        }

        private ListView CreateListView(string itemsSourcePath, DataTemplate itemTemplate)
        {
            // With this caching strategy, cells are reused for each template type.
            var listView = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
            {
                HasUnevenRows = true,
                SeparatorColor = Color.White,
                Margin = new Thickness(0),
                ItemTemplate = itemTemplate
            };
            listView.SetBinding(ListView.ItemsSourceProperty, itemsSourcePath);
            listView.ItemTapped += ListView_ItemTapped;
            return listView;
        }

        private static string Translate(TranslateExtension extension)
        {
            // ProvideValue is given a null service provider, and its result is cast to string.
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }
    }
}
