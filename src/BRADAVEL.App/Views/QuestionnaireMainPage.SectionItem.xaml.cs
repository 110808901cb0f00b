/*
 * Builds in code the view for one questionnaire section row in the page's menu. A borderless
 * frame, 60 units high, holds a horizontal row with an icon label, a title label and a striped
 * progress bar, each bound to properties of the section item that becomes its binding context.
 * Tapping the frame runs the page view model's section navigation command. Styles and colours come
 * from LookupStaticResource, which checks the page's resources before the application's.
 */
using BRADAVEL.App.Controls;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;

namespace BRADAVEL.App.Views
{
    public partial class QuestionnaireMainPage : MasterDetailPage
    {
        private View CreateSectionItemView()
        {
            var frame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HeightRequest = 60,
                HasShadow = false
            };

            var tapGesture = new TapGestureRecognizer();
            // The command lives on the page's view model, not on the section item, so the binding
            // source is the page (ThePage).
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.NavigateSectionCommand", source: ThePage));
            // The "." path passes the whole section item, which is the frame's binding context, as
            // the command parameter rather than one of its properties.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            frame.GestureRecognizers.Add(tapGesture);

            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = (Color)LookupStaticResource("darkBackgroundColor")
            };

            var iconLabel = new Label
            {
                Style = (Style)LookupStaticResource("menuActionLabelIcon"),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            iconLabel.SetBinding(Label.TextProperty, new Binding("MenuIcon"));
            row.Children.Add(iconLabel);

            var titleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0),
                Style = (Style)LookupStaticResource("menuActionLabelText"),
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("CodeTitle"));
            row.Children.Add(titleLabel);

            var progressBar = new StripedProgressBar
            {
                ActiveColor = (Color)LookupStaticResource("mainEvmColor")
            };
            progressBar.SetValue(StripedProgressBar.InactiveColorProperty, Color.FromRgb(227, 227, 229));
            progressBar.SetValue(StripedProgressBar.BarSpacingProperty, 2d);
            progressBar.TextColor = (Color)LookupStaticResource("mainEvmColor");
            // TwoWay lets a Percentage value set on the bar flow back into the item's
            // CompletionPercentage. The other bindings only read from the item.
            progressBar.SetBinding(StripedProgressBar.PercentageProperty, new Binding("CompletionPercentage", BindingMode.TwoWay));
            progressBar.HorizontalOptions = LayoutOptions.End;
            progressBar.VerticalOptions = LayoutOptions.Center;
            progressBar.SetValue(StripedProgressBar.ShowPercentageProperty, true);
            progressBar.SetValue(StripedProgressBar.BarWidthProperty, 5d);
            progressBar.SetValue(StripedProgressBar.BarHeightProperty, 5d);
            progressBar.SetValue(StripedProgressBar.FontSizeProperty, 12d);
            progressBar.Margin = new Thickness(0, 10, 10, 0);
            // Sections whose IsApplicable is false show just the icon and title, with no progress
            // bar.
            progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsApplicable"));
            row.Children.Add(progressBar);

            frame.Content = row;
            return frame;
        }

        /// <summary>
        /// Page-level resources win over application-level ones with the same key. A null
        /// dictionary at either level is skipped, and the result is null when no level has the key.
        /// </summary>
        private object LookupStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
