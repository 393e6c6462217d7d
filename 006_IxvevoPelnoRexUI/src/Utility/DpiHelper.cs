using System.Windows;
using System.Windows.Media;

namespace Ixvevo.PelnoRex.UI.Utility
{
    public class DpiHelper : DependencyObject
    {
        public static readonly DependencyProperty MakeDpiIndependentProperty =
            DependencyProperty.RegisterAttached("MakeDpiIndependent", typeof(bool), typeof(DpiHelper), new PropertyMetadata(MakeDpiIndependentPropertyChanged));

        public static bool GetMakeDpiIndependent(DependencyObject dObj)
        {
            return (bool)dObj.GetValue(MakeDpiIndependentProperty);
        }

        public static void SetMakeDpiIndependent(DependencyObject dObj, bool value)
        {
            dObj.SetValue(MakeDpiIndependentProperty, value);
        }

        /// <summary>
        /// Only FrameworkElements are scaled, and any existing LayoutTransform is replaced. The
        /// scale is the inverse of each coefficient, so a coefficient of 1.25 gives 0.8.
        /// </summary>
        private static void MakeDpiIndependentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fe = d as FrameworkElement;

            if (fe == null)
                return;

            if (!(bool)e.NewValue)
            {
                fe.ClearValue(FrameworkElement.LayoutTransformProperty);
                return;
            }

            double XCoefficient = DpiCoefficient.X;
            double YCoefficient = DpiCoefficient.Y;

            fe.LayoutTransform = new ScaleTransform(1 / XCoefficient, 1 / YCoefficient);
        }

    }
}
