/*
 * A button that works as a checkbox or a radio button. A click sets Checked. A change to Checked,
 * CheckedImage or UnCheckedImage sets the button's ImageSource from the current Checked value.
 * Checked binds two-way, so a view model can read it and also set it from code, which updates the
 * image without a click.
 */
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    /// <summary>
    /// A button that flips Checked on each click and shows CheckedImage or UnCheckedImage to
    /// match. With SingleSelect (a radio button) a click only checks it.
    /// </summary>
    public class ToggleButton : Button
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay, null, OnImageChanged);

        public static readonly BindableProperty SingleSelectProperty =
            BindableProperty.Create(nameof(SingleSelect), typeof(bool), typeof(ToggleButton), false);

        public static readonly BindableProperty CheckedImageProperty =
            BindableProperty.Create(nameof(CheckedImage), typeof(ImageSource), typeof(ToggleButton), null, BindingMode.OneWay, null, OnImageChanged);

        public static readonly BindableProperty UnCheckedImageProperty =
            BindableProperty.Create(nameof(UnCheckedImage), typeof(ImageSource), typeof(ToggleButton), null, BindingMode.OneWay, null, OnImageChanged);

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public bool SingleSelect
        {
            get => (bool)GetValue(SingleSelectProperty);
            set => SetValue(SingleSelectProperty, value);
        }

        public ImageSource CheckedImage
        {
            get => (ImageSource)GetValue(CheckedImageProperty);
            set => SetValue(CheckedImageProperty, value);
        }

        public ImageSource UnCheckedImage
        {
            get => (ImageSource)GetValue(UnCheckedImageProperty);
            set => SetValue(UnCheckedImageProperty, value);
        }

        public ToggleButton()
        {
            BackgroundColor = Color.Transparent;
            BorderWidth = 0;
            // Without SingleSelect, false becomes true and true becomes false. With SingleSelect,
            // the result is always true, so only code or a binding can uncheck it.
            Clicked += (sender, e) => Checked = SingleSelect || !Checked;
        }

        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (ToggleButton)bindable;
            // All three properties share this handler because the image depends on all three. A
            // null image for the current state leaves the button without one.
            button.ImageSource = button.Checked ? button.CheckedImage : button.UnCheckedImage;
        }
    }
}
