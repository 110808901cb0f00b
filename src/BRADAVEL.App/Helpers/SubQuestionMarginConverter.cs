/*
 * Maps a bound flag to a row margin for one-way bindings: a 40-unit left inset for a true value,
 * and zero on every side otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Indents a sub-question (IsSubQuestion true) under its parent question.
    /// </summary>
    public class SubQuestionMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The pattern matches only a boxed true, so null, false or a value that is not a bool
            // all give no inset.
            return value is true ? new Thickness(40, 0, 0, 0) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
