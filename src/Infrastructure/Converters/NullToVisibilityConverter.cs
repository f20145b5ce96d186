/*
 * One-way binding converter that collapses an element while the bound value is null and shows it
 * for any other value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RENVENIA.Infrastructure.Converters
{
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is null ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Binding back from the target is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
