using System.Globalization;

namespace CalraNex.Models;

/// <summary>
/// Converts a string value to its first four characters.
/// Returns the original string if it has four or fewer characters,
/// or an empty string if the value is null or empty.
/// </summary>
public class FirstFourConverter : IValueConverter
{
    public object Convert(object value, Type targetType,
                          object parameter, CultureInfo culture)
    {
        // A null, non-string or empty value returns an empty string rather than null.
        if (value is not string str || string.IsNullOrEmpty(str))
            return string.Empty;

        // Keeps at most four characters, so "Saturday" becomes "Satu".
        return str.Length <= 4 ? str : str[..4];
    }

    public object ConvertBack(object value, Type targetType,
                              object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
