/*
 * Collapses an element whose bound opacity is exactly 0.0 and shows it for any other value,
 * including small values such as 0.01. The value must be a boxed double, and conversion is one way
 * only.
 */
using System;
using System.Windows;
using System.Windows.Data;


namespace ixvevo.SmartCenter.Controls {


    public class OpacityToVisibilityConverter : IValueConverter {

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            double val = (double)value;
            Visibility returnvalue;

            if (val == 0.0) { returnvalue = Visibility.Collapsed; } else { returnvalue = Visibility.Visible; }

            return returnvalue;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
