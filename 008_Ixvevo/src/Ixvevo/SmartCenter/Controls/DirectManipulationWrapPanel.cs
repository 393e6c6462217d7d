using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Lays children out in equal cells, each as wide as the widest and as tall as the tallest
    /// child measured so far. Horizontal fills rows left to right and scrolls vertically. Vertical
    /// fills columns top to bottom and scrolls horizontally. LocationOffset is the scroll position:
    /// 0 at the start and negative when scrolled forward. The lowest value in range is the viewport
    /// size minus the content size.
    /// </summary>
    public class DirectManipulationWrapPanel : Panel, IDirectManipulationPanel
    {
        /// <summary>
        /// Holds each child's cell origin before scrolling. It is stored as a local value, so
        /// MeasureOverride can use ReadLocalValue to tell children that have been placed from those
        /// that have not.
        /// </summary>
        private static readonly DependencyProperty ChildLocationProperty = DependencyProperty.RegisterAttached("ChildLocation", typeof(Point), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(new Point()));
        public static readonly DependencyProperty DragContentWhenFullyVisibleProperty = DependencyProperty.Register("DragContentWhenFullyVisible", typeof(bool), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty EdgeItemFadeNumberProperty = DependencyProperty.Register("EdgeItemFadeNumber", typeof(int), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty InertiaProperty = DependencyProperty.Register("Inertia", typeof(double), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(0.3, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// AffectsArrange, so every change of the scroll position re-arranges the children and
        /// recomputes the edge fades. TargetOffset has no such flag: the render loop moves
        /// LocationOffset toward it.
        /// </summary>
        public static readonly DependencyProperty LocationOffsetProperty = DependencyProperty.Register("LocationOffset", typeof(double), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Distance in device-independent pixels from the press point before a press counts as a
        /// drag. Below it, the mouse is not captured, so a tap still reaches the child.
        /// </summary>
        public static readonly DependencyProperty MovementThresholdProperty = DependencyProperty.Register("MovementThreshold", typeof(double), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(2.0));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(-1, OnSelectedIndexChanged));
        public static readonly DependencyProperty ShowingListBeginProperty = DependencyProperty.Register("ShowingListBegin", typeof(double), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty ShowingListEndProperty = DependencyProperty.Register("ShowingListEnd", typeof(double), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty TargetOffsetProperty = DependencyProperty.Register("TargetOffset", typeof(double), typeof(DirectManipulationWrapPanel), new FrameworkPropertyMetadata(0.0));
        // Fields
        private bool _childLocationInvalidated;
        /// <summary>
        /// _h and _w only ever grow. Children that shrink keep the larger cell.
        /// </summary>
        private double _h;
        /// <summary>
        /// Guards against adding the Rendering handler twice.
        /// </summary>
        private bool _handlerAssigned;
        private bool _isDragging;
        private Point _lastPosition;
        private bool _moved;
        private int _numColumns;
        private int _numRows;
        private double _speed;
        private Point _startPosition;
        private double _w;

        /// <summary>
        /// Kept in a field so that the same delegate instance can be removed from the static
        /// CompositionTarget.Rendering event.
        /// </summary>
        private EventHandler CompositionTarget_RenderingHandler;

        // Methods
        public DirectManipulationWrapPanel()
        {
            // Preview events let the panel see a press even when a child handles the mouse event.
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonUp);
            CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);

            ClipToBounds = true;
            // A transparent brush makes empty areas hit-testable, so a drag can start between
            // items.
            Background = new SolidColorBrush(Colors.Transparent);
            this.Unloaded += new RoutedEventHandler(DirectManipulationWrapPanel_Unloaded);
            this.Loaded += new RoutedEventHandler(DirectManipulationWrapPanel_Loaded);
        }

        public double LocationOffset
        {
            get { return (double)GetValue(LocationOffsetProperty); }
            set { SetValue(LocationOffsetProperty, value); }
        }

        public double TargetOffset
        {
            get { return (double)GetValue(TargetOffsetProperty); }
            set { SetValue(TargetOffsetProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Inertia
        {
            get { return (double)GetValue(InertiaProperty); }
            set { SetValue(InertiaProperty, value); }
        }

        public double MovementThreshold
        {
            get { return (double)GetValue(MovementThresholdProperty); }
            set { SetValue(MovementThresholdProperty, value); }
        }

        public bool DragContentWhenFullyVisible
        {
            get { return (bool)GetValue(DragContentWhenFullyVisibleProperty); }
            set { SetValue(DragContentWhenFullyVisibleProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public double ShowingListBegin
        {
            get { return (double)GetValue(ShowingListBeginProperty); }
            set { SetValue(ShowingListBeginProperty, value); }
        }

        public double ShowingListEnd
        {
            get { return (double)GetValue(ShowingListEndProperty); }
            set { SetValue(ShowingListEndProperty, value); }
        }

        public int EdgeItemFadeNumber
        {
            get { return (int)GetValue(EdgeItemFadeNumberProperty); }
            set { SetValue(EdgeItemFadeNumberProperty, value); }
        }

        void DirectManipulationWrapPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate with the same target and method compares equal, so -= removes the
            // handler added in the constructor.
            this.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonUp);
            // _handlerAssigned stays set, so Loaded resumes a loop that was still running.
            if (_handlerAssigned && CompositionTarget_RenderingHandler != null)
            {
                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
            }
            if (CompositionTarget_RenderingHandler != null)
            {
                if (CompositionTarget_RenderingHandler.GetInvocationList().Length > 0)
                {
                    foreach (var d in CompositionTarget_RenderingHandler.GetInvocationList())
                    {
                        EventHandler item = (EventHandler)d;
                        CompositionTarget_RenderingHandler -= item;
                    }
                }
            }
            if (CompositionTarget_RenderingHandler != null)
            {
                CompositionTarget_RenderingHandler = null;
            }
        }

        void DirectManipulationWrapPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps a single subscription when the handlers are still attached.
            this.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonDown);
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonUp);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.DirectManipulationWrapPanel_MouseLeftButtonUp);
            if (CompositionTarget_RenderingHandler == null)
            {
                CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
            }
            if (_handlerAssigned)
            {
                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
            }
        }

        #region IDirectManipulationPanel Members

        public void ScrollToTop()
        {
            LocationOffset = 0;
        }

        /// <summary>
        /// Requires a completed arrange pass, because integer division by _numColumns or _numRows
        /// throws on 0, and a Parent that is a FrameworkElement. SelectedIndex 7 with 3 columns is
        /// row 7/3 = 2, and that row's far edge is 2*100+100 = 300 for 100-high items.
        /// </summary>
        public void ScrollToBottom()
        {
            if (InternalChildren.Count < 1)
            {
                return;
            }

            var child = InternalChildren[0] as FrameworkElement;
            if (child == null)
            {
                return;
            }

            switch (Orientation)
            {
                case Orientation.Horizontal:

                    LocationOffset = ((FrameworkElement)Parent).ActualHeight - (((SelectedIndex / _numColumns) * child.ActualHeight) + child.ActualHeight);

                    break;
                case Orientation.Vertical:

                    LocationOffset = ((FrameworkElement)Parent).ActualWidth - (((SelectedIndex / _numRows) * child.ActualWidth) + child.ActualWidth);

                    break;
            }
        }

        #endregion

        private void DirectManipulationWrapPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging only starts when the content overflows along the scroll axis, unless
            // DragContentWhenFullyVisible is set. For example, 3 rows of 100 in a 250-high panel
            // gives 300 > 250, so dragging is enabled.
            if (DragContentWhenFullyVisible || (Orientation == Orientation.Horizontal && (_h * _numRows) > ActualHeight) || (Orientation == Orientation.Vertical && (_w * _numColumns) > ActualWidth))
            {
                if (!_isDragging)
                {
                    _isDragging = true;
                    // Start and last positions are equal, so the first frame reports zero
                    // movement.
                    _startPosition = _lastPosition = Mouse.GetPosition(this);
                    _moved = false;
                    // The same loop also animates the snap after release, and it removes itself
                    // once everything has settled.
                    if (!_handlerAssigned)
                    {
                        _handlerAssigned = true;
                        CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
                    }
                }
            }
        }
        /// <summary>
        /// Projects the last frame's movement ten times forward, rounds the result to whole cells
        /// and clamps it to the scroll range. For example, with _h 100, offset -130 and a 4 px
        /// upward move: -130 - 40 = -170, -1.7 rounds to -2, giving a target of -200. Math.Round
        /// rounds halves to even, so -2.5 becomes -2.
        /// </summary>
        private void DirectManipulationWrapPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                _isDragging = false;
                if (IsMouseCaptured)
                {
                    Mouse.Capture(null);
                }
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        // No movement in the final frame means the position is kept as it is,
                        // without snapping.
                        if (_lastPosition.Y != Mouse.GetPosition(this).Y)
                        {
                            TargetOffset = (_h * Math.Round(((LocationOffset - ((_lastPosition.Y - Mouse.GetPosition(this).Y) * 10)) / _h)));
                            if (TargetOffset > 0)
                            {
                                TargetOffset = 0;
                            } else if (TargetOffset < Math.Min(0, ActualHeight - (_numRows * _h)))
                            {
                                TargetOffset = Math.Min(0, ActualHeight - (_numRows * _h));
                            }
                        } else
                        {
                            TargetOffset = LocationOffset;
                        }
                        break;
                    case Orientation.Vertical:
                        if (_lastPosition.X != Mouse.GetPosition(this).X)
                        {
                            TargetOffset = (_w * Math.Round(((LocationOffset - ((_lastPosition.X - Mouse.GetPosition(this).X) * 10)) / _w)));
                            if (TargetOffset > 0)
                            {
                                TargetOffset = 0;
                            } else if (TargetOffset < Math.Min(0, ActualWidth - (_numColumns * _w)))
                            {
                                TargetOffset = Math.Min(0, ActualWidth - (_numColumns * _w));
                            }
                        } else
                        {
                            TargetOffset = LocationOffset;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Per-frame loop. While dragging, the offset follows the pointer, at 10% speed past either
        /// end. After release, it eases toward TargetOffset, then springs back any overscroll and
        /// unsubscribes.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_isDragging)
            {
                if (!_moved)
                {
                    // Measured from the press point. Once the threshold is crossed, _moved stays
                    // true until the next press.
                    Vector vector = _startPosition - Mouse.GetPosition(this);
                    if ((Math.Abs(vector.X) > MovementThreshold) || (Math.Abs(vector.Y) > MovementThreshold))
                    {
                        _moved = true;
                    }
                }
                Orientation orientatlon = Orientation;
                double num;
                switch (orientatlon)
                {
                    case Orientation.Horizontal:
                        if (_moved)
                        {
                            Point point = Mouse.GetPosition(this);
                            num = point.Y;
                            // Pointer movement since the last frame. It is positive when the
                            // pointer moves up, which scrolls forward.
                            _speed = _lastPosition.Y - num;
                            // This is true when the offset is already past the start and the
                            // pointer pulls further back, or past the end and pushes further on. A
                            // 20 px pull while at offset 10 then moves only 2 px.
                            if ((LocationOffset - _speed) > 0 && _speed < 0 || (LocationOffset - _speed) < (ActualHeight - (_numRows * _h)) && _speed > 0)
                            {
                                LocationOffset -= (_speed) * 0.1;
                            }
                            else
                            {
                                LocationOffset -= (_speed);
                            }
                            // Capture starts only after the threshold, so that a tap stays a click
                            // on the child.
                            if (!IsMouseCaptured)
                            {
                                Mouse.Capture(this);
                            }
                        }
                        break;
                    case Orientation.Vertical:
                        if (_moved)
                        {
                            num = Mouse.GetPosition(this).X;
                            _speed = _lastPosition.X - num;
                            if ((LocationOffset - _speed) > 0 && _speed < 0 || (LocationOffset - _speed) < (ActualWidth - (_numColumns * _w)) && _speed > 0)
                            {
                                LocationOffset -= _speed * 0.1;
                            }
                            else
                            {
                                LocationOffset -= _speed;
                            }
                            if (!IsMouseCaptured)
                            {
                                Mouse.Capture(this);
                            }
                        }
                        break;
                }
                // Updated on every frame, even below the threshold, so the first moving frame uses
                // one frame's movement rather than the whole distance since the press.
                _lastPosition = Mouse.GetPosition(this);

            }else{
                if (LocationOffset != TargetOffset)
                {
                    // Covers Inertia*0.5 of the remaining distance on each frame. The default 0.3
                    // gives 15%: 100 px becomes 85, then 72.25, and so on. Below 1 px the offset
                    // lands exactly on the target. Inertia between 0 and 2 approaches without
                    // overshoot. At 0 the offset never reaches the target.
                    LocationOffset -= (LocationOffset - TargetOffset) * (Inertia * 0.5);
                    if (Math.Abs(LocationOffset - TargetOffset) < 1)
                    {
                        LocationOffset = TargetOffset;
                    }
                }
                else
                {
                    // Once at the target, overscroll shrinks by Inertia of its size on each frame.
                    // Within 0.05 px of the range the loop stops.
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            if (LocationOffset > 0.05)
                            {
                                LocationOffset -= LocationOffset * Inertia;
                            }
                            else if (LocationOffset < Math.Min(0, ActualHeight - _numRows * _h) - 0.05)
                            {
                                LocationOffset -= (LocationOffset - Math.Min(0, ActualHeight - _numRows * _h)) * Inertia;
                            }
                            else
                            {
                                _handlerAssigned = false;
                                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                            }
                            break;
                        case Orientation.Vertical:
                            if (LocationOffset > 0.05)
                            {
                                LocationOffset -= LocationOffset * Inertia;
                            }
                            else if (LocationOffset < Math.Min(0, ActualWidth - _numColumns * _w) - 0.05)
                            {
                                LocationOffset -= (LocationOffset - Math.Min(0, ActualWidth - _numColumns * _w)) * Inertia;
                            }
                            else
                            {
                                _handlerAssigned = false;
                                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                            }
                            break;
                    }
                    // Keeps the target equal to the offset, so the next frame comes back to this
                    // branch instead of the easing one.
                    TargetOffset = LocationOffset;
                }
            }
        }

        /// <summary>
        /// Children that have already been placed are measured only if their cell, before
        /// scrolling, overlaps the available size along the scroll axis. Children that have not
        /// been placed are always measured.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _childLocationInvalidated = true;
            foreach (FrameworkElement element in InternalChildren)
            {
                if (element.ReadLocalValue(ChildLocationProperty) != DependencyProperty.UnsetValue)
                {
                    var loc = (Point)element.ReadLocalValue(ChildLocationProperty);
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            if (loc.Y + _h > 0 && loc.Y < availableSize.Height)
                            {
                                element.Measure(availableSize);
                                if (element.DesiredSize.Width > _w)
                                {
                                    _w = element.DesiredSize.Width;
                                }
                                if (element.DesiredSize.Height > _h)
                                {
                                    _h = element.DesiredSize.Height;
                                }
                                continue;
                            }
                            continue;
                        case Orientation.Vertical:
                            if (loc.X + _w > 0 && loc.X < availableSize.Width)
                            {
                                element.Measure(availableSize);
                                if (element.DesiredSize.Width > _w)
                                {
                                    _w = element.DesiredSize.Width;
                                }
                                if (element.DesiredSize.Height > _h)
                                {
                                    _h = element.DesiredSize.Height;
                                }
                                continue;
                            }
                            continue;
                    }
                    continue;
                }
                element.Measure(availableSize);
                if (element.DesiredSize.Width > _w)
                {
                    _w = element.DesiredSize.Width;
                }
                if (element.DesiredSize.Height > _h)
                {
                    _h = element.DesiredSize.Height;
                }

            }
            // An infinite size, for example inside a StackPanel, requests one cell. Otherwise the
            // panel claims all the space offered.
            if (double.IsInfinity(availableSize.Width))
            {
                availableSize.Width = _w;
            }
            if (double.IsInfinity(availableSize.Height))
            {
                availableSize.Height = _h;
            }
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_childLocationInvalidated)
            {
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        // Panel width 1000 and _w 300 give 3 columns. With 10 children that makes
                        // ceil(10/3.0) = 4 rows.
                        _numColumns = Math.Max(1, (int)(finalSize.Width / _w));
                        _numRows = (int)Math.Ceiling((double)InternalChildren.Count / (double)_numColumns);
                        break;
                    case Orientation.Vertical:
                        _numRows = Math.Max(1, (int)(finalSize.Height / _h));
                        _numColumns = (int)Math.Ceiling((double)InternalChildren.Count / (double)_numRows);
                        break;
                }
                int num = 0;
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        for (int j = 0; j < _numRows; j++)
                        {
                            for (int k = 0; k < _numColumns; k++)
                            {
                                if (num < InternalChildren.Count)
                                {
                                    UIElement item = InternalChildren[num] as UIElement;
                                    if (item != null)
                                    {
                                        // Row-major order: child n goes to column n % columns and
                                        // row n / columns. Child 7 with 3 columns lands at (_w,
                                        // 2*_h).
                                        item.SetValue(ChildLocationProperty, new Point(k * _w, j * _h));
                                    }
                                }
                                num++;
                            }
                        }
                        break;
                    case Orientation.Vertical:
                        for (int i = 0; i < _numColumns; i++)
                        {
                            for (int k = 0; k < _numRows; k++)
                            {
                                if (num < InternalChildren.Count)
                                {
                                    UIElement item = InternalChildren[num] as UIElement;
                                    if (item != null)
                                    {
                                        // Column-major order: child n goes to column n / rows and
                                        // row n % rows.
                                        item.SetValue(ChildLocationProperty, new Point(i * _w, k * _h));
                                    }
                                }
                                num++;
                            }
                        }
                        break;
                }
                _childLocationInvalidated = false;
            }
            // The offset is applied along the scroll axis only. Children whose cell lies outside
            // the cross-axis extent are not arranged in this pass. ClipToBounds hides the parts
            // that are scrolled out of view.
            foreach (FrameworkElement child in InternalChildren)
            {
                Point point = (Point)child.ReadLocalValue(ChildLocationProperty);

                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        if (point.X + _w > 0d && point.X < finalSize.Width)
                        {
                            child.Arrange(new Rect(point.X, LocationOffset + point.Y, _w, _h));
                        }
                        break;
                    case Orientation.Vertical:
                        if (point.Y + _h > 0d && point.Y < finalSize.Height)
                        {
                            child.Arrange(new Rect(LocationOffset + point.X, point.Y, _w, _h));
                        }
                        break;
                }
            }
            // Runs after every arrange pass, so the fades follow each change of LocationOffset.
            CheckEdgeBoundaries();
            return finalSize;
        }
        /// <summary>
        /// Each fade is the distance scrolled from that end, measured in EdgeItemFadeNumber cells
        /// and capped at 1. For example, _h 100, fade 2 and offset -50 give a begin value of 0.25.
        /// Both fades are 0 when the content fits. An EdgeItemFadeNumber of 0 divides to infinity,
        /// which the cap turns into 1.
        /// </summary>
        private void CheckEdgeBoundaries()
        {
            switch (Orientation)
            {
                case Orientation.Horizontal:

                    if (_numRows * _h <= ActualHeight)
                    {
                        ShowingListBegin = ShowingListEnd = 0;
                        return;
                    }

                    if (LocationOffset >= 0)
                    {
                        ShowingListBegin = 0;
                    } else
                    {
                        ShowingListBegin = Math.Min(1, -LocationOffset / (EdgeItemFadeNumber * _h));
                    }

                    if (LocationOffset <= ActualHeight - _numRows * _h)
                    {
                        ShowingListEnd = 0;
                    } else
                    {
                        ShowingListEnd = Math.Min(1, (LocationOffset - (ActualHeight - _numRows * _h)) / (EdgeItemFadeNumber * _h));
                    }
                    break;
                case Orientation.Vertical:

                    if (_numColumns * _w <= ActualWidth)
                    {
                        ShowingListBegin = ShowingListEnd = 0;
                        return;
                    }

                    if (LocationOffset >= 0)
                    {
                        ShowingListBegin = 0;
                    }
                    else
                    {
                        ShowingListBegin = Math.Min(1, Math.Abs(LocationOffset) / (EdgeItemFadeNumber * _w));
                    }

                    if (LocationOffset <= ActualWidth - _numColumns * _w)
                    {
                        ShowingListEnd = 0;
                    }
                    else
                    {
                        ShowingListEnd = Math.Min(1, (LocationOffset - (ActualWidth - _numColumns * _w)) / (EdgeItemFadeNumber * _w));
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores a local value, so MeasureOverride treats the child as already placed. The next
        /// grid rebuild overwrites it.
        /// </summary>
        public static void SetChildLocation(UIElement element, Point point)
        {
            element.SetValue(ChildLocationProperty, point);
        }

        public static Point GetChildLocation(UIElement element)
        {
            return (Point)element.GetValue(ChildLocationProperty);
        }

        /// <summary>
        /// Moves TargetOffset so that the selected item's row is fully in view, and starts the
        /// render loop to animate there. SelectedIndex must be below the child count. Nothing
        /// happens until a grid has been built, while the column or row count is still 0.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = d as DirectManipulationWrapPanel;
            if (panel.InternalChildren.Count > 0)
            {
                if(panel.SelectedIndex > -1)
                {
                    var child = panel.InternalChildren[panel.SelectedIndex] as FrameworkElement;
                    switch (panel.Orientation)
                    {
                        case Orientation.Horizontal:
                            if (panel._numColumns > 0)
                            {
                                if (((panel.SelectedIndex / panel._numColumns) * child.ActualHeight) < Math.Abs(panel.TargetOffset))
                                {
                                    // This reduces to TargetOffset + |TargetOffset| - rowTop,
                                    // which for a target of 0 or less is -rowTop. For example, a
                                    // target of -500 with the row top at 300 gives -300, which
                                    // aligns the row's top with the panel's top.
                                    panel.TargetOffset = panel.TargetOffset + (child.ActualHeight - (child.ActualHeight - (Math.Abs(panel.TargetOffset) - ((panel.SelectedIndex / panel._numColumns) * child.ActualHeight))));
                                    if (!panel._handlerAssigned)
                                    {
                                        panel._handlerAssigned = true;
                                        CompositionTarget.Rendering += panel.CompositionTarget_RenderingHandler;
                                    }
                                } else if (((panel.SelectedIndex / panel._numColumns) * child.ActualHeight + child.ActualHeight) - Math.Abs(panel.TargetOffset) > panel.ActualHeight)
                                {
                                    // Aligns the row's bottom with the panel's bottom. Panel
                                    // height 400 and row bottom 600 give -200.
                                    panel.TargetOffset = panel.ActualHeight - ((panel.SelectedIndex / panel._numColumns) * child.ActualHeight + child.ActualHeight);
                                    if (!panel._handlerAssigned)
                                    {
                                        panel._handlerAssigned = true;
                                        CompositionTarget.Rendering += panel.CompositionTarget_RenderingHandler;
                                    }
                                }
                            }
                            break;
                        case Orientation.Vertical:
                            if (panel._numRows > 0)
                            {
                                if (((panel.SelectedIndex / panel._numRows) * child.ActualWidth) < Math.Abs(panel.TargetOffset))
                                {
                                    panel.TargetOffset = panel.TargetOffset + (child.ActualWidth - (child.ActualWidth - (Math.Abs(panel.TargetOffset) - ((panel.SelectedIndex / panel._numRows) * child.ActualWidth))));
                                    if (!panel._handlerAssigned)
                                    {
                                        panel._handlerAssigned = true;
                                        CompositionTarget.Rendering += panel.CompositionTarget_RenderingHandler;
                                    }
                                }
                                else if (((panel.SelectedIndex / panel._numRows) * child.ActualWidth + child.ActualWidth) - Math.Abs(panel.TargetOffset) > panel.ActualWidth)
                                {
                                    panel.TargetOffset = panel.ActualWidth - ((panel.SelectedIndex / panel._numRows) * child.ActualWidth + child.ActualWidth);
                                    if (!panel._handlerAssigned)
                                    {
                                        panel._handlerAssigned = true;
                                        CompositionTarget.Rendering += panel.CompositionTarget_RenderingHandler;
                                    }
                                }
                            }
                            break;
                    }
                }               
            }
        }
    }
}
