using System.Windows;
using System.Windows.Controls;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// The default style is keyed to this type, so the template is looked up for FillSlider.
    /// ThumbHeight, which defaults to 28, and the ThumbValue text are read by that template.
    /// </summary>
    public class FillSlider : Slider
    {
        private const double DefaultThumbHeight = 28;
        public static readonly DependencyProperty ThumbHeightProperty;
        public static readonly DependencyProperty ThumbValueProperty;
        static FillSlider()
        {
            ThumbHeightProperty = DependencyProperty.Register("ThumbHeight", typeof(double), typeof(FillSlider), new PropertyMetadata(DefaultThumbHeight));
            ThumbValueProperty = DependencyProperty.Register("ThumbValue", typeof(string), typeof(FillSlider), new PropertyMetadata(""));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FillSlider), new FrameworkPropertyMetadata(typeof(FillSlider)));
        }
        public double ThumbHeight
        {
            get { return (double)GetValue(ThumbHeightProperty); }
            set { SetValue(ThumbHeightProperty, value); }
        }
        public string ThumbValue
        {
            get { return (string)GetValue(ThumbValueProperty); }
            set { SetValue(ThumbValueProperty, value); }
        }
    }
}
