/*
 * Maps a bound AlertType to Visible when it equals the AlertType given as ConverterParameter,
 * otherwise Collapsed. Both must be AlertType values or the casts throw, and conversion is one way
 * only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace ixvevo.SmartCenter.Controls {


    public class AlertTypeVisibilityConverter : IValueConverter {


        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
            AlertType param = (AlertType)parameter;
            AlertType val = (AlertType)value;
            Visibility returnvalue = (val == param) ? Visibility.Visible : Visibility.Collapsed;
            return returnvalue;
        }


        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
            return null;
        }
    }
}
