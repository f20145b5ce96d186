/*
 * WPF binding converter that shows an element only when the bound value is the boolean true and
 * collapses it otherwise. ConvertBack maps Visible back to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RENVENIA.Infrastructure.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null, a string or false all collapse the element.
            return value is true ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility v && v == Visibility.Visible;
        }
    }
}
