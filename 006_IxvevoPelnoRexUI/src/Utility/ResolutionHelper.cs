using System.Windows;

namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// This is a singleton class, this class provides utility data for resolution coefficient.
    /// </summary>
    public class ResolutionHelper : FrameworkElement
    {
        private static ResolutionHelper _instance = null;
        public static ResolutionHelper Instance
        {
            get
            {
                // Built on first read. As a DependencyObject, it belongs to the thread that first
                // reads Instance and is usable only from that thread.
                return _instance == null ? (_instance = new ResolutionHelper()) : _instance;
            }
        }
        /// <summary>
        /// Private so that Instance is the only way to get an object.
        /// </summary>
        private ResolutionHelper() { }

        /// <summary>
        /// WidthCoefficient 
        /// </summary>
        public static readonly DependencyProperty WidthCoefficientProperty =
            DependencyProperty.Register("WidthCoefficient", typeof(double), typeof(ResolutionHelper), new UIPropertyMetadata(1.0));

        public double WidthCoefficient
        {
            get
            {
                return (double)this.GetValue(WidthCoefficientProperty);
            }
            set
            {
                this.SetValue(WidthCoefficientProperty, value);
            }
        }

        /// <summary>
        /// HeightCoefficient
        /// </summary>
        public static readonly DependencyProperty HeightCoefficientProperty =
            DependencyProperty.Register("HeightCoefficient", typeof(double), typeof(ResolutionHelper), new UIPropertyMetadata(1.0));

        public double HeightCoefficient
        {
            get
            {
                return (double)this.GetValue(HeightCoefficientProperty);
            }
            set
            {
                this.SetValue(HeightCoefficientProperty, value);
            }
        }
    }
}
