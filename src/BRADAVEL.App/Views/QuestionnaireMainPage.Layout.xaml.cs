/*
 * Builds the questionnaire page's side menu in code and installs it as the Master of a
 * master-detail page whose view model Prism wires up automatically. Menu rows are horizontal
 * stacks whose tap recognizers bind to view model commands. Some rows pass a command name as
 * parameter to a shared NavigateCommand. Sections come from a repeater bound to SectionList. The
 * rows sit in a scrolling panel inside a NavigationPage. Styles and colors are read from
 * application resources, which must hold every key used here.
 */
using Prism.Mvvm;
using BRADAVEL.App.Controls;
using BRADAVEL.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlFilePath("Views/QuestionnaireMainPage.xaml")]
    public partial class QuestionnaireMainPage : MasterDetailPage
    {
        public StackLayout assessmentBtn;
        public QuestionnaireMainPage ThePage;
        public Label sectionBellows;
        public RepeaterView btnGroup;

        private void InitializeComponent()
        {
            ThePage = this;
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            BackgroundColor = Color.WhiteSmoke;
            this.SetBinding(Page.TitleProperty, "PageTitle");

            var selectedConverter = new SelectedSectionConverter();

            var homeRow = CreateMenuRow("NavigateCommand", "CloseQuestionnaireCommand");
            homeRow.Children.Add(CreateIconLabel(FontAwesome.FAHome));
            homeRow.Children.Add(CreateTextLabel(Translate("Home", "Home"), new Thickness(0, 10, 0, 0), 60));

            var assessmentHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20)
            };
            assessmentHeader.Children.Add(new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = { new RowDefinition() }
            });
            var fileIcon = new Label { Text = FontAwesome.FAFile, Style = AppResource<Style>("assessmentNameSideMenuLabelIcon") };
            Grid.SetColumn(fileIcon, 0);
            assessmentHeader.Children.Add(fileIcon);
            var assessmentName = new Label { Style = AppResource<Style>("assessmentNameSideMenuLabelText") };
            assessmentName.SetBinding(Label.TextProperty, "AssessmentName");
            Grid.SetColumn(assessmentName, 1);
            assessmentHeader.Children.Add(assessmentName);
            var trailingIcon = new Label { Text = "", Style = AppResource<Style>("assessmentNameSideMenuLabelIcon") };
            Grid.SetColumn(trailingIcon, 2);
            assessmentHeader.Children.Add(trailingIcon);

            var coverRow = CreateMenuRow("NavigateCommand", "GotoCoverPageCommand");
            coverRow.Margin = new Thickness(0);
            var coverIcon = CreateIconLabel(null);
            coverIcon.SetBinding(Label.TextProperty, new Binding("IsCoverPageSelected", converter: selectedConverter));
            coverRow.Children.Add(coverIcon);
            coverRow.Children.Add(CreateTextLabel(Translate("CoverPage", "Cover Page"), new Thickness(0, 10, 0, 0), 50));

            var contentsRow = CreateMenuRow("NavigateCommand", "GotoSectionListPageCommand");
            contentsRow.Margin = new Thickness(0);
            var contentsIcon = CreateIconLabel(null);
            contentsIcon.SetBinding(Label.TextProperty, new Binding("IsSectionsPageSelected", converter: selectedConverter));
            contentsRow.Children.Add(contentsIcon);
            contentsRow.Children.Add(CreateTextLabel(Translate("Contents", "Contents"), new Thickness(0, 10, 0, 0), 50));

            assessmentBtn = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = AppResource<Color>("darkBackgroundColor")
            };
            var sectionsIcon = CreateIconLabel(FontAwesome.FAListUl);
            sectionsIcon.VerticalTextAlignment = TextAlignment.Center;
            sectionsIcon.VerticalOptions = LayoutOptions.Center;
            assessmentBtn.Children.Add(sectionsIcon);
            assessmentBtn.Children.Add(new Label
            {
                Text = Translate("SectionList", "Sections"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0),
                Style = AppResource<Style>("menuActionLabelText"),
                VerticalOptions = LayoutOptions.Center
            });
            sectionBellows = CreateIconLabel(FontAwesome.FAChevronDown);
            sectionBellows.HorizontalOptions = LayoutOptions.CenterAndExpand;
            sectionBellows.Margin = new Thickness(0, 10, 0, 0);
            assessmentBtn.Children.Add(sectionBellows);

            btnGroup = new RepeaterView();
            btnGroup.SetBinding(RepeaterView.ItemsSourceProperty, "SectionList");
            btnGroup.SetValue(RepeaterView.ItemTemplateProperty, new DataTemplate(CreateSectionItemView));

            var dashboardRow = CreateMenuRow("GoToDashBoardCommand", null);
            dashboardRow.Margin = new Thickness(0, 10, 0, 0);
            dashboardRow.Children.Add(CreateIndentedIconLabel(FontAwesome.FABarChart));
            dashboardRow.Children.Add(CreateTextLabel(Translate("Dashboard", "Dashboard"), new Thickness(0), 50));

            var requirementsRow = CreateMenuRow("GoToRequirementsCommand", null);
            requirementsRow.SetBinding(VisualElement.IsVisibleProperty, "ShowRequirementsButton");
            requirementsRow.Margin = new Thickness(0);
            requirementsRow.Children.Add(CreateIndentedIconLabel(FontAwesome.FACrosshairs));
            requirementsRow.Children.Add(CreateTextLabel(Translate("Requirements", "Requirements"), new Thickness(0), 50));

            var attachmentsRow = CreateMenuRow("GoToAttachmentsCommand", null);
            attachmentsRow.Margin = new Thickness(0);
            attachmentsRow.Children.Add(CreateIndentedIconLabel(FontAwesome.FAPaperclip));
            attachmentsRow.Children.Add(CreateTextLabel(Translate("Attachments", "Attachments"), new Thickness(0), 50));

            var commentsRow = CreateMenuRow("GoToCommentsCommand", null);
            commentsRow.Margin = new Thickness(0);
            commentsRow.Children.Add(CreateIndentedIconLabel(FontAwesome.FAComment));
            commentsRow.Children.Add(CreateTextLabel(Translate("Comments", "Comments"), new Thickness(0), 50));

            var flagsRow = CreateMenuRow("GoToFlagsCommand", null);
            flagsRow.Margin = new Thickness(0);
            flagsRow.Children.Add(CreateIndentedIconLabel(FontAwesome.FAFlag));
            flagsRow.Children.Add(CreateTextLabel(Translate("Flags", "Flags"), new Thickness(0), 50));

            var completeRow = CreateMenuRow("CompleteQuestionnaireCommand", null);
            completeRow.Margin = new Thickness(0);
            completeRow.Children.Add(CreateIndentedIconLabel(FontAwesome.FACheckCircle));
            var completeLabel = CreateTextLabel(null, new Thickness(0), 50);
            completeLabel.SetBinding(Label.TextProperty, "MarkCompleteText");
            completeRow.Children.Add(completeLabel);

            var menuItems = new StackLayout { BackgroundColor = AppResource<Color>("darkBackgroundColor") };
            menuItems.Children.Add(coverRow);
            menuItems.Children.Add(contentsRow);
            menuItems.Children.Add(assessmentBtn);
            menuItems.Children.Add(btnGroup);
            menuItems.Children.Add(dashboardRow);
            menuItems.Children.Add(requirementsRow);
            menuItems.Children.Add(attachmentsRow);
            menuItems.Children.Add(commentsRow);
            menuItems.Children.Add(flagsRow);
            menuItems.Children.Add(completeRow);

            var assessmentPanel = new StackLayout
            {
                Padding = new Thickness(2, 0, 0, 0),
                BackgroundColor = AppResource<Color>("mainEvmColor"),
                Spacing = 0
            };
            assessmentPanel.Children.Add(assessmentHeader);
            assessmentPanel.Children.Add(menuItems);

            var scrollContent = new StackLayout();
            scrollContent.Children.Add(homeRow);
            scrollContent.Children.Add(assessmentPanel);

            var menuLayout = new StackLayout
            {
                Padding = new Thickness(0, 20, 0, 0),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = AppResource<Color>("darkBackgroundColor")
            };
            menuLayout.Children.Add(new ScrollView { Content = scrollContent });

            var menuPage = new ContentPage
            {
                Title = "Menu",
                Resources = new ResourceDictionary { { "selectedConverter", selectedConverter } },
                Content = menuLayout
            };

            Master = new NavigationPage(menuPage)
            {
                Title = Translate("AppName", "EVM Assessor"),
                Icon = "hamburger.png",
                BackgroundColor = AppResource<Color>("darkBackgroundColor")
            };
        }

        private static StackLayout CreateMenuRow(string commandPath, object commandParameter)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            var tap = new TapGestureRecognizer();
            // The command path is resolved against the view model that the row inherits as its
            // binding context.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // When no parameter is given, such as for GoToDashBoardCommand, the command runs with
            // a null parameter.
            if (commandParameter != null)
            {
                tap.CommandParameter = commandParameter;
            }
            row.GestureRecognizers.Add(tap);
            return row;
        }

        private static Label CreateIconLabel(string icon)
        {
            return new Label
            {
                Text = icon,
                Style = AppResource<Style>("menuActionLabelIcon")
            };
        }

        private static Label CreateIndentedIconLabel(string icon)
        {
            var label = CreateIconLabel(icon);
            // A left margin of 20 indents these rows below the assessment header rows.
            label.Margin = new Thickness(20, 10, 0, 10);
            return label;
        }

        private static Label CreateTextLabel(string text, Thickness margin, double height)
        {
            return new Label
            {
                Text = text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = margin,
                Style = AppResource<Style>("menuActionLabelText"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = height
            };
        }

        private static string Translate(string resourceId, string defaultText)
        {
            var extension = new TranslateExtension { ResourceID = resourceId, Default = defaultText };
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }

        private static T AppResource<T>(string key)
        {
            // The cast throws when the stored resource is not a T, so a wrong key type fails while
            // the page is being built.
            return (T)Application.Current.Resources[key];
        }
    }
}
