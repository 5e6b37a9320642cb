using System;
using System.Windows;
using System.Windows.Data;

namespace CloudConnector.Controls.Converters
{
    /// <summary>
    /// A converter that converts a bool to visibility and vice versa.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class VisibilityConverter : IValueConverter
    {
        public bool IsInverted { get; set; }

        public bool IsCollapsing { get; set; }

        /// <summary>
        /// Returns the correct instance of the visibility enumeration dependent on the collapse mode.
        /// </summary>
        private Visibility NotVisible
        {
            get { return IsCollapsing ? Visibility.Collapsed : Visibility.Hidden; }
        }

        #region IValueConverter implementation
        /// <summary>
        /// Converts a nullable bool to a visibility enumeration.
        /// </summary>
        /// <param name="value">Nullable bool to be converted, in this case, value is true, visible is returned, otherwise
        /// NotVisible is returned.</param>
        /// <param name="targetType">This parameter is not used and should be null.</param>
        /// <param name="parameter">This parameter is not used and should be null.</param>
        /// <param name="culture">This parameter is not used and should be null.</param>
        /// <returns>Visibility enumeration. Noteworthy is that it accounts inverting as well as visibility/collapse.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? isVisible = (bool?) value;
            if ((isVisible.HasValue && isVisible.Value && !IsInverted) || ((!isVisible.HasValue || !isVisible.Value) && IsInverted))
                return Visibility.Visible;

            return NotVisible;
        }

        /// <summary>
        /// Converts a visibility enumeration to a nullable bool.
        /// </summary>
        /// <param name="value">Visibility value.</param>
        /// <param name="targetType">This parameter is not used and should be null.</param>
        /// <param name="parameter">This parameter is not used and should be null.</param>
        /// <param name="culture">This parameter is not used and should be null.</param>
        /// <returns>A nullable bool, true if visible, false if not dependent on the inverted state.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Enum.IsDefined(typeof(Visibility), value) && (Visibility)value == Visibility.Visible)
            {
                return !IsInverted;
            }
            else
            {
                return IsInverted;
            }
        }

        #endregion
    }
}
