/*
 * Binding converter that negates a boolean in both directions, so one flag can drive the opposite
 * property. Non-boolean values, null included, pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RENVENIA.Infrastructure.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b ? !b : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b ? !b : value;
    }
}
