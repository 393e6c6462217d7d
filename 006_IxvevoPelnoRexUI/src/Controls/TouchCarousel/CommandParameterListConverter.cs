using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel
{
    /// <summary>
    /// Packs several bound values into one object array for a command parameter. ConvertBack
    /// returns an empty array for anything that is neither a list nor an array.
    /// </summary>
    public class CommandParameterListConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new List<object>(values).ToArray();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            var values = value as List<object>;
            if (values != null) return values.ToArray();
            if (value is Array) return (object[])value;
            return new List<object>().ToArray();
        }
    }
}
