/*
 * Builds the cover page's layout in code: a two-column grid of auto-height rows in a white panel,
 * with a centred Sections button below, all inside a scroll view that scrolls both ways. The
 * helpers place translated captions and bound value labels in column 0, taking styles from the
 * application resources.
 */
using System;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views {
    public partial class QuestionnaireCoverPage : Xamarin.Forms.ContentPage {
        /// <summary>
        /// Rows 0 to 22 are filled, one per caption, value, GPS row or separator.
        /// </summary>
        private const int GridRowCount = 23;

        private void InitializeComponent() {
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            this.SetBinding(TitleProperty, "PageTitle");
            BackgroundColor = FromResources<Color>("backgroundColor");
            NavigationPage.SetHasBackButton(this, false);

            var grid = new Grid { RowSpacing = 5 };
            for (int row = 0; row < GridRowCount; row++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            AddCaption(grid, 0, "Country", "Country");
            AddValue(grid, 1, "CountryName");

            AddCaption(grid, 2, "AssessmentName", "Assessment Name");
            AddValue(grid, 3, "AssessmentName");

            AddCaption(grid, 4, "Description", "Description");
            var descriptionLabel = AddValue(grid, 5, "Description");
            Grid.SetColumnSpan(descriptionLabel, 2);

            AddCaption(grid, 6, "GpsLocation", "GPS Location");
            var getLocationButton = new Button { Text = Translate("Get", "Get") };
            getLocationButton.Clicked += Button_Clicked;
            var gpsLocationLabel = new Label {
                Style = FromResources<Style>("bigLabel"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            gpsLocationLabel.SetBinding(Label.TextProperty, "GpsLocationText");
            var gpsLocationRow = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 20),
                Children = { getLocationButton, gpsLocationLabel }
            };
            Grid.SetRow(gpsLocationRow, 7);
            Grid.SetColumn(gpsLocationRow, 0);
            Grid.SetColumnSpan(gpsLocationRow, 2);
            grid.Children.Add(gpsLocationRow);

            var separator = new BoxView { Style = FromResources<Style>("boxView") };
            Grid.SetRow(separator, 8);
            Grid.SetColumn(separator, 0);
            Grid.SetColumnSpan(separator, 2);
            grid.Children.Add(separator);

            AddCaption(grid, 9, "Status", "Status");
            AddValue(grid, 10, "StatusName");

            AddCaption(grid, 11, "ModificationDate", "Last Modified");
            AddValue(grid, 12, "ModificationDate", "{0:dd/MM/yyyy}");

            AddCaption(grid, 13, "CreatedOn", "Created On");
            AddValue(grid, 14, "CreationDate", "{0:dd/MM/yyyy}");

            AddCaption(grid, 15, "Source", "Source");
            AddValue(grid, 16, "Source");

            AddCaption(grid, 17, "CreatedBy", "Created By");
            AddValue(grid, 18, "CreatedBy");

            AddCaption(grid, 19, "TechnicalId", "Technical ID");
            var technicalIdLabel = AddValue(grid, 20, "TechnicalId");
            technicalIdLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            technicalIdLabel.Margin = new Thickness(0);
            Grid.SetColumnSpan(technicalIdLabel, 2);

            AddCaption(grid, 21, "Version", "Version");
            var versionLabel = AddValue(grid, 22, "Version");
            versionLabel.Margin = new Thickness(0);
            Grid.SetColumnSpan(versionLabel, 2);

            var detailsLayout = new StackLayout {
                BackgroundColor = Color.White,
                Padding = new Thickness(30, 32, 20, 60),
                Margin = new Thickness(10, 32, 0, 0),
                Spacing = 0,
                Children = { grid }
            };

            var sectionListButton = new Button {
                Text = Translate("SectionList", "Sections"),
                WidthRequest = 160
            };
            sectionListButton.SetBinding(Button.CommandProperty, "GoToSectionList");

            var buttonLayout = new StackLayout {
                Style = FromResources<Style>("stackLayoutStyle"),
                HorizontalOptions = LayoutOptions.Center,
                Children = { sectionListButton }
            };

            var mainLayout = new StackLayout {
                Style = FromResources<Style>("stackLayoutStyle"),
                Children = { detailsLayout, buttonLayout }
            };

            Content = new ScrollView {
                Orientation = ScrollOrientation.Both,
                Content = mainLayout
            };
        }

        private static Label AddCaption(Grid grid, int row, string resourceId, string defaultText) {
            var label = new Label {
                Style = FromResources<Style>("normalLabel"),
                Text = Translate(resourceId, defaultText),
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);
            return label;
        }

        private static Label AddValue(Grid grid, int row, string path, string stringFormat = null) {
            var label = new Label {
                Style = FromResources<Style>("bigLabel"),
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 20)
            };
            // A null format shows the bound value as is.
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);
            return label;
        }

        private static string Translate(string resourceId, string defaultText) {
            var extension = new TranslateExtension { ResourceID = resourceId, Default = defaultText };
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }

        private static T FromResources<T>(string key) {
            // A missing key or a resource of another type makes this throw.
            return (T)Application.Current.Resources[key];
        }
    }
}
