/*
 * Binding converter that shows a DateTime as day/month/year using the invariant culture. Any other
 * value comes back as its own string, and null as an empty string; converting back is not
 * supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorraTra.Converters
{
    public class DateTimeToDateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateTime)
            {
                return dateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
