namespace Ixvevo.PelnoRex.UI.Controls {
    using System.Windows;

    public class ScrollableLayerProperties : DependencyObject {
        private ScrollableLayerProperties() {
        }

        public static readonly DependencyProperty ScrollPositionProperty =
            DependencyProperty.Register(
                "ScrollPosition", typeof(double), typeof(ScrollableLayerProperties));

        public static readonly DependencyProperty ScrollCoefficientProperty =
            DependencyProperty.Register(
                "ScrollCoefficient", typeof(double), typeof(ScrollableLayerProperties));

        public static readonly DependencyProperty ActualScrollPositionProperty =
            DependencyProperty.Register(
                "ActualScrollPosition", typeof(double), typeof(ScrollableLayerProperties));

        /// <summary>
        /// ActualScrollPosition = ScrollPosition × ScrollCoefficient, recomputed when either
        /// changes. Example: 200 × 0.5 = 100.
        /// </summary>
        public static void ScrollPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            double target = (double)d.GetValue(ScrollPositionProperty) * (double)d.GetValue(ScrollCoefficientProperty);
            d.SetValue(ActualScrollPositionProperty, target);
        }

        public static void AddOwner<T>() where T:IScrollableLayer {
            // Call once per type: adding metadata again for the same type throws. Defaults and
            // callbacks exist only on owner types, since the registrations above have none; the
            // result affects measure.
            ScrollPositionProperty.AddOwner(typeof(T), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(ScrollPositionChanged)));
            ScrollCoefficientProperty.AddOwner(typeof(T), new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(ScrollPositionChanged)));
            ActualScrollPositionProperty.AddOwner(typeof(T), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        }
    }
}
