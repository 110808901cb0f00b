/*
 * Builds a tappable button from a text label and an icon label side by side in a horizontal stack.
 * The stack sits inside an inner frame that carries the button colour, and that frame sits inside
 * an outer frame whose padding shows as a border. The constructor builds this tree once, and each
 * bindable property then forwards its value to the matching inner element through its
 * property-changed callback. Callbacks fire only when a value changes from the current one, so
 * defaults are never pushed, and the labels keep their constructor settings until a property
 * receives a different value. Taps reach Command through the TapGestureRecognizer on the inner
 * frame.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    public class IconButton : ContentView
    {
        /// <summary>
        /// Setting an icon also forces the icon label's font to FontAwesomeSolid, and FontFamily
        /// sets that same label's font. Whichever of the two changes last wins: setting FontFamily
        /// then FAIcon leaves the icon in FontAwesomeSolid, while the reverse order gives it
        /// FontFamily's font.
        /// </summary>
        public static readonly BindableProperty FAIconProperty = BindableProperty.Create(nameof(FAIcon), typeof(string), typeof(IconButton),
            default(string), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._iconLabel.Text = (string)nv; control._iconLabel.FontFamily = "FontAwesomeSolid";
            });

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(IconButton),
            default(string), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._textLabel.Text = (string)nv;
            });

        /// <summary>
        /// One value colours both labels, so the icon and the text share a colour.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor),
            typeof(Color), typeof(IconButton), default(Color), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._textLabel.TextColor = (Color)nv; control._iconLabel.TextColor = (Color)nv;
            });

        /// <summary>
        /// Applied to both labels. The default 0 is never pushed, so the labels keep their own
        /// default size until a different size is set.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize), typeof(double), typeof(IconButton), default(double), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._textLabel.FontSize = (double)nv; control._iconLabel.FontSize = (double)nv;
            });

        /// <summary>
        /// Applies to both labels, which replaces the FontAwesomeSolid font that FAIcon put on the
        /// icon label.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            nameof(FontFamily), typeof(string), typeof(IconButton), default(string), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._textLabel.FontFamily = (string)nv; control._iconLabel.FontFamily = (string)nv;
            });

        /// <summary>
        /// Rebuilds the stack: true gives icon then text, false gives text then icon. IconPosition
        /// rebuilds the same stack, so whichever of the two changes last decides the order.
        /// </summary>
        public static readonly BindableProperty IconLeftProperty = BindableProperty.Create(
            nameof(IconLeft), typeof(bool), typeof(IconButton), false, BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._innerLayout.Children.Clear();
                if ((bool)nv)
                {
                    control._innerLayout.Children.Add(control._iconLabel);
                    control._innerLayout.Children.Add(control._textLabel);
                }
                else
                {
                    control._innerLayout.Children.Add(control._textLabel);
                    control._innerLayout.Children.Add(control._iconLabel);
                }
            });

        /// <summary>
        /// Start puts the icon before the text and End puts it after. The default End matches the
        /// order the constructor builds, so no initial push is needed.
        /// </summary>
        public static readonly BindableProperty IconPositionProperty = BindableProperty.Create(
            nameof(IconPosition), typeof(IconPosition), typeof(IconButton), Controls.IconPosition.End, BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._innerLayout.Children.Clear();
                if ((IconPosition)nv == IconPosition.Start)
                {
                    control._innerLayout.Children.Add(control._iconLabel);
                    control._innerLayout.Children.Add(control._textLabel);
                }
                else if ((IconPosition)nv == IconPosition.End)
                {
                    control._innerLayout.Children.Add(control._textLabel);
                    control._innerLayout.Children.Add(control._iconLabel);
                }
            });

        /// <summary>
        /// The default here is Start, but the constructor centres both labels. Assigning Start
        /// therefore fires no callback and leaves the labels centred; only values that differ from
        /// Start reach them.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment),
            typeof(TextAlignment), typeof(IconButton), TextAlignment.Start, BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._textLabel.HorizontalTextAlignment = (TextAlignment)nv; control._iconLabel.HorizontalTextAlignment = (TextAlignment)nv;
            });

        /// <summary>
        /// Has the same default mismatch as the horizontal alignment: the labels start vertically
        /// centred, and assigning Start keeps them centred.
        /// </summary>
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment),
            typeof(TextAlignment), typeof(IconButton), TextAlignment.Start, BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._textLabel.VerticalTextAlignment = (TextAlignment)nv; control._iconLabel.VerticalTextAlignment = (TextAlignment)nv;
            });

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(IconButton), null, BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                // Index 0 is the TapGestureRecognizer that the constructor adds to the inner frame
                // before anything else.
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                ((TapGestureRecognizer)control._mainFrame.GestureRecognizers[0]).Command = (ICommand)nv;
            });

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(IconButton), null, BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                // Stored on the same recognizer, which passes it to Command when the button is
                // tapped.
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                ((TapGestureRecognizer)control._mainFrame.GestureRecognizers[0]).CommandParameter = nv;
            });

        /// <summary>
        /// Colours the outer frame's background. With that frame's 2-unit padding around the inner
        /// frame, this appears as a 2-unit ring of BorderColor around the button body.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor),
            typeof(Color), typeof(IconButton), default(Color), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._borderFrame.BackgroundColor = (Color)nv;
            });

        /// <summary>
        /// Fills the inner frame, which is the button body inside the border ring.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(nameof(ButtonColor),
            typeof(Color), typeof(IconButton), default(Color), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._mainFrame.BackgroundColor = (Color)nv;
            });

        /// <summary>
        /// Sets the space between the inner frame and the label stack. The default of zero matches
        /// the constructor's Padding = 0.
        /// </summary>
        public static readonly BindableProperty InnerPaddingProperty = BindableProperty.Create(nameof(InnerPadding),
            typeof(Thickness), typeof(IconButton), default(Thickness), BindingMode.OneWay, null, (BindableObject o, object ov, object nv) =>
            {
                var control = (IconButton)o;
                if (!control._isInitialized) { return; }
                control._mainFrame.Padding = (Thickness)nv;
            });
        public string FAIcon { get => (string)GetValue(FAIconProperty); set { SetValue(FAIconProperty, value); } }
        public string Text { get => (string)GetValue(TextProperty); set { SetValue(TextProperty, value); } }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set { SetValue(FontFamilyProperty, value); } }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set { SetValue(FontSizeProperty, value); } }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set { SetValue(TextColorProperty, value); } }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set { SetValue(BorderColorProperty, value); } }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set { SetValue(HorizontalTextAlignmentProperty, value); } }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set { SetValue(VerticalTextAlignmentProperty, value); } }
        public IconPosition IconPosition { get => (IconPosition)GetValue(IconPositionProperty); set { SetValue(IconPositionProperty, value); } }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set { SetValue(CommandProperty, value); } }
        public Object CommandParameter { get => GetValue(CommandParameterProperty); set { SetValue(CommandParameterProperty, value); } }
        public Thickness InnerPadding { get => (Thickness)GetValue(InnerPaddingProperty); set { SetValue(InnerPaddingProperty, value); } }
        public Color ButtonColor { get => (Color)GetValue(ButtonColorProperty); set { SetValue(ButtonColorProperty, value); } }
        public bool IconLeft { get => (bool)GetValue(IconLeftProperty); set { SetValue(IconLeftProperty, value); } }

        private readonly Frame _mainFrame;
        private readonly Frame _borderFrame;
        private readonly Label _textLabel;
        private readonly Label _iconLabel;
        private readonly StackLayout _innerLayout;

        /// <summary>
        /// Becomes true only at the end of the constructor. Every callback checks it, so none
        /// touches the fields before they are assigned.
        /// </summary>
        private readonly bool _isInitialized;

        public IconButton()
        {
            BackgroundColor = Color.Transparent;

            // The outer frame's background is visible only within its 2-unit padding, and that
            // strip forms the border.
            _borderFrame = new Frame
            {
                Padding = 2,
                CornerRadius = 5.0f,
                BorderColor = Color.Transparent,
                HasShadow = false
            };

            // Fills the outer frame and carries ButtonColor, InnerPadding and the tap recognizer.
            _mainFrame = new Frame
            {
                Padding = 0,
                CornerRadius = 5.0f,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HasShadow = false
            };

            // This must stay the first recognizer, because the Command and CommandParameter
            // callbacks fetch it by index 0.
            _mainFrame.GestureRecognizers.Add(new TapGestureRecognizer());

            _innerLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            _textLabel = new Label { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center, HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center };
            _iconLabel = new Label { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center, HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center };

            _innerLayout.Children.Add(_textLabel);
            _innerLayout.Children.Add(_iconLabel);

            _mainFrame.Content = _innerLayout;
            _borderFrame.Content = _mainFrame;

            // The nesting is outer frame, then inner frame, then stack, then labels.
            Content = _borderFrame;
            RaiseChild(_mainFrame);

            _isInitialized = true;
        }
    }
}
