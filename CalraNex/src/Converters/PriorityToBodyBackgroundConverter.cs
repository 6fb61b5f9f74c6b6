/*
 * Maps a priority string to a faint body tint. High, medium and low use their colours at 10%
 * alpha, and everything else is transparent.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Converters
{
    public class PriorityToBodyBackgroundConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is string priority)
            {
                // The match ignores case through ToLower, so "HIGH" and "High" both give the high
                // tint. "normal" and unknown strings fall to transparent, the same result the
                // final return gives non-string values.
                return priority.ToLower() switch
                {
                    // ~10% opacity of each priority colour
                    "high" => Color.FromRgba(0.9372549019607843, 0.26666666666666666, 0.26666666666666666, 0.10), // #EF4444 10%
                    "medium" => Color.FromRgba(0.9764705882352941, 0.45098039215686275, 0.08627450980392157, 0.10), // #F97316 10%
                    "low" => Color.FromRgba(0.9803921568627451, 0.8, 0.08235294117647059, 0.10), // #FACC15 10%
                    "normal" => Colors.Transparent,
                    _ => Colors.Transparent
                };
            }
            return Colors.Transparent;
        }

        /// <summary>
        /// The conversion is one-way only, so binding a value back throws.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
