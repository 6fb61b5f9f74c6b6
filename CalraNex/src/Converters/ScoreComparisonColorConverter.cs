/*
 * Colours a result from two bound integer scores, home first and away second. Home leading gives
 * green, trailing gives red, and level gives blue.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Converters
{
    public class ScoreComparisonColorConverter : IMultiValueConverter
    {
        // Tailwind green-600 / red-600 for Win/Lose; blue-600 for Draw
        private static readonly Color Win = Color.FromArgb("#16A34A");
        private static readonly Color Lose = Color.FromArgb("#DC2626");
        private static readonly Color Draw = Color.FromArgb("#1D4ED8");

        public object Convert(object[]? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Both values must be boxed ints. Null, fewer than two values or another numeric type
            // falls through to Draw. For example, 2 and 1 gives Win.
            if (values != null && values.Length >= 2
                && values[0] is int home && values[1] is int away)
            {
                return home > away ? Win : home < away ? Lose : Draw;
            }
            return Draw;
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
