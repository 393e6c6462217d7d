using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Stacks children in uniform slots along Orientation and shifts them by LocationOffset. The
    /// shift is driven per frame by CompositionTarget.Rendering while a drag, easing or spring-back
    /// is in progress.
    /// </summary>
    public class DirectManipulationStackPanel : Panel
    {
        #region Private Members

        /// <summary>
        /// _w/_h are the slot size. _maxW/_maxH are the content extent on each axis; offsets run
        /// from the panel size minus this extent up to 0.
        /// </summary>
        private double _w;
        private double _maxW;
        private double _h;
        private double _maxH;
        private Point _startPosition;
        private Point _lastPosition;
        private Vector _speed;
        private bool _moved;

        // true while the left button is held down over the panel
        private bool _isDragging;

        // for CompositionTarget.Rendering registration so we can avoid adjusting the LocationOffset's value when nothing has happened
        private bool _handlerAssigned;

        // stores the handler to ensure that unassignment works as expected
        private EventHandler CompositionTarget_RenderingHandler;

        #endregion Private Members
        
        /// <summary>
        /// DirectManipulationStackPanel constructor
        /// </summary>
        public DirectManipulationStackPanel()
        {
            Initialized += DirectManipulationStackPanel_Initialized;
            // Preview events let the panel see the press before children such as buttons handle
            // it.
            PreviewMouseLeftButtonDown += DirectManipulationStackPanel_MouseLeftButtonDown;
            PreviewMouseLeftButtonUp += DirectManipulationStackPanel_MouseLeftButtonUp;
            CompositionTarget_RenderingHandler = CompositionTarget_Rendering;

            ClipToBounds = true;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            // A non-null transparent background makes the gaps between items hit-testable, so a
            // press there still starts a drag.
            Background = new SolidColorBrush(Colors.Transparent);
        }

        void DirectManipulationStackPanel_Initialized(object sender, System.EventArgs e)
        {
        }

        void DirectManipulationStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A drag starts only when the content overflows along the orientation axis, unless
            // DragContentWhenFullyVisible is set.
            if (DragContentWhenFullyVisible || 
                ((Orientation == System.Windows.Controls.Orientation.Horizontal && _maxW > ActualWidth) || 
                Orientation == System.Windows.Controls.Orientation.Vertical && _maxH > ActualHeight))
            {
                if (!_isDragging)
                {
                    _isDragging = true;

                    // Both positions start at the press point, so the first frame measures motion
                    // since the press.
                    _startPosition = _lastPosition = Mouse.GetPosition(this);
                    _moved = false;
                    
                    // Guarded so the handler is added once; a second += would run it twice per
                    // frame.
                    if (!_handlerAssigned) 
                    {
                        _handlerAssigned = true;
                        CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
                    }
                }
            }
        }

        void DirectManipulationStackPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                _isDragging = false;

                if (IsMouseCaptured)
                {
                    Mouse.Capture(null);
                }

                if (_lastPosition.X != Mouse.GetPosition(this).X)
                {
                    // Projects the flick by adding ten times the last frame's pointer delta to the
                    // current offset, then rounding to a whole slot. With _w = 100,
                    // LocationOffset.X = -230 and a last-frame move of 5 px left, -230 - 50 = -280
                    // rounds to -300. Math.Round rounds halves to even, so -2.5 slots gives -200.
                    var initialTargetX = _w * Math.Round((LocationOffset.X - (_lastPosition.X - Mouse.GetPosition(this).X) * 10) / _w);

                    // Clamps to the scroll range [ActualWidth - _maxW, 0], testing the upper bound
                    // first.
                    if (initialTargetX > 0)
                    {
                        TargetOffset = new Point(0, TargetOffset.Y);
                    }
                    else if (initialTargetX < ActualWidth - _maxW)
                    {
                        TargetOffset = new Point(ActualWidth - _maxW, TargetOffset.Y);
                    }
                    else
                    {
                        TargetOffset = new Point(initialTargetX, TargetOffset.Y);
                    }
                }
                else
                {
                    // The pointer did not move in the last frame, so there is no flick. The target
                    // stays where the content is, and the rendering handler only springs it back
                    // if it is past an edge.
                    TargetOffset = LocationOffset;
                }

                if (_lastPosition.Y != Mouse.GetPosition(this).Y)
                {
                    var initialTargetY = _h * Math.Round((LocationOffset.Y - (_lastPosition.Y - Mouse.GetPosition(this).Y) * 10) / _h);

                    if (initialTargetY > 0)
                    {
                        TargetOffset = new Point(TargetOffset.X, 0);
                    }
                    else if (initialTargetY < ActualHeight - _maxH)
                    {
                        TargetOffset = new Point(TargetOffset.X, ActualHeight - _maxH);
                    }
                    else
                    {
                        TargetOffset = new Point(TargetOffset.X, initialTargetY);
                    }

                    DebugInfo = "Moved: " + _moved.ToString() + ", y: " + initialTargetY.ToString() + ", Target y: " + TargetOffset.Y.ToString();
                }
                else
                {
                    TargetOffset = new Point(TargetOffset.X, LocationOffset.Y);
                    DebugInfo = "Moved: " + _moved.ToString() + ", last y: " + _lastPosition.Y.ToString() + ", cur y: " + Mouse.GetPosition(this).Y.ToString();

                }
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            var current = Mouse.GetPosition(this);
            if (_isDragging)
            {
                // Per-frame delta, positive when the pointer moves left or up. It is the amount
                // the offset must decrease to follow the pointer.
                _speed = _lastPosition - current;

                // Content stays put until the pointer leaves MovementThreshold of the press point
                // on either axis, so a tap still reaches the child as a click.
                if (!_moved)
                {
                    var v = _startPosition - current;
                    if (Math.Abs(v.X) > MovementThreshold || Math.Abs(v.Y) > MovementThreshold)
                        _moved = true;
                }

                if (_moved)
                {
                    switch (Orientation)
                    {
                        case System.Windows.Controls.Orientation.Horizontal:
                            // Past an edge and still pulling outward, only a tenth of the motion
                            // is applied, so a 20 px drag beyond the start moves the content 2 px.
                            if ((LocationOffset.X - _speed.X > 0 && _speed.X < 0) ||
                                (LocationOffset.X - _speed.X < ActualWidth - _maxW && _speed.X > 0))
                            {
                                LocationOffset = new Point(LocationOffset.X - _speed.X * 0.1, LocationOffset.Y);
                            }
                            else
                            {
                                LocationOffset = new Point(LocationOffset.X - _speed.X, LocationOffset.Y);
                            }
                            break;

                        case System.Windows.Controls.Orientation.Vertical:
                            
                            if ((LocationOffset.Y - _speed.Y > 0 && _speed.Y < 0) ||
                                (LocationOffset.Y - _speed.Y < ActualHeight - _maxH && _speed.Y > 0))
                            {
                                LocationOffset = new Point(LocationOffset.X, LocationOffset.Y - _speed.Y * 0.1);
                            }
                            else
                            {
                                LocationOffset = new Point(LocationOffset.X, LocationOffset.Y - _speed.Y);
                            }

                            break;
                    }

                    // Capture is taken only after the threshold, so a tap never captures the
                    // mouse. Once captured, the drag keeps tracking outside the panel and the
                    // button-up still arrives here.
                    if (!IsMouseCaptured)
                    {
                        Mouse.Capture(this);
                    }
                }
                // Updated on every frame, even before the threshold, so _speed and the release
                // projection see only the last frame's motion.
                _lastPosition = current;
            }
            else
            {
                if (LocationOffset != TargetOffset)
                {
                    // Eases toward TargetOffset by Inertia/2 of the remaining gap per frame. With
                    // the default 0.2, a 100 px gap becomes 90, then 81.
                    LocationOffset = new Point(
                        LocationOffset.X - ((LocationOffset.X - TargetOffset.X) * (Inertia * .5)),
                        LocationOffset.Y - ((LocationOffset.Y - TargetOffset.Y) * (Inertia * .5)));
                    // Geometric easing never reaches the target exactly, so it snaps within 1 px
                    // on both axes. Without the snap the handler would never be removed.
                    if (Math.Abs(LocationOffset.X - TargetOffset.X) < 1 && Math.Abs(LocationOffset.Y - TargetOffset.Y) < 1)
                    {
                        LocationOffset = TargetOffset;
                    }
                }
                else
                {
                    // The handler is removed only on a frame where neither axis is beyond an edge.
                    // Each correction closes Inertia of the overshoot.
                    var registered = true;
                    if (LocationOffset.X > .05)
                            // Using an epsilon
                    {
                        registered = false;
                        LocationOffset = new Point(LocationOffset.X - (LocationOffset.X * Inertia), LocationOffset.Y);
                    }
                    else if (LocationOffset.X < ActualWidth - _maxW - .05)
                            // Using an epsilon
                    {
                        registered = false;
                        LocationOffset = new Point(
                            LocationOffset.X - ((LocationOffset.X - (ActualWidth - _maxW)) * Inertia), LocationOffset.Y);
                    }

                    if (LocationOffset.Y > .05)
                            // Using an epsilon
                    {
                        registered = false;
                        LocationOffset = new Point(LocationOffset.X, LocationOffset.Y - (LocationOffset.Y * Inertia));
                    }
                    else if (LocationOffset.Y < ActualHeight - _maxH - .05) // Using an epsilon
                    {
                        registered = false;
                        LocationOffset = new Point(LocationOffset.X,
                                                   LocationOffset.Y -
                                                   ((LocationOffset.Y - (ActualHeight - _maxH)) * Inertia));
                    }

                    if (registered)
                    {
                        _handlerAssigned = false;
                        CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                    }
                    // Keeps the target equal to the moving location, so spring-back frames stay in
                    // this branch instead of easing back to an older target.
                    TargetOffset = LocationOffset;
                }
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double maxW = 0;
            double maxH = 0;

            // Every child must be a FrameworkElement, or the cast in this loop throws. This first
            // pass sums sizes into the extent and records the largest slot.
            foreach (FrameworkElement fe in InternalChildren)
            {
                fe.Measure(availableSize);

                maxW += fe.DesiredSize.Width + fe.Margin.Left + fe.Margin.Right;
                maxH += fe.DesiredSize.Height + fe.Margin.Top + fe.Margin.Bottom;
                // The slot keeps the largest child size, margins included, seen on any measure.
                if (_w < fe.DesiredSize.Width + fe.Margin.Left + fe.Margin.Right)
                    _w = fe.DesiredSize.Width + fe.Margin.Left + fe.Margin.Right;

                if (_h < fe.DesiredSize.Height + fe.Margin.Top + fe.Margin.Bottom)
                    _h = fe.DesiredSize.Height + fe.Margin.Top + fe.Margin.Bottom;
            }

            switch (Orientation)
            {
                case System.Windows.Controls.Orientation.Vertical:
                    // An unconstrained cross axis collapses to the slot width, so the returned
                    // size is never infinite.
                    if (double.IsInfinity(availableSize.Width))
                    {
                        availableSize = new Size(_w, availableSize.Height);
                        _maxW = availableSize.Width;
                    }
                    else if (_w < availableSize.Width)
                    {
                        // Without StretchContent the panel shrinks to the slot; with it the slot
                        // widens to fill the available width.
                        if (!StretchContent)
                        {
                            availableSize = new Size(_w, availableSize.Height);
                            _maxW = availableSize.Width;
                        }
                        else
                        {
                            _w = availableSize.Width;
                            _maxW = _w;
                        }
                    }
                    else
                    {
                        _maxW = availableSize.Width;
                    }

                    // The panel is never taller than the stacked content. _maxH keeps the full sum
                    // as the scroll extent.
                    if (availableSize.Height > maxH)
                    {
                        availableSize = new Size(availableSize.Width, maxH);
                    }
                    _maxH = maxH;
                    break;

                case System.Windows.Controls.Orientation.Horizontal:
                    if (double.IsInfinity(availableSize.Height))
                    {
                        availableSize = new Size(availableSize.Width, _h);
                        _maxH = availableSize.Height;
                    }
                    else if (_h < availableSize.Height)
                    {
                        if (!StretchContent)
                        {
                            availableSize = new Size(availableSize.Width, _h);
                            _maxH = availableSize.Height;
                        }
                        else
                        {
                            _h = availableSize.Height;
                            _maxH = _h;
                        }
                    }
                    else
                    {
                        _maxH = availableSize.Height;
                    }

                    if (availableSize.Width > maxW)
                    {
                        availableSize = new Size(maxW, availableSize.Height);
                    }
                    _maxW = maxW;

                    break;
            }

            // Re-measures children with the final size.
            foreach (FrameworkElement fe in InternalChildren)
            {
                fe.Measure(availableSize);
            }

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            switch (Orientation)
            {
                case System.Windows.Controls.Orientation.Horizontal:
                    {
                        for (var i = 0; i < InternalChildren.Count; i++)
                        {
                            var child = InternalChildren[i];
                            if (child != null)
                            {
                                // Each child gets a uniform _w by _h slot at i * _w, shifted by
                                // LocationOffset. LocationOffset is AffectsArrange, so each
                                // animation frame re-arranges without re-measuring.
                                child.Arrange(new Rect(LocationOffset.X + (i * _w), LocationOffset.Y, _w, _h));
                            }
                        }
                        break;
                    }

                case System.Windows.Controls.Orientation.Vertical:
                    {
                        for (var i = 0; i < InternalChildren.Count; i++)
                        {
                            var child = InternalChildren[i];
                            if (child != null)
                            {
                                child.Arrange(new Rect(LocationOffset.X, LocationOffset.Y + (i * _h), _w, _h));
                            }
                        }
                        break;
                    }
            }

            // Runs after every arrange, so the edge values follow each offset change. These
            // properties are AffectsArrange, so a changed value requests one more arrange pass,
            // which settles once the values repeat.
            CheckEdgeBoundaries();

            return finalSize;
        }
        
        /// <summary>
        /// Reports how much of the list is hidden past each end as a fraction of EdgeItemFadeNumber
        /// slots, from 0 to 1.
        /// </summary>
        private void CheckEdgeBoundaries()
        {
            switch (Orientation)
            {
                case System.Windows.Controls.Orientation.Horizontal:
                    {
                        // Everything fits, so nothing is hidden at either end.
                        if (InternalChildren.Count * _w <= ActualWidth)
                        {
                            ShowingListBegin = ShowingListEnd = 0;
                            return;
                        }

                        if (LocationOffset.X >= 0)
                        {
                            ShowingListBegin = 0;
                        }
                        else
                        {
                            // With _w = 100 and EdgeItemFadeNumber = 2, an offset of -50 gives
                            // 0.25, and -200 or beyond gives 1. An EdgeItemFadeNumber of 0 divides
                            // a positive value by zero, so the result clamps to 1.
                            ShowingListBegin = Math.Min(1.0, Math.Abs(LocationOffset.X) / (EdgeItemFadeNumber * _w));
                        }

                        if (LocationOffset.X <= ActualWidth - (InternalChildren.Count * _w))
                        {
                            ShowingListEnd = 0;
                        }
                        else
                        {
                            // Measured from the furthest scroll position. Ten items of 100 in a
                            // 400-wide panel end at -600, so an offset of -500 gives 100 / 200 =
                            // 0.5.
                            ShowingListEnd =
                                Math.Min(1.0,
                                         (LocationOffset.X - (ActualWidth - (InternalChildren.Count * _w))) /
                                         (EdgeItemFadeNumber * _w));
                        }
                    }
                    break;
                case System.Windows.Controls.Orientation.Vertical:
                    {
                        if (InternalChildren.Count * _h <= ActualHeight)
                        {
                            ShowingListBegin = ShowingListEnd = 0;
                            return;
                        }

                        if (LocationOffset.Y >= 0)
                        {
                            ShowingListBegin = 0;
                        }
                        else
                        {
                            ShowingListBegin = Math.Min(1.0, Math.Abs(LocationOffset.Y) / (EdgeItemFadeNumber * _h));
                        }

                        if (LocationOffset.Y <= ActualHeight - (InternalChildren.Count * _h))
                        {
                            ShowingListEnd = 0;
                        }
                        else
                        {
                            ShowingListEnd =
                                Math.Min(1.0,
                                         (LocationOffset.Y - (ActualHeight - (InternalChildren.Count * _h))) /
                                         (EdgeItemFadeNumber * _h));
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #region DependencyProperties

        /// <summary>
        /// Shift applied to all children. It is 0 when the first item is at the leading edge and
        /// goes negative as the content scrolls forward.
        /// </summary>
        public static readonly DependencyProperty LocationOffsetProperty =
            DependencyProperty.Register("LocationOffset",
                                        typeof (Point),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(
                                            new Point(0, 0),
                                            FrameworkPropertyMetadataOptions.AffectsArrange));

        public Point LocationOffset
        {
            get { return (Point) GetValue(LocationOffsetProperty); }
            set { SetValue(LocationOffsetProperty, value); }
        }

        /// <summary>
        /// Where the content settles after release. It is not AffectsArrange because only the
        /// rendering handler reads it.
        /// </summary>
        public static readonly DependencyProperty TargetOffsetProperty =
            DependencyProperty.Register("TargetOffset",
                                        typeof (Point),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(new Point(0, 0)));

        public Point TargetOffset
        {
            get { return (Point) GetValue(TargetOffsetProperty); }
            set { SetValue(TargetOffsetProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
                                        typeof (Orientation),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(
                                            System.Windows.Controls.Orientation.Vertical,
                                            FrameworkPropertyMetadataOptions.AffectsArrange));

        public Orientation Orientation
        {
            get { return (Orientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Fraction of the remaining gap closed per frame: Inertia/2 when easing to TargetOffset,
        /// the full Inertia when springing back. At 0 the content never arrives and the rendering
        /// handler stays registered.
        /// </summary>
        public static readonly DependencyProperty InertiaProperty =
            DependencyProperty.Register("Inertia",
                                        typeof (double),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.AffectsArrange));

        public double Inertia
        {
            get { return (double) GetValue(InertiaProperty); }
            set { SetValue(InertiaProperty, value); }
        }

        public static readonly DependencyProperty StretchContentProperty =
            DependencyProperty.Register("StretchContent",
                                        typeof (bool),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(
                                            false,
                                            FrameworkPropertyMetadataOptions.AffectsArrange));

        public bool StretchContent
        {
            get { return (bool) GetValue(StretchContentProperty); }
            set { SetValue(StretchContentProperty, value); }
        }

        /// <summary>
        /// Per-axis distance in device-independent pixels before a press becomes a drag.
        /// </summary>
        public static readonly DependencyProperty MovementThresholdProperty =
            DependencyProperty.Register("MovementThreshold",
                                        typeof (double),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(2.0));

        public double MovementThreshold
        {
            get { return (double) GetValue(MovementThresholdProperty); }
            set { SetValue(MovementThresholdProperty, value); }
        }

        public static readonly DependencyProperty DragContentWhenFullyVisibleProperty =
            DependencyProperty.Register("DragContentWhenFullyVisible",
                                        typeof (bool),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(
                                            false,
                                            FrameworkPropertyMetadataOptions.AffectsArrange));

        public bool DragContentWhenFullyVisible
        {
            get { return (bool) GetValue(DragContentWhenFullyVisibleProperty); }
            set { SetValue(DragContentWhenFullyVisibleProperty, value); }
        }

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex",
                                        typeof (int),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(-1, OnSelectedIndexChanged));

        public int SelectedIndex
        {
            get { return (int) GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private static void OnSelectedIndexChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var direct = d as DirectManipulationStackPanel;
            // -1 means no selection. Any other value must be a valid child index, or the indexer
            // throws.
            if (direct.SelectedIndex == -1)
                return;

            // Uses the child's ActualWidth/ActualHeight as the slot size. It compares against
            // TargetOffset, so a selection made mid-animation builds on the pending target. The
            // Abs calls assume the target is at or below 0.
            var fe = direct.InternalChildren[direct.SelectedIndex] as FrameworkElement;

            switch (direct.Orientation)
            {
                case System.Windows.Controls.Orientation.Horizontal:
                    // The item starts before the visible area. The expression reduces to
                    // TargetOffset.X + |TargetOffset.X| - i * width, which for a non-positive
                    // target is -i * width and aligns the item with the leading edge. Width 100,
                    // target -350 and index 2 give -200.
                    if (((direct.SelectedIndex * fe.ActualWidth) < Math.Abs(direct.TargetOffset.X)))
                    {
                        direct.TargetOffset = new Point(
                            direct.TargetOffset.X + fe.ActualWidth -
                            (fe.ActualWidth - (Math.Abs(direct.TargetOffset.X) - direct.SelectedIndex * fe.ActualWidth)),
                            direct.TargetOffset.Y);
                        if (!direct._handlerAssigned)
                        {
                            direct._handlerAssigned = true;
                            CompositionTarget.Rendering += direct.CompositionTarget_RenderingHandler;
                        }
                    }
                    else if (((direct.SelectedIndex * fe.ActualWidth) + fe.ActualWidth - Math.Abs(direct.TargetOffset.X)) >
                             direct.ActualWidth)
                    {
                        // The item ends past the trailing edge, so its far edge is aligned with
                        // the panel's. A 400-wide panel and index 5 of width 100 give 400 - 600 =
                        // -200.
                        direct.TargetOffset = new Point(
                            direct.ActualWidth - (direct.SelectedIndex * fe.ActualWidth + fe.ActualWidth),
                            direct.TargetOffset.Y);
                        if (!direct._handlerAssigned)
                        {
                            direct._handlerAssigned = true;
                            CompositionTarget.Rendering += direct.CompositionTarget_RenderingHandler;
                        }
                    }
                    break;

                case System.Windows.Controls.Orientation.Vertical:
                    {
                        var assigned = false;
                        if (((direct.SelectedIndex * fe.ActualHeight) < Math.Abs(direct.TargetOffset.Y)))
                        {
                            direct.TargetOffset = new Point(direct.TargetOffset.X,
                                                            direct.TargetOffset.Y + fe.ActualHeight -
                                                            (fe.ActualHeight -
                                                             (Math.Abs(direct.TargetOffset.Y) -
                                                              direct.SelectedIndex * fe.ActualHeight)));

                            if (direct.TargetOffset.Y > 0)
                            {
                                direct.TargetOffset = new Point(direct.TargetOffset.X, 0);
                            }

                            assigned = true;
                        }
                        else if (((direct.SelectedIndex * fe.ActualHeight) + fe.ActualHeight -
                                  Math.Abs(direct.TargetOffset.Y)) >
                                 direct.ActualHeight)
                        {
                            direct.TargetOffset = new Point(direct.TargetOffset.X,
                                                            direct.ActualHeight -
                                                            (direct.SelectedIndex * fe.ActualHeight + fe.ActualHeight));
                            assigned = true;
                        }

                        // Keeps the target inside the scroll range. If the content's bottom would
                        // sit at or above the panel's, the target is pinned to the last full page;
                        // if everything fits, it goes back to 0.
                        if (direct.TargetOffset.Y < 0)
                        {
                            if (direct.Children.Count * fe.ActualHeight > direct.ActualHeight)
                            {
                                var maxDif = (direct.Children.Count * fe.ActualHeight) + direct.TargetOffset.Y;
                                if (maxDif <= direct.ActualHeight)
                                {
                                    direct.TargetOffset = new Point(direct.TargetOffset.X,
                                                                    -((direct.Children.Count * fe.ActualHeight) -
                                                                      direct.ActualHeight));
                                    assigned = true;
                                }
                            }
                            else
                            {
                                direct.TargetOffset = new Point(direct.TargetOffset.X, 0);
                                assigned = true;
                            }
                        }

                        // Registers only when a new target was set and the handler is not already
                        // running.
                        if (!direct._handlerAssigned)
                        {
                            if (assigned)
                            {
                                direct._handlerAssigned = true;
                                CompositionTarget.Rendering += direct.CompositionTarget_RenderingHandler;
                            }
                        }
                    }
                    break;
            }
        }

        public static readonly DependencyProperty ShowingListBeginProperty =
            DependencyProperty.Register("ShowingListBegin",
                                        typeof (double),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ShowingListBegin
        {
            get { return (double) GetValue(ShowingListBeginProperty); }
            set { SetValue(ShowingListBeginProperty, value); }
        }

        public static readonly DependencyProperty ShowingListEndProperty =
            DependencyProperty.Register("ShowingListEnd",
                                        typeof (double),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ShowingListEnd
        {
            get { return (double) GetValue(ShowingListEndProperty); }
            set { SetValue(ShowingListEndProperty, value); }
        }

        public static readonly DependencyProperty EdgeItemFadeNumberProperty =
            DependencyProperty.Register("EdgeItemFadeNumber",
                                        typeof (int),
                                        typeof (DirectManipulationStackPanel),
                                        new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.AffectsArrange));

        public int EdgeItemFadeNumber
        {
            get { return (int) GetValue(EdgeItemFadeNumberProperty); }
            set { SetValue(EdgeItemFadeNumberProperty, value); }
        }

        public static readonly DependencyProperty DebugInfoProperty =
            DependencyProperty.Register("DebugInfo", typeof (string), typeof (DirectManipulationStackPanel));

        public string DebugInfo
        {
            get { return (string) GetValue(DebugInfoProperty); }
            set { SetValue(DebugInfoProperty, value); }
        }

        #endregion DependencyProperties
    }
}
