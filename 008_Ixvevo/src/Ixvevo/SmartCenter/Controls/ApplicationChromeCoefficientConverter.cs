using System;
using System.Globalization;
using System.Windows.Data;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// The main window's scale coefficient along one axis: the fixed layout size (1920 or 1080)
    /// divided by the size the Viewbox actually takes, e.g. 2 on a screen 960 pixels wide. A point
    /// of the layout divided by it is a point of the screen.
    /// </summary>
    public class ApplicationChromeCoefficientConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)values[0] / (double)values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
