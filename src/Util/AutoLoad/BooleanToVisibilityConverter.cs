/*
 * Converts booleans to Visibility for bindings, with the parameter "Collapsed" inverting the
 * mapping in both directions.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lantavik.Util.AutoLoad
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var strParameter = (string)parameter;

            // A null value is treated like true.
            if (value == null)
                return strParameter == "Collapsed" ? Visibility.Collapsed : Visibility.Visible;

            // Without the parameter, true maps to Visible and false to Collapsed; with "Collapsed"
            // it is the reverse.
            if ((bool)value)
                return strParameter == "Collapsed" ? Visibility.Collapsed : Visibility.Visible;
            else
                return strParameter == "Collapsed" ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var strParameter = (string)parameter;

            // Mirrors Convert: null or Visible gives true without the parameter and false with it.
            if (value == null || (Visibility)value == Visibility.Visible)
                return strParameter != "Collapsed";
            else
                return (strParameter == "Collapsed");
        }

        #endregion
    }
}
