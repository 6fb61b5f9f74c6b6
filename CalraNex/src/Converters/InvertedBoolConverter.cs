using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CalraNex.Converters
{
    /// <summary>
    /// Negates a bool both ways; a non-bool value counts as false.
    /// </summary>
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => !(value is bool b && b);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => !(value is bool b && b);
    }
}
