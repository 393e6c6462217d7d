/*
 * Value converter that ignores its input: both Convert and ConvertBack always return null, so any
 * binding that uses it gets null in either direction.
 */
#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace IXVEVO.PelnoRex.HelloWorld
{
    #region DebugValueConverter
    public class DebugValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    #endregion
}

#pragma warning restore 1591
