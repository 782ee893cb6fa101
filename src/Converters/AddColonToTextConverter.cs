/*
 * One-way binding converter that shows a value followed by a colon; a null value yields a lone
 * colon, and converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorraTra.Converters
{
    public class AddColonToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value + ":";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
