/*
 * Maps a priority string to an opaque title colour. It uses the same RGB values as the body tint
 * converter but with full alpha.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Converters
{
    public class PriorityToTitleBackgroundConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is string priority)
            {
                // The match ignores case. High, medium and low give solid colours, while normal
                // and unknown text give transparent, so no title fill shows; non-string values get
                // transparent from the final return.
                return priority.ToLower() switch
                {
                    "high" => Color.FromRgb(0.9372549019607843, 0.26666666666666666, 0.26666666666666666), // #EF4444
                    "medium" => Color.FromRgb(0.9764705882352941, 0.45098039215686275, 0.08627450980392157), // #F97316
                    "low" => Color.FromRgb(0.9803921568627451, 0.8, 0.08235294117647059), // #FACC15
                    "normal" => Colors.Transparent,
                    _ => Colors.Transparent
                };
            }
            return Colors.Transparent;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
