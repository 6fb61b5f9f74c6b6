using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Converters
{
    /// <summary>
    /// Alternates row colours by the item's position in the layout's ItemsSource; the settable
    /// colour properties allow per-use overrides in XAML.
    /// </summary>
    public class RowColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            int index = 0;

            // Parameter is the root VerticalStackLayout
            if (parameter is VerticalStackLayout root && value != null)
            {
                // IndexOf is linear per row, so a list of n rows costs about n² comparisons; a
                // value not in the list gives -1.
                if (BindableLayout.GetItemsSource(root) is System.Collections.IList ilist)
                    index = ilist.IndexOf(value);
            }

            // An index of -1 gives -1 % 2 == -1, so it counts as odd; with no list the index stays
            // 0 and counts as even.
            var isEven = index % 2 == 0;

            // Light by default; dark colours when the theme is dark
            var isDarkMode = Microsoft.Maui.Controls.Application.Current?.RequestedTheme == AppTheme.Dark;
            if (!isDarkMode)
                return isEven ? LightEvenColor : LightOddColor;

            return isEven ? DarkEvenColor : DarkOddColor;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    
        // ── Light mode colours ──────────────────────────────────────────
        public Color LightEvenColor { get; set; } = Color.FromArgb("#EFF6FF"); // Blue-50   — alternating rows
        public Color LightOddColor  { get; set; } = Color.FromArgb("#FFFFFF"); // White     — alternating rows

        // ── Dark mode colours ───────────────────────────────────────────
        public Color DarkEvenColor  { get; set; } = Color.FromArgb("#253B5C"); // Lifted dark blue — even rows
        public Color DarkOddColor   { get; set; } = Color.FromArgb("#1A2E48"); // Deep dark blue   — odd rows

    }
}
