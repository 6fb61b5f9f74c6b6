/*
 * Value converter that yields true only for a non-empty string; null and any non-string value
 * yield false. ConvertBack throws.
 */
using System.Globalization;

namespace CalraNex.Models
{
    public class StringIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
