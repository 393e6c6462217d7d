using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Pressing anywhere on the bar jumps straight to that point instead of paging. While the mouse
    /// is captured, dragging keeps tracking the pointer.
    /// </summary>
    public class TouchScrollBar : ScrollBar
    {
        private ScrollViewer _parent;
        private bool _isMouseDown;

        static TouchScrollBar()
        {
            UiResources.ApplyDefaultStyle<TouchScrollBar>();
            // Overriding the metadata of Minimum, Maximum and Value adds a change callback, so the
            // glow moves on every change.
            AddChangeHandler(MinimumProperty, GlowPositionAffected);
            AddChangeHandler(MaximumProperty, GlowPositionAffected);
            AddChangeHandler(ValueProperty, GlowPositionAffected);
        }

        private static void AddChangeHandler(DependencyProperty dependencyProperty, PropertyChangedCallback callback)
        {
            // OverrideMetadata throws if it is called twice for the same type, so this runs only
            // from the static constructor.
            dependencyProperty.OverrideMetadata(typeof(TouchScrollBar), new FrameworkPropertyMetadata(callback));
        }

        private static void GlowPositionAffected(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TouchScrollBar scrollBar = (TouchScrollBar) d;
            scrollBar.UpdateGlow();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MouseLeftButtonDown -= TouchScrollBar_MouseLeftButtonDown;
            MouseLeftButtonUp -= TouchScrollBar_MouseLeftButtonUp;
            MouseMove -= TouchScrollBar_MouseMove;
            MouseLeftButtonDown += TouchScrollBar_MouseLeftButtonDown;
            MouseLeftButtonUp += TouchScrollBar_MouseLeftButtonUp;
            MouseMove += TouchScrollBar_MouseMove;
            // Inside a ScrollViewer template, presses scroll the viewer instead of setting Value
            // directly.
            _parent = TemplatedParent as ScrollViewer;
        }

        private void TouchScrollBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateValue(e);
            _isMouseDown = true;
            CaptureMouse();
        }

        private void TouchScrollBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = false;
            ReleaseMouseCapture();
        }

        private void TouchScrollBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
                UpdateValue(e);
        }

        private void UpdateValue(MouseEventArgs e)
        {
            double normalizedValue;
            if (Orientation == Orientation.Horizontal)
            {
                Point position = e.GetPosition(this);
                // The pointer position becomes a fraction of the bar's length. On a 200-wide bar,
                // X 50 gives 0.25; with range 0 to 400 the new value is 100. It is not clamped, so
                // a captured drag outside the bar gives a value outside the range.
                normalizedValue = position.X/ActualWidth;
            }
            else
            {
                normalizedValue = e.GetPosition(this).Y/ActualHeight;
            }

            double newValue = Minimum + normalizedValue*(Maximum - Minimum);

            if (_parent != null)
                UpdateParentOffset(newValue);
            else
                SetValue(ValueProperty, newValue);
        }

        private void UpdateGlow()
        {
            TranslateTransform translateTransform = GetTemplateChild("PART_GlowTranslate") as TranslateTransform;
            if (translateTransform == null)
                return;
            // Fraction of the range: 0 at Minimum, 1 at Maximum. Horizontal bars reverse it.
            double normalizedGlowPosition = Maximum > Minimum ? (Value - Minimum)/(Maximum - Minimum) : 0;
            if (Orientation == Orientation.Horizontal)
                normalizedGlowPosition = 1 - normalizedGlowPosition;
            translateTransform.Y = normalizedGlowPosition;
        }

        private void UpdateParentOffset(double newValue)
        {
            if (Orientation == Orientation.Horizontal)
                _parent.ScrollToHorizontalOffset(newValue);
            else
                _parent.ScrollToVerticalOffset(newValue);
        }
    }
}
