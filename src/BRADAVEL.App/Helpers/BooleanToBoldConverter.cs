/*
 * Value converter that gives bold only for a boxed true. False, null and any other value give
 * plain text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// True gives bold text, anything else plain.
    /// </summary>
    public class BooleanToBoldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? FontAttributes.Bold : FontAttributes.None;
        }

        /// <summary>
        /// Throws, so this converter suits one-way bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
