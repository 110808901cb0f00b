using System;
using System.Globalization;
using Xamarin.Forms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Background of a list row: the active colour when the item is selected, white otherwise.
    /// </summary>
    public class SelectedItemColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Color.FromHex("#59C6B9") : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
