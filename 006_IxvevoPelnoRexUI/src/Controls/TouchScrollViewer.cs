using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls
{
    [TemplatePart(Name = "PART_VerticalScrollBar", Type = typeof(ScrollBar))]
    [DefaultEvent("ScrollChangedEvent")]
    [Localizability(LocalizationCategory.Ignore)]
    [TemplatePart(Name = "PART_HorizontalScrollBar", Type = typeof(ScrollBar))]
    [TemplatePart(Name = scrollContentPresenterName, Type = typeof(ScrollContentPresenter))]
    public class TouchScrollViewer : ScrollViewer
    {
        private const double defaultThrowCoefficient = 10;
        private const double defaultEdgeResistance = 5;
        private const int defaultSnapAnimationDuration = 300;
        private const int defaultThrowAnimationDuration = 600;
        /// <summary>
        /// A throw only happens if the last move came within this many milliseconds of release.
        /// Otherwise the drag is treated as having ended at rest.
        /// </summary>
        private const int velocityExpirationMilliseconds = 100;
        private const string scrollContentPresenterName = "PART_ScrollContentPresenter";
        
        public static readonly DependencyProperty VirtualHorizontalOffsetProperty = 
            DependencyProperty.Register("VirtualHorizontalOffset", typeof(double), typeof(TouchScrollViewer), new PropertyMetadata(VirtualHorizontalOffsetPropertyChanged));

        private readonly DoubleAnimation _horizontalAnimation;
        private readonly DoubleAnimation _verticalAnimation;

        public static readonly DependencyProperty VirtualVerticalOffsetProperty = 
            DependencyProperty.Register("VirtualVerticalOffset", typeof(double), typeof(TouchScrollViewer), new PropertyMetadata(VirtualVerticalOffsetPropertyChanged));

        private TranslateTransform _contentTranslateTransform;
        private Point _touchStartLocation;
        private Point _scrollStartOffset;
        private bool _isMouseDown;
        private bool _isTouchScrolling;
        private double _horizontalVelocity;
        private double _verticalVelocity;
        private DateTime _velocityTimeStamp;

        public static readonly DependencyProperty ConstrainToExtentsProperty = 
            DependencyProperty.Register("ConstrainToExtents", typeof(bool), typeof(TouchScrollViewer), new PropertyMetadata(false));

        public static readonly DependencyProperty EdgeResistanceProperty = 
            DependencyProperty.Register("EdgeResistance", typeof(double), typeof(TouchScrollViewer), new PropertyMetadata(defaultEdgeResistance));

        public static readonly DependencyProperty SnapAnimationDurationProperty = 
            DependencyProperty.Register("SnapAnimationDuration", typeof(TimeSpan), typeof(TouchScrollViewer), new PropertyMetadata(TimeSpan.FromMilliseconds(defaultSnapAnimationDuration)));

        public static readonly DependencyProperty ThrowAnimationDurationProperty = 
            DependencyProperty.Register("ThrowAnimationDuration", typeof(TimeSpan), typeof(TouchScrollViewer), new PropertyMetadata(TimeSpan.FromMilliseconds(defaultThrowAnimationDuration)));

        public static readonly DependencyProperty ThrowCoefficientProperty = 
            DependencyProperty.Register("ThrowCoefficient", typeof(double), typeof(TouchScrollViewer), new PropertyMetadata(defaultThrowCoefficient));

        private static void VirtualHorizontalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TouchScrollViewer viewer = (TouchScrollViewer) d;
            double offset = (double) e.NewValue;
            viewer.ScrollToVirtualOffset(offset, viewer.ScrollableWidth, viewer.ScrollToHorizontalOffset, TranslateTransform.XProperty);
        }

        public double VirtualHorizontalOffset
        {
            get { return (double) GetValue(VirtualHorizontalOffsetProperty); }
            set { SetValue(VirtualHorizontalOffsetProperty, value); }
        }

        private static void VirtualVerticalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TouchScrollViewer viewer = (TouchScrollViewer) d;
            double offset = (double) e.NewValue;
            viewer.ScrollToVirtualOffset(offset, viewer.ScrollableHeight, viewer.ScrollToVerticalOffset, TranslateTransform.YProperty);
        }

        public double VirtualVerticalOffset
        {
            get { return (double) GetValue(VirtualVerticalOffsetProperty); }
            set { SetValue(VirtualVerticalOffsetProperty, value); }
        }

        public bool ConstrainToExtents
        {
            get { return (bool) GetValue(ConstrainToExtentsProperty); }
            set { SetValue(ConstrainToExtentsProperty, value); }
        }

        public double EdgeResistance
        {
            get { return (double) GetValue(EdgeResistanceProperty); }
            set { SetValue(EdgeResistanceProperty, value); }
        }

        public TimeSpan SnapAnimationDuration
        {
            get { return (TimeSpan) GetValue(SnapAnimationDurationProperty); }
            set { SetValue(SnapAnimationDurationProperty, value); }
        }

        public TimeSpan ThrowAnimationDuration
        {
            get { return (TimeSpan) GetValue(ThrowAnimationDurationProperty); }
            set { SetValue(ThrowAnimationDurationProperty, value); }
        }

        public double ThrowCoefficient
        {
            get { return (double) GetValue(ThrowCoefficientProperty); }
            set { SetValue(ThrowCoefficientProperty, value); }
        }

        public TouchScrollViewer()
        {
            // DecelerationRatio 1 makes the whole animation slow down, so throws and snaps ease to
            // a stop. Each axis keeps one animation object and reuses it.
            _horizontalAnimation = new DoubleAnimation {DecelerationRatio = 1};
            _verticalAnimation = new DoubleAnimation {DecelerationRatio = 1};
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PreviewMouseDown -= TouchRegion_PreviewMouseDown;
            PreviewMouseUp -= TouchRegion_PreviewMouseUp;
            PreviewMouseMove -= TouchRegion_PreviewMouseMove;
            PreviewMouseDown += TouchRegion_PreviewMouseDown;
            PreviewMouseUp += TouchRegion_PreviewMouseUp;
            PreviewMouseMove += TouchRegion_PreviewMouseMove;
            ClipToBounds = true;
            // A hard cast on the template part: a template without PART_ScrollContentPresenter
            // fails here.
            ScrollContentPresenter presenter = (ScrollContentPresenter) GetTemplateChild(scrollContentPresenterName);
            _contentTranslateTransform = new TranslateTransform(0, 0);
            presenter.RenderTransform = new TransformGroup();
            ((TransformGroup) (presenter.RenderTransform)).Children.Add(_contentTranslateTransform);
        }
        #region Methods

        private void TouchRegion_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses are ignored while one is already in progress and when neither axis has
            // anything to scroll.
            if (!_isMouseDown &&
                (ScrollableWidth > 0 || ScrollableHeight > 0))
            {
                DependencyObject original = (DependencyObject) e.OriginalSource;
                // Presses on scroll bars or sliders are left to them, and so are presses inside a
                // nested TouchScrollViewer. The nearest viewer above the source must be this one.
                if (original.TryFindParent<ScrollBar>() != null ||
                    original.TryFindParent<Slider>() != null ||
                    original.TryFindParent<TouchScrollViewer>() != this)
                    return;

                _isMouseDown = true;
                _isTouchScrolling = false;

                _touchStartLocation = e.GetPosition(this);
                _scrollStartOffset = new Point(HorizontalOffset, VerticalOffset);
                // Halts a running throw or snap so a press catches the content where it is.
                StopTouchScrollAnimations();
            }
        }

        private void TouchRegion_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isMouseDown)
            {
                // Runs before the flags are cleared and uses the velocity recorded by the last
                // move.
                StartTouchScrollAnimations();

                ReleaseMouseCapture();

                _isMouseDown = false;
                _isTouchScrolling = false;
            }
        }

        private void TouchRegion_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                Point mousePosition = e.GetPosition(this);
                Point mouseTranslation = new Point(mousePosition.X - _touchStartLocation.X, mousePosition.Y - _touchStartLocation.Y);
                if (!_isTouchScrolling)
                {
                    // The mouse is captured only once movement passes the system drag distance, so
                    // short taps still reach the children as clicks.
                    if (Math.Abs(mouseTranslation.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(mouseTranslation.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        _isTouchScrolling = true;
                        CaptureMouse();
                    }
                }
                if (_isTouchScrolling)
                {
                    // The offset moves opposite to the finger. A start offset of 100 and a drag 30
                    // to the right give 70. An axis with nothing to scroll stays at 0.
                    double horizontalOffset = (ScrollableWidth > 0 ? _scrollStartOffset.X - mouseTranslation.X : 0);
                    double verticalOffset = (ScrollableHeight > 0 ? _scrollStartOffset.Y - mouseTranslation.Y : 0);
                    if (ConstrainToExtents)
                    {
                        horizontalOffset = Math.Max(0, Math.Min(ScrollableWidth, horizontalOffset));
                        verticalOffset = Math.Max(0, Math.Min(ScrollableHeight, verticalOffset));
                    }
                    // Velocity is the change from the last move event, in pixels, not per unit of
                    // time. A last step of 12 with ThrowCoefficient 10 throws the content 120
                    // further.
                    _horizontalVelocity = horizontalOffset - VirtualHorizontalOffset;
                    _verticalVelocity = verticalOffset - VirtualVerticalOffset;
                    _velocityTimeStamp = DateTime.Now;

                    VirtualHorizontalOffset = horizontalOffset;
                    VirtualVerticalOffset = verticalOffset;
                }
            }
        }

        private void StartTouchScrollAnimations()
        {
            bool useThrow = DateTime.Now < _velocityTimeStamp.AddMilliseconds(velocityExpirationMilliseconds);
            // Snapping back from an overshoot takes precedence. A throw is used only when the
            // offset is already inside the extent, and its end is clamped to it.
            if (!AnimateExtentSnap(_horizontalAnimation, VirtualHorizontalOffsetProperty, ScrollableWidth))
                if (useThrow)
                    AnimateThrow(_horizontalAnimation, _horizontalVelocity, VirtualHorizontalOffsetProperty, ScrollableWidth);

            if (!AnimateExtentSnap(_verticalAnimation, VirtualVerticalOffsetProperty, ScrollableHeight))
                if (useThrow)
                    AnimateThrow(_verticalAnimation, _verticalVelocity, VirtualVerticalOffsetProperty, ScrollableHeight);
        }

        private bool AnimateExtentSnap(DoubleAnimation animation, DependencyProperty offsetProperty, double maxOffset)
        {
            double currentOffset = (double) GetValue(offsetProperty);
            if (currentOffset < 0 || currentOffset > maxOffset)
            {
                animation.To = (currentOffset < 0 ? 0 : maxOffset);
                animation.Duration = SnapAnimationDuration;
                BeginAnimation(offsetProperty, animation);
                return true;
            }
            return false;
        }

        private void AnimateThrow(DoubleAnimation animation, double velocity, DependencyProperty offsetProperty, double maxOffset)
        {
            double currentOffset = (double) GetValue(offsetProperty);
            double endOffset = Math.Max(0, Math.Min(maxOffset, currentOffset + (velocity*ThrowCoefficient)));
            animation.To = endOffset;
            animation.Duration = ThrowAnimationDuration;
            BeginAnimation(offsetProperty, animation);
        }

        private void StopTouchScrollAnimations()
        {
            // The current animated value is written as the local value before the animation is
            // removed. Removing the animation first would make the content jump back to the old
            // base value.
            VirtualHorizontalOffset = VirtualHorizontalOffset;
            VirtualVerticalOffset = VirtualVerticalOffset;
            BeginAnimation(VirtualHorizontalOffsetProperty, null);
            BeginAnimation(VirtualVerticalOffsetProperty, null);
        }

        private void ScrollToVirtualOffset(double offset, double maxOffset, Action<double> scrollToOffset, DependencyProperty translateProperty)
        {
            // The real scroll offset is clamped, and the overshoot is drawn as a translation. With
            // a maximum of 500, offset 540 and resistance 5, the content shifts by -8; offset -20
            // gives +4. Resistance 0 shows the full overshoot.
            double constrainedOffset = Math.Max(0, Math.Min(maxOffset, offset));
            scrollToOffset(constrainedOffset);
            if (!ConstrainToExtents)
            {
                double outOfBoundsOffset = (offset < 0 ? offset : (offset > maxOffset ? offset - maxOffset : 0));
                if (EdgeResistance != 0)
                    outOfBoundsOffset /= EdgeResistance;
                _contentTranslateTransform.SetValue(translateProperty, -outOfBoundsOffset);
            }
        }
        #endregion
    }
}
