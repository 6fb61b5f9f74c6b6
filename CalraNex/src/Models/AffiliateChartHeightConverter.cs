/*
 * Binding converter that turns an item count into a height of 40 per item with a floor of 300. For
 * example, 5 gives 300 and 12 gives 480. Any non-int value gives 300.
 */
using System.Globalization;

namespace CalraNex.Models;

public class AffiliateChartHeightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is int count)
            return Math.Max(300, count * 40);
        return 300;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // ConvertBack throws, so this converter only works in one-way bindings.
        throw new NotImplementedException();
    }
}
