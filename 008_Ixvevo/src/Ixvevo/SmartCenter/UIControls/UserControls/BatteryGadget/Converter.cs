/*
 * WPF converters for the battery widget. Two multi-value converters turn charge and charging state
 * into vertical gradient brushes for the fill ellipses and the fill rectangle. The other two turn
 * the charge fraction into percent text and a bool into Visible or Hidden.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Media.Effects;

namespace ixvevo.SmartCenter.UIControls.UserControls.BatteryGadget
{
    #region convert one value to multiple values
    /// <summary>
    /// convert percentCharge to gradient brush
    /// </summary>
    public class ATopFillConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LinearGradientBrush grad = new LinearGradientBrush();
            grad.StartPoint = new Point(0.5, 0);
            grad.EndPoint = new Point(0.5, 1);

            if (values != null)
            {
                // values[0] must be a boxed float and values[1] a boxed bool, in the order of the
                // XAML MultiBinding; the casts do not convert other types.
                float value0 = ((float)values[0]);//percentCharge
                bool value1 = (bool)values[1];//charging
                // Low charge is tested first, so at 0.2 or below the low-charge colour is used
                // even while charging; for example, 0.15 while charging takes this branch.
                if (value0 <= 0.2f)
                {
                    var stops = new GradientStopCollection();
                    stops.Add(new GradientStop(Color.FromRgb(122, 52, 24), 0));
                    grad.GradientStops = stops;
                }
                else if (value1)
                {
                    var stops = new GradientStopCollection();
                    stops.Add(new GradientStop(Color.FromRgb(42, 83, 40), 0));
                    grad.GradientStops = stops;
                }
                else
                {
                    var stops = new GradientStopCollection();
                    stops.Add(new GradientStop(Color.FromRgb(1, 82, 109), 0));
                    grad.GradientStops = stops;
                }
            }
            // Each branch has a single stop, so the brush paints one flat colour. A null values
            // array returns a brush with no stops.
            return grad;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// convert percentCharge to vertical gradient brush
    /// </summary>
    public class AColorFillConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LinearGradientBrush grad = new LinearGradientBrush();
            grad.StartPoint = new Point(0.5, 0);
            grad.EndPoint = new Point(0.5, 1);

            if (values != null)
            {
                float value0 = ((float)values[0]);//percentCharge
                bool value1 = (bool)values[1];//charging
                // Same priority as ATopFillConverter: low charge first, then line power, then on
                // battery.
                if (value0 <= 0.20f)
                {
                    var stops = new GradientStopCollection();
                    // The low-charge gradient has no stop at 0, so the area above 0.1429 takes the
                    // first stop's colour.
                    stops.Add(new GradientStop(Color.FromRgb(242, 100, 39), 0.1429));
                    stops.Add(new GradientStop(Color.FromRgb(246, 144, 100), 0.2637));
                    stops.Add(new GradientStop(Color.FromRgb(242, 100, 39), 0.4615));
                    stops.Add(new GradientStop(Color.FromRgb(122, 52, 24), 1));
                    grad.GradientStops = stops;
                }
                else if (value1)
                {
                    var stops = new GradientStopCollection();
                    // Stops at 0, 0.1429, 0.2637, 0.4615 and 1, running top to bottom because
                    // StartPoint and EndPoint differ only in Y; the on-battery branch uses the
                    // same offsets.
                    stops.Add(new GradientStop(Color.FromRgb(39, 58, 28), 0));
                    stops.Add(new GradientStop(Color.FromRgb(112, 184, 68), 0.1429));
                    stops.Add(new GradientStop(Color.FromRgb(146, 202, 112), 0.2637));
                    stops.Add(new GradientStop(Color.FromRgb(112, 184, 68), 0.4615));
                    stops.Add(new GradientStop(Color.FromRgb(39, 58, 28), 1));
                    grad.GradientStops = stops;
                }
                else
                {
                    var stops = new GradientStopCollection();
                    stops.Add(new GradientStop(Color.FromRgb(1, 82, 109), 0));
                    stops.Add(new GradientStop(Color.FromRgb(8, 153, 205), 0.1429));
                    stops.Add(new GradientStop(Color.FromRgb(99, 179, 218), 0.2637));
                    stops.Add(new GradientStop(Color.FromRgb(8, 153, 205), 0.4615));
                    stops.Add(new GradientStop(Color.FromRgb(1, 82, 109), 1));
                    grad.GradientStops = stops;
                }
            }
            return grad;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion

    #region convert one value to one value
    /// <summary>
    /// convert percentCharge to percentage text
    /// </summary>
    [ValueConversion(typeof(float), typeof(string))]
    public class PercentChargeConverter : IValueConverter
    {
        /// <summary>
        /// Dependency object to target converter "Convert" will be called.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting through double and rounding removes float noise: 0.87f becomes
            // 87.0000005, which rounds to 87 and shows as "87%".
            return System.Convert.ToString(Math.Round(System.Convert.ToDouble(value) * 100)) + "%";
        }

        /// <summary>
        /// Dependency object to target converter "ConvertBack" will be called.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (float)value;
        }
    }

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Dependency object to target converter "Convert" will be called.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns Hidden instead of Collapsed, so hidden icons and text keep their layout
            // space.
            return ((bool)value ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Dependency object to target converter "ConvertBack" will be called.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both Hidden and Collapsed map back to false.
            return ((Visibility)value == Visibility.Visible);
        }
        #endregion
    }
    #endregion
}
