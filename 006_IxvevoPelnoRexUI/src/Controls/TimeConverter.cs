using System;
using System.Windows.Data;
using System.Security.Permissions;

namespace Ixvevo.PelnoRex.UI.Controls
{
    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan datetime = (TimeSpan)value;
            // Only the Minutes and Seconds components are shown, so hours are dropped: 1:02:05
            // displays as "02:05". A value that isn't a TimeSpan throws on the cast.
            string str = string.Format("{0:D2}:{1:D2}", datetime.Minutes, datetime.Seconds);
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
