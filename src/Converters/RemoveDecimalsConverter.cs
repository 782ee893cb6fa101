/*
 * Binding converter that formats a numeric value as a decimal without trailing zeros, using the
 * binding's culture or else the current one; null becomes an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorraTra.Converters
{
    public class RemoveDecimalsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // At most five decimals are kept: 12.500 shows as 12.5, and 3.0000001 rounds to 3; a
            // value Convert.ToDecimal cannot read throws.
            return System.Convert.ToDecimal(value).ToString("0.#####", culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
