/*
 * Binding converter that puts each slash-separated part of a string on its own line; values that
 * are not strings pass through unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DorraTra.Converters
{
    public class SlashToLineBreakConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                // "A / B" becomes A and B on two lines with the spaces trimmed; a string without a
                // slash just comes back trimmed.
                return string.Join(Environment.NewLine, text.Split('/').Select(s => s.Trim()));
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
