using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ixvevo.PelnoRex.UI.Model;

namespace Ixvevo.PelnoRex.UI.Controls
{
    public class CurrentFilterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
                return false;
            SmartletCategory thisFilter = (SmartletCategory) values[0];
            // Either value may be unset. values[0] is checked before its cast, so
            // thisFilter is not null at Equals below.
            if (values[1] == DependencyProperty.UnsetValue)
                return false;

            SmartletCategory currentFilter = (SmartletCategory) values[1];
            return thisFilter.Equals(currentFilter);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
