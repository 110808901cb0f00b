/*
 * Maps a bound boolean to a footer button colour: true gives the teal colour, and false, null or
 * any non-boolean value gives the grey one.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BRADAVEL.App
{
    public class FooterButtonColorConverter : IValueConverter
    {
        public bool HasItems { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a bool, or is null, becomes false here, so it falls through to
            // the grey colour.
            if (value as bool? ?? false)
            {
                return Color.FromHex("#59C6B9");
            }
            else
            {
                return Color.FromHex("#a7aaae");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; a two-way binding would throw here.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Picks the same two colours from the HasItems property instead of the bound value.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (HasItems)
            {
                return Color.FromHex("#59C6B9");
            }
            else
            {
                return Color.FromHex("#a7aaae");
            }
        }
    }
}
