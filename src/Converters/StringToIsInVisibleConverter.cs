/*
 * One-way binding converter that yields true when the value is null, not a string, empty or only
 * whitespace; converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorraTra.Converters
{
    public class StringToIsInVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
