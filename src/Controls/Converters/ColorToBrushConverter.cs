using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CloudConnector.Controls.Converters
{
    /// <summary>
    /// Converter that converts a brush to and from a color dependent on the given input value.
    /// </summary>
    [ValueConversion(typeof (Color), typeof(SolidColorBrush))]
    public class ColorToBrushConverter : IValueConverter
    {
        #region IValueConverter implementation
        /// <summary>
        /// Converts value.
        /// </summary>
        /// <param name="value">Value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use, is not being used.</param>
        /// <param name="culture">The culture to use in the converter, is not being used.</param>
        /// <returns>A converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Treat either a color or a solidcolorbrush gracefully, else fallback to defualt
            if (value is Color)
            {
                return new SolidColorBrush((Color) value);
            }
            else if (value is SolidColorBrush)
            {
                return (value as SolidColorBrush).Color;
            }

            return new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Converts value back.
        /// </summary>
        /// <param name="value">The target binging value being produced.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use, is not being used.</param>
        /// <param name="culture">The culture to use in the converter, is not being used.</param>
        /// <returns>A converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Treat either a color or a solidcolorbrush gracefully, else fallback to defualt
            if (value is Color)
            {
                return new SolidColorBrush((Color)value);
            }
            else if (value is SolidColorBrush)
            {
                return (value as SolidColorBrush).Color;
            }

            return Colors.Transparent;
        }

        #endregion
    }
}
