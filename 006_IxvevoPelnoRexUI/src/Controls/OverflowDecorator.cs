using System.Windows;
using System.Windows.Controls;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// A decorator that allows its child element to overflow
    /// the decorator. When the child needs more room than the
    /// decorator is given, the child's IsOverflowed property is
    /// set to true, which can allow the child to change its 
    /// appearance accordingly.
    /// </summary>
    public class OverflowDecorator : Decorator
    {
        /// <summary>
        /// Identifies the IsOverflowed attached property 
        /// </summary>
        public static readonly DependencyProperty IsOverflowedProperty =
            DependencyProperty.RegisterAttached("IsOverflowed",
            typeof(bool), typeof(OverflowDecorator), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets the IsOverflowed attached property.
        /// </summary>
        /// <param name="obj">The object on which to retrieve the property.</param>
        /// <returns>IsOverflowed value.</returns>
        public static bool GetIsOverflowed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsOverflowedProperty);
        }


        /// <summary>
        /// Sets the IsOverflowed attached property.
        /// </summary>
        /// <param name="obj">The object on which to set the property.</param>
        /// <param name="value">The new value for IsOverflowed</param>
        public static void SetIsOverflowed(DependencyObject obj, bool value)
        {
            obj.SetValue(IsOverflowedProperty, value);
        }

        /// <summary>
        /// Measures the best size of any defined child
        /// while allowing the child to overflow the space given 
        /// to the decorator.
        /// </summary>
        /// <param name="constraint">A Size indicating how much room there is
        /// to layout as a maximum.</param>
        protected override Size MeasureOverride(Size constraint)
        {
            if (Child != null)
            {
                Size infinity = new Size(
                        double.PositiveInfinity, double.PositiveInfinity);

                // The first pass, with unlimited space, reveals the child's natural size.
                Child.Measure(infinity);

                Size desiredSize = Child.DesiredSize;

                // Example: with a 100x50 constraint, a child wanting 120x40 is flagged as
                // overflowed.
                if (desiredSize.Width > constraint.Width ||
                    Child.DesiredSize.Height > constraint.Height)
                {
                    SetIsOverflowed(Child, true);
                }
                else
                {
                    // Clearing rather than setting false lets the default or a style value apply
                    // again.
                    Child.ClearValue(IsOverflowedProperty);
                }

                // Measured again with the real constraint after the flag is set, so a child
                // restyled by the flag reports a size that fits.
                Child.Measure(constraint);
                return Child.DesiredSize;
            }
            // Without a child the decorator takes no space.
            return new Size(0, 0);
        }
    }
}
