/*
 * Draws a five-segment progress bar as a row of colored boxes, optionally followed by one text
 * label, using only standard views. Every bindable property sends its change callback to one
 * rebuild method. That method discards the previous layout and builds a fresh StackLayout from the
 * current property values, so the control keeps no state beyond those properties. The number of
 * filled segments is derived from Percentage, read on a 0–100 scale.
 */
using System;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls {
    public class StripedProgressBar : ContentView {        
        /// <summary>
        /// Every bindable property here follows the same pattern: a TwoWay default binding mode and
        /// a change callback that rebuilds the whole bar, so any property change recreates all
        /// child views.
        /// </summary>
        public static readonly BindableProperty ActiveColorProperty = BindableProperty.Create(nameof(ActiveColor), typeof(Color),
            typeof(StripedProgressBar), Color.Accent, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });
        
        public Color ActiveColor {
            get => (Color)GetValue(ActiveColorProperty);
            set => SetValue(ActiveColorProperty, value);
        }
        
        public static readonly BindableProperty InactiveColorProperty = BindableProperty.Create(nameof(InactiveColor), typeof(Color),
            typeof(StripedProgressBar), Color.DarkGray, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });

        public Color InactiveColor {
            get => (Color)GetValue(InactiveColorProperty);
            set => SetValue(InactiveColorProperty, value);
        }

        /// <summary>
        /// Used as the StackLayout spacing, so this gap also separates the last segment from the
        /// label when one is shown.
        /// </summary>
        public static readonly BindableProperty BarSpacingProperty = BindableProperty.Create(nameof(BarSpacing), typeof(double),
            typeof(StripedProgressBar), 5d, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });

        public double BarSpacing {
            get => (double)GetValue(BarSpacingProperty);
            set => SetValue(BarSpacingProperty, value);
        }

        /// <summary>
        /// Read on a 0–100 scale. Values above 100 still fill only the five segments, and values at
        /// or below 10 fill none, because of the rounding in the rebuild.
        /// </summary>
        public static readonly BindableProperty PercentageProperty = BindableProperty.Create(nameof(Percentage), typeof(double),
            typeof(StripedProgressBar), 0d, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });
        
        public double Percentage {
            get => (double)GetValue(PercentageProperty);
            set => SetValue(PercentageProperty, value);
        }

        /// <summary>
        /// When true, the percentage text is shown and Label is ignored, even if it is set.
        /// </summary>
        public static readonly BindableProperty ShowPercentageProperty = BindableProperty.Create(nameof(ShowPercentage), typeof(bool),
            typeof(StripedProgressBar), true, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });
        
        public bool ShowPercentage {
            get => (bool)GetValue(ShowPercentageProperty);
            set => SetValue(ShowPercentageProperty, value);
        }
        
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color),
            typeof(StripedProgressBar), Color.Black, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });
        
        public Color TextColor {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
        
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double),
            typeof(StripedProgressBar), 12d, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });
        
        public double FontSize {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
        
        /// <summary>
        /// BarWidth and BarHeight are size requests for each of the five boxes, not for the bar as
        /// a whole.
        /// </summary>
        public static readonly BindableProperty BarWidthProperty = BindableProperty.Create(nameof(BarWidth), typeof(double),
            typeof(StripedProgressBar), 5d, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });
        
        public double BarWidth {
            get => (double)GetValue(BarWidthProperty);
            set => SetValue(BarWidthProperty, value);
        }
        
        public static readonly BindableProperty BarHeightProperty = BindableProperty.Create(nameof(BarHeight), typeof(double),
            typeof(StripedProgressBar), 15d, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });
        
        public double BarHeight {
            get => (double)GetValue(BarHeightProperty);
            set => SetValue(BarHeightProperty, value);
        }

        /// <summary>
        /// Shown only when ShowPercentage is false and the text is not null, empty or whitespace.
        /// Because ShowPercentage defaults to true, the text stays hidden until ShowPercentage is
        /// turned off.
        /// </summary>
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string),
            typeof(StripedProgressBar), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as StripedProgressBar).UpdateVisualElement();
            });

        public string Label {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public StripedProgressBar() {
            UpdateVisualElement();
        }

        /// <summary>
        /// Each call builds a new StackLayout and replaces Content, so setting several properties
        /// in a row rebuilds the bar once per property. Property-changed callbacks fire only when a
        /// value actually changes, so the constructor draws the initial layout from the default
        /// values.
        /// </summary>
        private void UpdateVisualElement() {
            var stackLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = BarSpacing
            };

            // Maps the percentage to a count of filled segments out of five. Math.Round defaults
            // to banker's rounding, so halves go to the even number: 47 gives 2.35 → 2, 50 gives
            // 2.5 → 2, 70 gives 3.5 → 4, and 10 gives 0.5 → 0.
            var multipliedProgress = Math.Round((double)(5 * Percentage) / 100);

            for (var index = 1; index <= 5; index++) {
                // Segments fill left to right. Because index starts at 1, a count of 3 colors the
                // first three boxes with ActiveColor and the last two with InactiveColor.
                var fillColor = multipliedProgress > 0 && index <= multipliedProgress ? ActiveColor : InactiveColor;

                var rectangle = new BoxView {
                    HeightRequest = BarHeight,
                    WidthRequest = BarWidth,
                    BackgroundColor = fillColor
                };

                stackLayout.Children.Add(rectangle);
            }

            // At most one label follows the segments. It holds either the percentage with no
            // decimals (47.6 shows as "48 %") or, failing that, the custom Label text. TextColor
            // and FontSize apply to whichever one is shown.
            if (ShowPercentage) {
                var label = new Label {
                    Text = $"{Percentage:N0} %",
                    TextColor = TextColor,
                    FontSize = FontSize,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(2, 0, 0, 0)
                };

                stackLayout.Children.Add(label);
            } else if (!String.IsNullOrWhiteSpace(this.Label)) {
                var label = new Label {
                    Text = this.Label,
                    TextColor = TextColor,
                    FontSize = FontSize,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(2, 0, 0, 0)
                };

                stackLayout.Children.Add(label);
            }

            // Assigning Content swaps the whole visual tree in one step; the previous StackLayout
            // and its boxes are dropped.
            this.Content = stackLayout;
        }
    }
}
