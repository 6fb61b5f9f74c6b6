/*
 * Maps any priority value to a solid colour, and falls back to gray when the value is null or not
 * recognised.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Converters
{
    public class PriorityToColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Any object is accepted, because ToString then ToLower makes the match ignore case. A
            // null value gives a null string that drops to gray. Here "critical" and "normal" have
            // colours and "medium" does not.
            return value?.ToString()?.ToLower() switch
            {
                // Tailwind palette
                "critical" => Color.FromArgb("#EF4444"), // Stronger Red (red-500)
                "high" => Color.FromArgb("#F97316"), // Vibrant Orange (orange-500)
                "normal" => Color.FromArgb("#22C55E"), // Fresh Green (green-500)
                "low" => Color.FromArgb("#EAB308"), // Strong Yellow (yellow-500)
                _ => Color.FromArgb("#6B7280")           // Neutral Gray (gray-500)
            };
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
