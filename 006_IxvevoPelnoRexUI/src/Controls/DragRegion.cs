using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ixvevo.PelnoRex.UI.Utility;
using System.Windows.Threading;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Content that can be dragged, thrown with inertia and snapped to extents. It auto-scrolls an
    /// outer region near its edges and reports a vertical tear-out.
    /// </summary>
    public class DragRegion : ContentControl
    {
        static DragRegion()
        {
            UiResources.ApplyDefaultStyle<DragRegion>();
        }

        public DragRegion()
        {
            // A deceleration ratio of 1 makes snap and throw animations slow down over their whole
            // duration.
            _horizontalAnimation = new DoubleAnimation { DecelerationRatio = 1 };
            _verticalAnimation = new DoubleAnimation { DecelerationRatio = 1 };
            _horizontalAnimation.Completed += AnimationCompleted;
            _verticalAnimation.Completed += AnimationCompleted;
            PreviewMouseLeftButtonDown += DragRegion_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += DragRegion_PreviewMouseLeftButtonUp;
            PreviewMouseMove += DragRegion_PreviewMouseMove;
            PreviewTouchMove += DragRegion_PreviewTouchMove;
            PreviewTouchDown += DragRegion_PreviewTouchDown;

            // 16 ms is about 60 auto-scroll ticks per second.
            _autoScrollTimer.Interval = TimeSpan.FromMilliseconds(_autoScrollInterval);
            _autoScrollTimer.Tick += new EventHandler(AutoScroll);

        }
        void DragRegion_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            if (_isMouseDown && !_freezeDragState && _useTouchEvents)
            {
               // The position is read from the mouse device relative to MouseRoot, the same frame
               // _dragStartPoint was taken in.
               var mousePosition = Mouse.GetPosition(GetMouseRoot(this));

                DragMove(mousePosition, DragMoveMethod.Touch);
            }
        }

        private void AnimationCompleted(object sender, EventArgs e)
        {
            RaiseDragCompletedEvent();
        }

        void DragRegion_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (GetIsDragging(this))
            {
                // A second touch during a drag freezes it. Moves are ignored until release, and
                // the release raises no throw.
                _freezeDragState = true;
            }
            else if (e.Device is TouchDevice)
            {
                // Only the first touch is captured. From then on, synthetic mouse moves are
                // ignored and moves come from touch events.
                _useTouchEvents = true;
                CaptureTouch(e.Device as TouchDevice);
            }
        }

        public void ApplyExtents()
        {
            // Running animations are stopped first so the snap target is computed from the
            // displayed position.
            StopTouchScrollAnimations();

            var extents = GetExtents(this);
            if (extents == null)
                return;

            var currentPoint = new Point(HorizontalPosition, VerticalPosition);
            var snapPoint = GetExtents(this).GetSnapPoint(currentPoint, EffectiveWidth, EffectiveHeight);
            // A NaN coordinate leaves that axis where it is.
            if (!double.IsNaN(snapPoint.X))
                VirtualHorizontalOffset = snapPoint.X;
            if (!double.IsNaN(snapPoint.Y))
                VirtualVerticalOffset = snapPoint.Y;
        }

        void DragRegion_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Double clicks do not begin a drag.
            if (e.ClickCount > 1)
                return;

            if (!IsDraggingEnabled)
                return;

            var mousePosition = e.GetPosition(GetMouseRoot(this));
            if (AutoScrollRegion != null)
            {
                // This records where inside the content the pointer gripped, as pointer X minus
                // this offset plus the outer offset. Pointer 500, this offset 200 and outer offset
                // -100 give an allowance of 400.
                _mouseGripPositionAllowance = mousePosition.X - (VirtualHorizontalOffset + AutoScrollRegion.VirtualHorizontalOffset);
            }
            if (!_isMouseDown && // there's another mouse down event that we're already dealing with
                !GetIsDragging(this) && // there's another drag already in progress (just in case)
                (e.OriginalSource as DependencyObject).TryFindParent<Thumb>() == null && // we're not trying to drag a splitter
                (e.OriginalSource as DependencyObject).TryFindParent<DragRegion>() == this) // we're the closest drag region
            {
                _isMouseDown = true;
                DragStart(mousePosition);
            }
        }

        void DragRegion_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isMouseDown || _freezeDragState)
                return;

            // ignore mouse move events if we're on a touch device - those are synthetic 
            // and we'll just be able to move _that much_ faster
            if (_useTouchEvents)
                return;

            var mousePosition = e.GetPosition(GetMouseRoot(this));

            DragMove(mousePosition, DragMoveMethod.Mouse);
        }

        void DragRegion_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isMouseDown)
            {
                var mousePosition = e.GetPosition(GetMouseRoot(this));
                DragEnd(mousePosition, e);
            }
        }



        /// <summary>
        /// This is callable from outside for gesture-driven drags. It is ignored while a drag is
        /// already running or when dragging is disabled.
        /// </summary>
        public void DragStart(Point dragStartPoint)
        {
            if (GetIsDragging(this) || !IsDraggingEnabled)
                return;

            StopTouchScrollAnimations();

            // A drag begins pending. DragMove sets IsDragging once a threshold is crossed.
            SetIsDragging(this, false);
            _dragStartPoint = dragStartPoint;
            _originalOffset = new Point(HorizontalPosition, VerticalPosition);
        }

        private bool _freezeDragState;
        private bool _useTouchEvents;
        private bool _wasInAutoScrollBoundary;
        private double _mouseGripPositionAllowance;

        public void DragMove(Point mousePosition)
        {
            DragMove(mousePosition, DragMoveMethod.Gesture);
        }

        public void DragMove(Point mousePosition, DragMoveMethod dragMoveMethod)
        {
            if (!IsDraggingEnabled)
                return;

            var drag = new Point(_dragStartPoint.X - mousePosition.X, _dragStartPoint.Y - mousePosition.Y);

            if (!GetIsDragging(this))
            {
                // A tear-out is recognised only before dragging starts: a vertical move past its
                // threshold while the horizontal move is still under its threshold.
                if (AllowTearOut && Math.Abs(drag.Y) > VerticalDragThreshold && Math.Abs(drag.X) < HorizontalDragThreshold)
                {
                    // Programmatic gesture moves never tear out. They fall through to the normal
                    // threshold check instead.
                    if (dragMoveMethod == DragMoveMethod.Mouse || dragMoveMethod == DragMoveMethod.Touch)
                    {
                        // Drag state and captures are reset before the event is raised, so
                        // handlers see this region idle.
                        DragEnd(mousePosition, null);
                        RaiseDragRegionTearOutEvent(Mouse.DirectlyOver);
                        return;
                    }
                    
                }
                // The region stays in a pending state until either axis passes its threshold,
                // which defaults to the system minimum drag distance.
                if (Math.Abs(drag.X) > HorizontalDragThreshold || Math.Abs(drag.Y) > VerticalDragThreshold)
                {
                    SetIsDragging(this, true);
                    // Capture is taken only for drags begun by a mouse or touch press on this
                    // region, not for ones begun through the public DragStart.
                    if (_isMouseDown)
                        CaptureMouse();
                }
            }

            if (GetIsDragging(this))
            {
                var newPosition = new Point(_originalOffset.X - drag.X, _originalOffset.Y - drag.Y);
                var extents = GetExtents(this);
                if (extents != null)
                    newPosition = extents.GetConstrainedPointWithResistance(newPosition, EffectiveWidth, EffectiveHeight);

                if (DateTime.UtcNow < _velocityTimeStamp.AddMilliseconds(_velocityExpirationMilliseconds))
                {
                    // Samples closer than 200 ms apart are smoothed by adding half the previous
                    // velocity. Steady 10 px steps give 10, 15, 17.5 and so on, approaching 20,
                    // twice the per-step delta.
                    _horizontalVelocity = newPosition.X - VirtualHorizontalOffset + _horizontalVelocity / 2;
                    _verticalVelocity = newPosition.Y - VirtualVerticalOffset + _verticalVelocity / 2;
                }
                else
                {
                    // After a pause longer than 200 ms the old velocity is dropped, so a slow drag
                    // followed by release has no throw.
                    _horizontalVelocity = newPosition.X - VirtualHorizontalOffset;
                    _verticalVelocity = newPosition.Y - VirtualVerticalOffset;
                }

                _velocityTimeStamp = DateTime.UtcNow;
                if (AutoScrollRegion != null)
                {
                    // The zone is within AutoScrollBoundary of either edge of the outer region's
                    // width. With a width of 1000 and the default of 100, that means X below 100
                    // or above 900.
                    if (mousePosition.X > (AutoScrollRegion.ActualWidth - AutoScrollBoundary) || mousePosition.X < AutoScrollBoundary)
                    {
                        if (mousePosition.X < AutoScrollBoundary)
                        {
                            // Near the left edge the increment is negative, so the outer offset
                            // grows by 6 per tick. Near the right edge it shrinks by 6. At one
                            // tick per 16 ms that is about 375 px per second.
                            _autoScrollIncrement = -(Math.Abs(_autoScrollIncrement));
                        }
                        else
                        {
                            _autoScrollIncrement = (Math.Abs(_autoScrollIncrement));
                        }
                        // The timer starts and AutoScrollStarted is raised once per entry into the
                        // zone, not on every move inside it.
                        if (!_isAutoScrolling)
                        {
                            _isAutoScrolling = true;
                            _autoScrollTimer.Start();
                            RaiseAutoScrollStartedEvent(); 
                        }

                        _wasInAutoScrollBoundary = true;
                    }
                    else if ( _wasInAutoScrollBoundary)
                    {
                        _wasInAutoScrollBoundary = false;
                        _autoScrollTimer.Stop();
                        _isAutoScrolling = false;
                        // The event args are created only to read the current primary mouse
                        // position relative to MouseRoot.
                        var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                        // On leaving the zone the drag is rebased to the current offset and
                        // pointer position. Later deltas then measure from here and not from the
                        // mouse-down point, which auto-scroll has since moved away from.
                        _originalOffset = new Point(VirtualHorizontalOffset, VirtualVerticalOffset);
                        var currMousePos = args.GetPosition(GetMouseRoot(this));
                        _dragStartPoint = currMousePos;
                    }
                    else
                    {
                        // Horizontal position follows the drag only outside the zone. Inside it
                        // the auto-scroll timer owns the horizontal offset, and the move that
                        // leaves the zone only rebases. Vertical always follows.
                        VirtualHorizontalOffset = newPosition.X;
                    }
                }
                else
                {
                    VirtualHorizontalOffset = newPosition.X;
                }
                VirtualVerticalOffset = newPosition.Y;
            }
        }

        private DispatcherTimer _autoScrollTimer = new DispatcherTimer();
        private double _autoScrollIncrement = 6;
        private bool _isAutoScrolling; 
        public void AutoScroll(Object sender, EventArgs e)
        {
            if (AutoScrollRegion != null)
            {
                var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                var currMousePos = args.GetPosition(GetMouseRoot(this));
                // Each tick starts from the outer region's displayed position and moves one
                // increment from there.
                AutoScrollRegion.VirtualHorizontalOffset = AutoScrollRegion.HorizontalPosition;
                AutoScrollRegion.VirtualHorizontalOffset -= _autoScrollIncrement;
                // This keeps the gripped spot under the pointer while the outer region scrolls.
                // With pointer 500, allowance 400 and the outer offset moved from -100 to -106,
                // this offset becomes 206, so the sum of the two offsets stays 100.
                VirtualHorizontalOffset = currMousePos.X - _mouseGripPositionAllowance + (-AutoScrollRegion.VirtualHorizontalOffset);
            }
        }

        public void DragEnd(Point dragEndPoint, MouseButtonEventArgs e)
        {
            if (!IsDraggingEnabled)
                return;

            // A release close to the start point counts as a click. It is left unhandled so it
            // reaches the content, and no snap or throw runs.
            if (!_dragStartPoint.IsCloseTo(dragEndPoint))
            {
                // A real drag marks the button-up as handled so the content does not also treat it
                // as a click.
                if (e != null)
                    e.Handled = true;

                // A frozen drag (a second touch arrived) or an auto-scrolling drag ends without
                // snap or throw and just reports completion.
                if (!_freezeDragState && !_isAutoScrolling)
                {
                    StartTouchScrollAnimations();
                }
                else
                {
                    RaiseDragCompletedEvent();
                }
            }

            // State is always reset here, whether the release was a click or a drag, so the next
            // press starts clean.
            ReleaseMouseCapture();
            ReleaseAllTouchCaptures();
            _isMouseDown = false;
            SetIsDragging(this, false);
            _freezeDragState = false;
            _useTouchEvents = false;
            _isAutoScrolling = false;
            _wasInAutoScrollBoundary = false;
            _isAutoScrolling = false;
            _autoScrollTimer.Stop(); 
        }

        private void StartTouchScrollAnimations()
        {
            // Inertia applies only if the last drag move came within 200 ms of the release.
            bool hasInertia = DateTime.UtcNow < _velocityTimeStamp.AddMilliseconds(_velocityExpirationMilliseconds);
            var currentPoint = new Point(VirtualHorizontalOffset, VirtualVerticalOffset);
            var extents = GetExtents(this);
            // The throw target is the offset plus velocity times ThrowCoefficient. A velocity of
            // 15 with the default coefficient of 20 lands 300 px further on, before extents
            // constrain it.
            var endPoint = new Point(VirtualHorizontalOffset + _horizontalVelocity * ThrowCoefficient, VirtualVerticalOffset + _verticalVelocity * ThrowCoefficient);
            if (extents != null)
            {
                currentPoint = extents.GetSnapPoint(currentPoint, EffectiveWidth, EffectiveHeight);
                endPoint = extents.GetConstrainedPoint(endPoint, EffectiveWidth, EffectiveHeight);
            }

            // A snap back into extents takes precedence over the throw. A NaN snap coordinate
            // means that axis has no snap, so the throw (or nothing) runs instead.
            bool horizontalAnimated = TryAnimateExtentSnap(_horizontalAnimation, currentPoint.X, VirtualHorizontalOffsetProperty);
            if (!horizontalAnimated && hasInertia)
                AnimateThrow(_horizontalAnimation, endPoint.X, VirtualHorizontalOffsetProperty);
            else if (!horizontalAnimated)
                RaiseDragCompletedEvent();

            bool verticalAnimated = TryAnimateExtentSnap(_verticalAnimation, currentPoint.Y, VirtualVerticalOffsetProperty);
            if (!verticalAnimated && hasInertia)
                AnimateThrow(_verticalAnimation, endPoint.Y, VirtualVerticalOffsetProperty);
        }

        private bool TryAnimateExtentSnap(DoubleAnimation animation, double value, DependencyProperty offsetProperty)
        {
            if (double.IsNaN(value))
                return false;

            animation.To = value;
            animation.Duration = SnapAnimationDuration;
            BeginAnimation(offsetProperty, animation);
            return true;
        }

        private void AnimateThrow(DoubleAnimation animation, double value, DependencyProperty offsetProperty)
        {
            animation.To = value;
            animation.Duration = ThrowAnimationDuration;
            // DragStarted is raised when a throw animation begins, not when the pointer drag
            // begins.
            RaiseDragStartedEvent();
            BeginAnimation(offsetProperty, animation);
        }

        private void StopTouchScrollAnimations()
        {
            // The displayed positions are written as local values before the animations are
            // removed. Clearing an animation reveals the local value, so this order keeps the
            // content where the animation left it instead of jumping back.
            VirtualHorizontalOffset = HorizontalPosition;
            VirtualVerticalOffset = VerticalPosition;

            // clear the current animations if any
            BeginAnimation(VirtualHorizontalOffsetProperty, null);
            BeginAnimation(VirtualVerticalOffsetProperty, null);
        }

        public override void OnApplyTemplate()
        {
            // Any later change to Extents, including an inherited one, reapplies the snap.
            this.AddPropertyChangedHandler(ExtentsProperty, (s, e) => ApplyExtents());
            ApplyExtents();
        }

        public DragRegion AutoScrollRegion
        {
            get { return (DragRegion)GetValue(AutoScrollRegionProperty); }
            set { SetValue(AutoScrollRegionProperty, value); }
        }

        public double AutoScrollBoundary
        {
            get { return (double)GetValue(AutoScrollBoundaryProperty); }
            set { SetValue(AutoScrollBoundaryProperty, value); }
        }
        
        #region DragRegion specific code...
        private const int _velocityExpirationMilliseconds = 200;
        private const double _autoScrollBoundaryDefault = 100D;
        private const double _throwCoefficientDefault = 20.0;
        private const double _autoScrollInterval = 16;

        private Point _dragStartPoint;
        private Point _originalOffset;
        private bool _isMouseDown;
        private double _horizontalVelocity;
        private double _verticalVelocity;
        private DateTime _velocityTimeStamp;
        private readonly DoubleAnimation _horizontalAnimation;
        private readonly DoubleAnimation _verticalAnimation;

        public static readonly DependencyProperty AllowTearOutProperty = DependencyProperty.Register("AllowTearOut", typeof(bool), typeof(DragRegion),
            new UIPropertyMetadata(false));

        public bool AllowTearOut
        {
            get { return (bool)GetValue(AllowTearOutProperty); }
            set { SetValue(AllowTearOutProperty, value); }
        }


        public static readonly DependencyProperty IsDraggingEnabledProperty = DependencyProperty.Register("IsDraggingEnabled", typeof(bool), typeof(DragRegion),
            new UIPropertyMetadata(true));

        public bool IsDraggingEnabled
        {
            get { return (bool)GetValue(IsDraggingEnabledProperty); }
            set { SetValue(IsDraggingEnabledProperty, value); }
        }

        public static readonly DependencyProperty HorizontalDragThresholdProperty = DependencyProperty.Register("HorizontalDragThreshold", typeof(double), typeof(DragRegion),
            new UIPropertyMetadata(SystemParameters.MinimumHorizontalDragDistance));

        public double HorizontalDragThreshold
        {
            get { return (double)GetValue(HorizontalDragThresholdProperty); }
            set { SetValue(HorizontalDragThresholdProperty, value); }
        }

        public static readonly DependencyProperty VerticalDragThresholdProperty = DependencyProperty.Register("VerticalDragThreshold", typeof(double), typeof(DragRegion),
            new UIPropertyMetadata(SystemParameters.MinimumVerticalDragDistance));

        public double VerticalDragThreshold
        {
            get { return (double)GetValue(VerticalDragThresholdProperty); }
            set { SetValue(VerticalDragThresholdProperty, value); }
        }

        public static readonly DependencyProperty VirtualHorizontalOffsetProperty = DependencyProperty.Register("VirtualHorizontalOffset", typeof(double), typeof(DragRegion),
            new PropertyMetadata(VirtualHorizontalOffsetPropertyChanged));

        private static void VirtualHorizontalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dragRegion = (DragRegion) d;
            var newValue = (double) e.NewValue;

            // Virtual offsets are the values set and animated. Every change is copied into the
            // displayed position.
            dragRegion.HorizontalPosition = newValue;
        }

        public double VirtualHorizontalOffset
        {
            get { return (double)GetValue(VirtualHorizontalOffsetProperty); }
            set { SetValue(VirtualHorizontalOffsetProperty, value); }
        }


        public static readonly DependencyProperty HorizontalPositionProperty = DependencyProperty.Register("HorizontalPosition", typeof(double), typeof(DragRegion),
            new FrameworkPropertyMetadata(null, CoercePositionProperty));

        public double HorizontalPosition
        {
            get { return (double)GetValue(HorizontalPositionProperty); }
            set { SetValue(HorizontalPositionProperty, value); }
        }

        public static readonly DependencyProperty VirtualVerticalOffsetProperty = DependencyProperty.Register("VirtualVerticalOffset", typeof(double), typeof(DragRegion),
            new PropertyMetadata(VirtualVerticalOffsetPropertyChanged));

        private static void VirtualVerticalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dragRegion = (DragRegion)d;
            var newValue = (double)e.NewValue;

            dragRegion.VerticalPosition = newValue;
        }

        public double VirtualVerticalOffset
        {
            get { return (double)GetValue(VirtualVerticalOffsetProperty); }
            set { SetValue(VirtualVerticalOffsetProperty, value); }
        }

        public static readonly DependencyProperty VerticalPositionProperty = DependencyProperty.Register("VerticalPosition", typeof(double), typeof(DragRegion),
            new FrameworkPropertyMetadata(null, CoercePositionProperty));

        public double VerticalPosition
        {
            get { return (double)GetValue(VerticalPositionProperty); }
            set { SetValue(VerticalPositionProperty, value); }
        }

        /// <summary>
        /// NaN positions are coerced to 0 so layout never receives NaN.
        /// </summary>
        private static object CoercePositionProperty(DependencyObject d, object value)
        {
            if (!double.IsNaN((double)value))
                return value;

            return 0.0;
        }

        // using Attached Properties allows us to bind or apply styles on these somewhere
        public static readonly DependencyProperty ExtentsProperty = DependencyProperty.RegisterAttached("Extents", typeof(RegionExtents), typeof(DragRegion),
            new FrameworkPropertyMetadata(RegionExtents.None, FrameworkPropertyMetadataOptions.Inherits));

        public static RegionExtents GetExtents(DependencyObject dObj)
        {
            return (RegionExtents) dObj.GetValue(ExtentsProperty);
        }

        public static void SetExtents(DependencyObject dObj, object value)
        {
            dObj.SetValue(ExtentsProperty, value);
        }

        /// <summary>
        /// Inherited, so descendants, including nested drag regions, see an ancestor's drag as
        /// their own and will not start one.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.RegisterAttached("IsDragging", typeof(bool), typeof(DragRegion),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsDragging(DependencyObject dObj)
        {
            return (bool)dObj.GetValue(IsDraggingProperty);
        }

        private static void SetIsDragging(DependencyObject dObj, object value)
        {
            dObj.SetValue(IsDraggingProperty, value);
        }

        public static readonly DependencyProperty SnapAnimationDurationProperty = DependencyProperty.Register("SnapAnimationDuration", typeof(TimeSpan), typeof(DragRegion),
            new PropertyMetadata(TimeSpan.FromMilliseconds(300)));

        public TimeSpan SnapAnimationDuration
        {
            get { return (TimeSpan)GetValue(SnapAnimationDurationProperty); }
            set { SetValue(SnapAnimationDurationProperty, value); }
        }

        public static readonly DependencyProperty ThrowAnimationDurationProperty = DependencyProperty.Register("ThrowAnimationDuration", typeof(TimeSpan), typeof(DragRegion),
            new PropertyMetadata(TimeSpan.FromMilliseconds(600)));

        public TimeSpan ThrowAnimationDuration
        {
            get { return (TimeSpan)GetValue(ThrowAnimationDurationProperty); }
            set { SetValue(ThrowAnimationDurationProperty, value); }
        }

        public static readonly DependencyProperty ThrowCoefficientProperty = DependencyProperty.Register("ThrowCoefficient", typeof(double), typeof(DragRegion),
            new PropertyMetadata(_throwCoefficientDefault));

        public double ThrowCoefficient
        {
            get { return (double)GetValue(ThrowCoefficientProperty); }
            set { SetValue(ThrowCoefficientProperty, value); }
        }

        public static readonly DependencyProperty EffectiveWidthProperty = DependencyProperty.Register("EffectiveWidth", typeof(double), typeof(DragRegion),
            new PropertyMetadata(EffectiveSizeChanged));

        public double EffectiveWidth
        {
            get { return (double)GetValue(EffectiveWidthProperty); }
            set { SetValue(EffectiveWidthProperty, value); }
        }

        public static readonly DependencyProperty EffectiveHeightProperty = DependencyProperty.Register("EffectiveHeight", typeof(double), typeof(DragRegion),
            new PropertyMetadata(EffectiveSizeChanged));

        public double EffectiveHeight
        {
            get { return (double)GetValue(EffectiveHeightProperty); }
            set { SetValue(EffectiveHeightProperty, value); }
        }

        /// <summary>
        /// A change in effective size can move the allowed extents, so the snap is reapplied.
        /// </summary>
        private static void EffectiveSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DragRegion)d).ApplyExtents();
        }

        public static readonly DependencyProperty MouseRootProperty = DependencyProperty.RegisterAttached("MouseRoot", typeof(UIElement), typeof(DragRegion),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static UIElement GetMouseRoot(DependencyObject dObj)
        {
            return (UIElement)dObj.GetValue(MouseRootProperty);
        }

        public static void SetMouseRoot(DependencyObject dObj, UIElement value)
        {
            dObj.SetValue(MouseRootProperty, value);
        }

        public event RoutedEventHandler DragCompleted
        {
            add { AddHandler(DragCompletedEvent, value); }
            remove { RemoveHandler(DragCompletedEvent, value); }
        }

        public static readonly RoutedEvent DragCompletedEvent = EventManager.RegisterRoutedEvent("DragCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragRegion));

        private void RaiseDragCompletedEvent()
        {
            var newEventArgs = new RoutedEventArgs(DragCompletedEvent);
            RaiseEvent(newEventArgs);
        }
        
        public event RoutedEventHandler DragStarted
        {
            add { AddHandler(DragStartedEvent, value); }
            remove { RemoveHandler(DragStartedEvent, value); }
        }

        public static readonly RoutedEvent DragStartedEvent = EventManager.RegisterRoutedEvent("DragStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragRegion));

        private void RaiseDragStartedEvent()
        {
            var newEventArgs = new RoutedEventArgs(DragStartedEvent);
            RaiseEvent(newEventArgs);
        }  
        
        public event RoutedEventHandler AutoScrollStarted
        {
            add { AddHandler(AutoScrollStartedEvent, value); }
            remove { RemoveHandler(AutoScrollStartedEvent, value); }
        }

        public static readonly RoutedEvent AutoScrollStartedEvent = EventManager.RegisterRoutedEvent("AutoScrollStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragRegion));

        public static readonly DependencyProperty AutoScrollRegionProperty = DependencyProperty.Register("AutoScrollRegion", typeof(DragRegion), typeof(DragRegion),
            new PropertyMetadata(null));

        public static readonly DependencyProperty AutoScrollBoundaryProperty = DependencyProperty.Register("AutoScrollBoundary", typeof(double), typeof(DragRegion),
            new PropertyMetadata(_autoScrollBoundaryDefault));

        private void RaiseAutoScrollStartedEvent()
        {
            var newEventArgs = new RoutedEventArgs(AutoScrollStartedEvent);
            RaiseEvent(newEventArgs);
        } 
        #endregion

        #region Cut and Paste Code...

        public static readonly RoutedEvent DragRegionTearOutEvent = EventManager.RegisterRoutedEvent(
        "DragRegionTearOut", RoutingStrategy.Bubble,
        typeof(DragRegionTearOutEventHandler), typeof(DragRegion));

        /// <summary>
        /// Add/Remove DragRegionTearOut event handler
        /// </summary>
        public event DragRegionTearOutEventHandler DragRegionTearOut
        {
            add { AddHandler(DragRegionTearOutEvent, value); }
            remove { RemoveHandler(DragRegionTearOutEvent, value); }
        }

        /// <summary>
        /// Raises the DragRegionTearOut event.
        /// </summary>
        /// <param name="originalSource">The item being torn out.</param>
        void RaiseDragRegionTearOutEvent(object originalSource)
        {
            RaiseEvent(new DragRegionTearOutEventArgs(DragRegionTearOutEvent, originalSource));
        }


        #endregion
    }



    /// <summary>
    /// ClickedPoint is taken relative to the main window at construction time, not relative to
    /// MouseRoot.
    /// </summary>
    public class DragRegionTearOutEventArgs : RoutedEventArgs
    {
        public Point ClickedPoint { get; private set; }
        public object SourceElement { get; private set; }

        public DragRegionTearOutEventArgs(RoutedEvent dragRegionTearOutEvent, object originalSource)
            : base(dragRegionTearOutEvent)
        {
            this.SourceElement = originalSource;
            this.ClickedPoint = Mouse.GetPosition(Application.Current.MainWindow);
        }
    }
}
