/*
 * Converts any bound value to its text in upper case, or in lower case when IsInverted is set,
 * using invariant culture rules.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CloudConnector.Controls.Converters
{
    public class CapitalizeConverter : IValueConverter
    {
        public bool IsInverted { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes an empty string rather than null.
            if (value == null) return String.Empty;

            if (IsInverted)
                return value.ToString().ToLowerInvariant();

            return value.ToString().ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works one way only; a two-way binding through this converter throws here.
            throw new NotImplementedException();
        }
    }
}
