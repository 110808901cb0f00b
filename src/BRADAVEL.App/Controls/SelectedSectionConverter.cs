using System;
using System.Globalization;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    /// <summary>
    /// Side menu marker: a filled circle for the selected entry, an outline for the others.
    /// </summary>
    public class SelectedSectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? FontAwesome.FACircle : FontAwesome.FACircleO;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
