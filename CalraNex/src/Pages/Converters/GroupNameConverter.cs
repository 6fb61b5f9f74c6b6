/*
 * Builds a "Club: …" caption from a value's Key property or from a plain string.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Pages.Converters;

public class GroupNameConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Reflection reads any public Key property. A string has no Key, so it reaches the next
        // check. Null, or a null Key, gives Unknown.
        var key = value?.GetType().GetProperty("Key")?.GetValue(value);
        if (key != null)
            return $"Club: {key}";
        if (value is string directName)
            return $"Club: {directName}";
        return "Club: Unknown";
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
