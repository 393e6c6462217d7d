using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    /// <summary>
    /// False maps to solid white. True maps to white that fades to transparent across the rightmost
    /// tenth of the width. Each converter instance creates its brushes once.
    /// </summary>
    public class BooleanToBrushConverter : IValueConverter
    {
        private LinearGradientBrush _fadeout = null;
        private Brush _colorBrush = null;

        private LinearGradientBrush Fadeout
        {
            get
            {
                if (null == _fadeout)
                {
                    _fadeout = new LinearGradientBrush() {StartPoint = new Point(0, .5), EndPoint = new Point(1, .5)};

                    var gs1 = new GradientStop(Colors.White, 0.0);
                    var gs2 = new GradientStop(Colors.White, 0.9);
                    var gs3 = new GradientStop(Colors.Transparent, 1.0);

                    _fadeout.GradientStops.Add(gs1);
                    _fadeout.GradientStops.Add(gs2);
                    _fadeout.GradientStops.Add(gs3);
                }

                return _fadeout;
            }
        }

        private Brush ColorBrush
        {
            get
            {
                return _colorBrush ??
                   (_colorBrush = Brushes.White);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool; anything else, including null, throws.
            bool b = (bool)value;
            return !b ? (Brush)this.ColorBrush : (Brush)this.Fadeout;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter works one way only.
            throw new NotSupportedException();
        }
    }
}
