using System;
using System.Windows.Data;
using System.Globalization;
namespace ixvevo.SmartCenter.Controls
{
    public class FillSliderValueToGradientStopConverter : IMultiValueConverter
    {
        /// <summary>
        /// The implementations of this method is identical to </br>
        ///         value - Minimum
        ///        -----------------
        ///        Maximum- Minimum
        /// if a value is null, null is returned; if a value can't be read as a number "0" is returned
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // There must be at least three values. This check runs outside the try block, so fewer
            // values throw.
            if (values[0] == null || values[1] == null || values[2] == null)
                return null;
            double value = 0;
            double minimum = 0;
            double maximum = 0;
            try
            {
                // Unboxing needs boxed doubles exactly. An int or a string throws here and gives
                // 0.
                value = (double)values[0];
                minimum = (double)values[1];
                maximum = (double)values[2];
            }
            catch (Exception)
            {
                return 0d;
            }
            // For example, value 30 between 0 and 120 gives 0.25. An equal minimum and maximum
            // gives NaN or infinity rather than an exception.
            return ((value - minimum) / (maximum - minimum));

        }
        /// <summary>
        ///  The value returned by this method is null, as any converting back
        ///  won't be taken onto account
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
