/*
 * Formats a stored phone number for display and strips typed input back to digits for storage.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace RENVENIA.Infrastructure.Converters
{
    public class PhoneConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var digits = Regex.Replace(value?.ToString() ?? "", @"\D", "");

            // Anything other than exactly eleven digits is shown as it came, without formatting.
            if (digits.Length != 11)
                return value?.ToString() ?? "";

            // Example: "89161234567" becomes "8(916)123-45-67".
            return $"{digits[0]}({digits.Substring(1, 3)}){digits.Substring(4, 3)}-{digits.Substring(7, 2)}-{digits.Substring(9, 2)}";
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only digits are kept, whatever their count, so a formatted or partly typed number is
            // saved without punctuation.
            return Regex.Replace(value?.ToString() ?? "", @"\D", "");
        }
    }
}
