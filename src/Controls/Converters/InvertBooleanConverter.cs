using System;
using System.Windows.Data;

namespace CloudConnector.Controls.Converters
{
    /// <summary>
    /// Converts a boolean value to another boolean value that is the exact opposite
    /// of the original one.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBooleanConverter : IValueConverter
    {

        #region IValueConverter implementation

        /// <summary>
        /// Inverts the value.
        /// </summary>
        /// <param name="value">Boolean value to be inverted.</param>
        /// <param name="targetType">The target of the invertation.</param>
        /// <param name="parameter">Parameter for the converter and not being used for this instance.</param>
        /// <param name="culture">Parameter for the converter and not being used for this instance.</param>
        /// <returns>Returns bool value that is the exact opposite of the original boolean value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        /// <summary>
        /// Inverts the value back from whence it came.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        #endregion

    }
}
