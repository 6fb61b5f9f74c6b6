/*
 * Turns an integer index into a header background colour that alternates between two shades, with
 * the pair chosen by whether the app's requested theme is dark.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Converters
{
    public class IndexToColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int index)
            {
                var isDark = Microsoft.Maui.Controls.Application.Current?.RequestedTheme == AppTheme.Dark;
                // Alternate row colours for header, based on patternIndex
                if (!isDark)
                    return index % 2 == 0 ? Color.FromArgb("#3B82F6") : Color.FromArgb("#2563EB");
                // Dark theme: even gives #2D2D2D and odd gives #1E1E1E, so index 3 gives #1E1E1E.
                // A negative odd index yields -1 from %, so it also counts as odd.
                return index % 2 == 0 ? Color.FromArgb("#2D2D2D") : Color.FromArgb("#1E1E1E");
            }
            // Non-int values, null included, get one fixed colour per theme and do not alternate.
            var isDarkMode = Microsoft.Maui.Controls.Application.Current?.RequestedTheme == AppTheme.Dark;
            return isDarkMode ? Color.FromArgb("#1E1E1E") : Color.FromArgb("#2563EB");
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
