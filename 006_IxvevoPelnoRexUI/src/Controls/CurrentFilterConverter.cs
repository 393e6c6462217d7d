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
            SmartletCategory thisFilter = (SmartletCategory) values[0];
            // Only values[1] may be unset. values[0] is cast before this check, and a null
            // thisFilter throws on Equals below.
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
