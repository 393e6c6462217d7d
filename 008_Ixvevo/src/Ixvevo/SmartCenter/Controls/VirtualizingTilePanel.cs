/*
 * Scrolls a single row of equal-width tiles sideways by moving a TranslateTransform while a small
 * fixed pool of containers is reused. Items map to containers by index modulo the container count.
 * Each measure pass rebinds the visible containers to their items, and arrange places each
 * container at the absolute position of the item it shows. Pointer handlers turn drags into offset
 * changes, short taps into StartLaunch events and quick swipes into animated jumps several tiles
 * away. Programmatic moves run on a chain of one-shot thread-pool timers that marshal each step to
 * the UI thread, and every move ends with a check that bounces an overscrolled row back to its
 * edge.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ixvevo.SmartCenter.Controls.TileControls;
using ixvevo.SmartCenter.Win32;
using System.Windows.Threading;
using System.Threading;
using System.Collections.ObjectModel;
using ixvevo.SmartCenter.AppManagement;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// A simple VirtualizingPanel for laying out items in a grid of equal sized cells.
    /// </summary>
    public class VirtualizingTilePanel : VirtualizingPanel, IScrollInfo
    {
        #region Members
        /// <summary>
        /// Cast once when the panel is created; the panel uses the running SmartCenterApp for the
        /// control window, the screen width and the scale factor.
        /// </summary>
        private readonly SmartCenterApp _App = (SmartCenterApp)System.Windows.Application.Current;
        #region MyRegion
        /// <summary>
        /// Visible item range from the last measure pass; IsVisibleRangeChanged compares against
        /// it, and flicks count their target tile from it.
        /// </summary>
        public int PreviousFirstVisibleItemIndex { get; set; }
        public int PreviousLastVisibleItemIndex { get; set; }
        #endregion MyRegion

        /// <summary>
        /// Set once the generator has produced a container; until then every measure pass generates
        /// containers instead of swapping content.
        /// </summary>
        bool isRealized = false;
        /// <summary>
        /// Container count seen when the maps were last rebuilt; a different count in the next
        /// measure pass triggers a map rebuild and a forced content swap.
        /// </summary>
        int PreviousChildCount = 0;
        /// <summary>
        /// Set by collection changes and by CleanUpAll, and cleared by MeasureOverride once it has
        /// rebuilt both maps and rebound the visible containers.
        /// </summary>
        public bool HasCollectionChanged { get; set; }
        /// <summary>
        /// Read within this class only for tracing in OnItemsChanged.
        /// </summary>
        public bool SamePanelDragDrop { get; set; }

        /// <summary>
        /// Mapping between the item index in the collection and UI containers  
        /// </summary>
        Dictionary<int, int> itemIndexToUIIndexMap;

        /// <summary>
        /// Mapping between the UI container index and its current location  
        /// </summary>
        Dictionary<int, int> uiIndexToItemIndexMap;
        /// <summary>
        /// Returns the live dictionary: SetUiContainerLocationMapping clears and refills the same
        /// instance, so callers see every rebuild and swap; it is null until the first measure pass
        /// builds it.
        /// </summary>
        public Dictionary<int, int> UiIndexToItemIndexMap { get { return uiIndexToItemIndexMap; } }
        /// <summary>
        /// Size of the container pool, recomputed in every measure pass as ceil(viewport width /
        /// tile width) + 1, which is the widest range GetVisibleRange can return.
        /// </summary>
        int numberOfUIContainers = 0;
        #endregion
        #region Members
        #region Members -- vertical panning                
        /// <summary>
        /// True after a press, so the first MouseMove that follows is skipped; PreviewMouseDown
        /// clears it when the press is outside the control window.
        /// </summary>
        private bool ignoreCaptureMove = true;
        #endregion
        #region Members -- horizontal panning & scroll info
        /// <summary>
        /// Scroll position. X may lie below the left edge or past the right edge while dragging or
        /// bouncing; Y is clamped by SetVerticalOffset.
        /// </summary>
        private Point _offset;
        /// <summary>
        /// ScrollViewer told through InvalidateScrollInfo whenever the offset, extent or viewport
        /// change; it may be null, and every use checks for that.
        /// </summary>
        private ScrollViewer _owner;
        /// <summary>
        /// Backing delegate for the PropertyChanged event; SetHorizontalOffset and
        /// ForceHorizontalOffset report HorizontalOffset through its Notify helper.
        /// </summary>
        private PropertyChangedEventHandler ci;
        /// <summary>
        /// Total size of the row: item count times tile width, by one tile height, recalculated in
        /// UpdateScrollInfo.
        /// </summary>
        private Size _extent = new Size(0, 0);
        /// <summary>
        /// Last size passed to measure or arrange; edge offsets, flick distance, container count
        /// and all centring use its width.
        /// </summary>
        private Size _viewport = new Size(0, 0);
        #endregion
        #region Members -- forcing list end
        /// <summary>
        /// Press position relative to the control window. It is set to the off-screen sentinel when
        /// the press started elsewhere, and MouseUp then ignores the release.
        /// </summary>
        private Point _mouseDownPositionInWindow;
        /// <summary>
        /// Press position in panel coordinates. The off-screen sentinel in both coordinates means
        /// no drag is in progress, and MouseMove then does nothing.
        /// </summary>
        private Point _mouseDownPositionInPanel;
        /// <summary>
        /// Press and release times; MouseUp uses their difference to tell a launch, a flick and a
        /// plain release apart.
        /// </summary>
        private DateTime mouseDownTime;
        private DateTime mouseUpTime;
        /// <summary>
        /// Completed handlers currently attached to the bounce animation. They are kept so
        /// MouseDown can detach them all, and a bounce the user interrupts then does not commit its
        /// target offset.
        /// </summary>
        private readonly Collection<System.EventHandler> _listEndAnimationCompletedHandlers = new Collection<System.EventHandler>();
        /// <summary>
        /// Extra room allowed beyond each list end before the bounce starts; at zero the edges lie
        /// exactly at the first and last resting offsets.
        /// </summary>
        private const double _edgeDistance = 0.0;

        #region Members -- configurable properties
        /// <summary>
        /// These settings are read on every access, so a changed value applies to the next release.
        /// MouseUp compares the times with TotalMilliseconds and the movements with window-relative
        /// distances.
        /// </summary>
        public int FlickMaxTimeSpan { get { return ixvevo.SmartCenter.Properties.Settings.Default.MaxFlickTimeSpan; } }
        public int LaunchMaxTimeSpan { get { return ixvevo.SmartCenter.Properties.Settings.Default.MaxLaunchTimeSpan; } }
        public int LaunchMaxMouseMovement { get { return ixvevo.SmartCenter.Properties.Settings.Default.MaxLaunchMouseMovement; } }
        public int FlickMaxMouseMovement { get { return ixvevo.SmartCenter.Properties.Settings.Default.MaxFlickMouseMovement; } }
        public int FlickMinMouseMovement { get { return ixvevo.SmartCenter.Properties.Settings.Default.MinFlickMouseMovement; } }
        #endregion
        /// <summary>
        /// Bounce length in milliseconds. DoListEndAnimation sets the duration back to this value
        /// each time because MouseDown zeroes it when it interrupts a bounce.
        /// </summary>
        private const double _listEndAnimationDuration = 250;
        #endregion
        #region Members -- tracing
        /// <summary>
        /// Each TraceSwitch starts at level 0, which is off, and can be raised by name from the
        /// application configuration to turn on its group of trace output.
        /// </summary>
        private readonly TraceSwitch traceVTPanelAnimation = new TraceSwitch("VTPanelAnimation", "VirtualizingTilePanel custom animation tracing", "0");
        private readonly TraceSwitch traceVTPanelMouse = new TraceSwitch("VTPanelMouse", "VirtualizingTilePanel mouse tracing", "0");
        private readonly TraceSwitch traceVTPanel = new TraceSwitch("VTPanel", "VirtualizingTilePanel tracing", "0");
        private readonly TraceSwitch traceVTPanelScroll = new TraceSwitch("VTPanelScroll", "VirtualizingTilePanel scroll tracing", "0");
        private readonly TraceSwitch traceVTPanelSwapping = new TraceSwitch("VTPanelSwapping", "VirtualizingTilePanel swap tracing", "0");
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Records where ArrangeChild placed a container, in panel coordinates before the scroll
        /// transform; AffectsParentArrange makes a change re-run this panel's arrange.
        /// </summary>
        private static readonly DependencyProperty ChildLocationProperty =
            DependencyProperty.RegisterAttached("ChildLocation", typeof(Point), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>
        /// One size for every tile. Its width drives the extent, the visible range, the container
        /// count and all centring, so a change re-runs measure and arrange. The default is 1000 by
        /// 600.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty =
            DependencyProperty.RegisterAttached("ChildSize", typeof(Size), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(new Size(1000, 600), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        private static readonly DependencyProperty ChildTargetLocationProperty =
            DependencyProperty.RegisterAttached("ChildTargetLocation", typeof(Point), typeof(VirtualizingTilePanel));

        /// <summary>
        /// All the panel's events use direct routing, so only handlers attached to this panel
        /// receive them; they do not bubble to the owning items control.
        /// </summary>
        public static readonly RoutedEvent FlickEvent =
            EventManager.RegisterRoutedEvent("Flick", RoutingStrategy.Direct, typeof(ExtendedRoutedEventHandler), typeof(VirtualizingTilePanel));

        public static readonly RoutedEvent StartLaunchEvent =
            EventManager.RegisterRoutedEvent("StartLaunch", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(VirtualizingTilePanel));

        /// <summary>
        /// StartScrolling and StopScrolling are raised in strict alternation, guarded by
        /// _isScrolling in RaiseStartScrollingEvent and RaiseStopScrollingEvent.
        /// </summary>
        public static readonly RoutedEvent StartScrollingEvent =
            EventManager.RegisterRoutedEvent("StartScrolling", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(VirtualizingTilePanel));

        public static readonly RoutedEvent StopScrollingEvent =
            EventManager.RegisterRoutedEvent("StopScrolling", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(VirtualizingTilePanel));

        public static readonly RoutedEvent SwapDataSourceEvent =
            EventManager.RegisterRoutedEvent("SwapDataSource", RoutingStrategy.Direct, typeof(ExtendedRoutedEventHandler), typeof(VirtualizingTilePanel));

        public Size ChildSize
        {
            get { return (Size)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }
        public event RoutedEventHandler StartScrolling
        {
            add { AddHandler(StartScrollingEvent, value); }
            remove { RemoveHandler(StartScrollingEvent, value); }
        }

        public event RoutedEventHandler StopScrolling
        {
            add { AddHandler(StopScrollingEvent, value); }
            remove { RemoveHandler(StopScrollingEvent, value); }
        }

        public event ExtendedRoutedEventHandler SwapDataSource
        {
            add { AddHandler(SwapDataSourceEvent, value); }
            remove { RemoveHandler(SwapDataSourceEvent, value); }
        }

        public event ExtendedRoutedEventHandler Flick
        {
            add { AddHandler(FlickEvent, value); }
            remove { RemoveHandler(FlickEvent, value); }
        }

        /// <summary>
        /// Raises SwapDataSource with the presenter as the event source and the caller's value in
        /// ExtendedArg; routed handlers run synchronously, so this returns after they finish.
        /// </summary>
        public void OnSwapDataSource(System.Windows.Controls.ContentPresenter presenter, object arg)
        {
            ExtendedRoutedEventArgs sourceObj = new ExtendedRoutedEventArgs(SwapDataSourceEvent, presenter);
            sourceObj.ExtendedArg = arg;
            this.RaiseEvent(sourceObj as RoutedEventArgs);
        }

        public event RoutedEventHandler StartLaunch
        {
            add { AddHandler(StartLaunchEvent, value); }
            remove { RemoveHandler(StartLaunchEvent, value); }
        }

        #region Attached property getters/setters
        /// <summary>
        /// Set the ChildLocation attached property.
        /// </summary>
        public static void SetChildLocation(UIElement element, Point point)
        {
            element.SetValue(ChildLocationProperty, point);
        }

        /// <summary>
        /// Get the ChildLocation attached property.
        /// </summary>
        public static Point GetChildLocation(UIElement element)
        {
            return (Point)element.GetValue(ChildLocationProperty);
        }

        /// <summary>
        /// Set the ChildTargetLocation attached property.
        /// </summary>
        public static void SetChildTargetLocation(UIElement element, Point point)
        {
            element.SetValue(ChildTargetLocationProperty, point);
        }

        /// <summary>
        /// Get the ChildTargetLocation attached property.
        /// </summary>
        public static Point GetChildTargetLocation(UIElement element)
        {
            return (Point)element.GetValue(ChildTargetLocationProperty);
        }
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Timer delay in milliseconds between animation steps: used as is for the back-and-forth
        /// motion and doubled to 10 ms for page scrolls.
        /// </summary>
        const int DESIREDINTERVAL = 5;
        /// <summary>
        /// Starting step in pixels for most timer animations; AnimateToCenterOfTile starts at 6 and
        /// the edge-limited AnimateLeft/AnimateRight at 5 instead.
        /// </summary>
        const double DESIREDSTEP = 60.0;
        /// <summary>
        /// Gate for the timer chain. InitAnimation clears it, GetNextValue sets it when a page
        /// scroll has reached its destination, and a tick that finds it set ends the chain through
        /// StopAnimation.
        /// </summary>
        public bool _bStopAnimation = true;

        /// <summary>
        /// Primary screen width, read once when the panel is created. It is the turning point of
        /// the back-and-forth motion, the page length of AnimateLeft/AnimateRight and the scale of
        /// step growth in GetNextValue.
        /// </summary>
        readonly double PageWidth = SystemParameters.PrimaryScreenWidth;
        /// <summary>
        /// All horizontal scrolling is done by this transform: containers stay arranged at fixed
        /// absolute positions, and X is kept at minus the horizontal offset.
        /// </summary>
        readonly TranslateTransform _trans = new TranslateTransform();

        /// <summary>
        /// Creates a new instance of the VirtualizingTilePanel class.
        /// </summary>
        public VirtualizingTilePanel()
        {
            // With the transform installed as RenderTransform, a scroll shifts the rendered row
            // without arranging the children again.
            RenderTransform = _trans;
            // A deceleration ratio of 1.0 slows the bounce over its whole duration, so the row
            // comes to rest gently at the edge.
            _listEndAnimation = new DoubleAnimation(){Duration=new Duration(TimeSpan.FromMilliseconds(_listEndAnimationDuration)), DecelerationRatio=1.0};
            CanHorizontallyScroll = true;

            // These bubbling handlers are attached without handledEventsToo, so they run only when
            // no child has marked the event handled; the preview handlers below run in every case.
            MouseDown += new MouseButtonEventHandler(VirtualizingTilePanel_MouseDown);
            MouseMove += new MouseEventHandler(VirtualizingTilePanel_MouseMove);
            //We need to capture mouse events in the preview to handle them before the DragDropItemsControl
            PreviewMouseDown += new MouseButtonEventHandler(VirtualizingTilePanel_PreviewMouseDown);
            PreviewMouseUp += new MouseButtonEventHandler(VirtualizingTilePanel_PreviewMouseUp);
            MouseUp += new MouseButtonEventHandler(VirtualizingTilePanel_MouseUp);
            //Mark the starting position
            _mouseDownPositionInPanel = new Point(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos);
            PreviousFirstVisibleItemIndex = 0;
            PreviousLastVisibleItemIndex = 0;
        }


        /// <summary>
        /// Runs first on every press and records the press position in both coordinate spaces. It
        /// then asks Win32 for the window at the recorded point. When that window is not the
        /// control window, both positions become the off-screen sentinel so the rest of the gesture
        /// is ignored. The bubbling MouseDown, if it runs afterwards, records the press again.
        /// </summary>
        private void VirtualizingTilePanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDownPositionInPanel = e.GetPosition(this);
            _mouseDownPositionInWindow = e.GetPosition(_App.ControlWindow);

            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine("TilePanel PreviewMouseDown");

            Point screenPoint = PointToScreen(_mouseDownPositionInPanel);
            Win32.Win32.POINTAPI dragPoint = new Win32.Win32.POINTAPI();
            dragPoint.x = (int)screenPoint.X;
            dragPoint.y = (int)screenPoint.Y;
            IntPtr dragHandle = Win32.Win32.WindowFromPoint(dragPoint);
            if ((_App.ControlWindow.WindowHandle.Equals(dragHandle) == false))
            {
                // Clears the skip flag; with the sentinel positions set below, MouseMove still
                // returns before it reaches the flag.
                ignoreCaptureMove = false;
                // Remove offset if not in same window drag, which can cause the waterfall not being moved
                _mouseDownPositionInPanel = new Point(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos);
                _mouseDownPositionInWindow = new Point(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos);
            }
        }

        /// <summary>
        /// Releases the capture first, so later pointer moves no longer go to the panel, and then
        /// runs the release logic before any child handles the release.
        /// </summary>
        private void VirtualizingTilePanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine("TilePanel PreviewMouseUp");

            ReleaseMouseCapture();

            VirtualizingTilePanel_MouseUp(sender, e);
        }

        /// <summary>
        /// Remember the mouse down position and stop any running list end animation.
        /// </summary>
        private void VirtualizingTilePanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a drag. It records the press in both coordinate spaces and the press time,
            // captures the mouse so moves outside the panel still arrive, and stops any bounce
            // that is running.
            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine("TilePanel MouseDown");

            _mouseDownPositionInPanel = e.GetPosition(this);
            _mouseDownPositionInWindow = e.GetPosition(_App.ControlWindow);
            CaptureMouse();
            ignoreCaptureMove = true;
            mouseDownTime = DateTime.Now;
            // Ends any running timer animation so it does not move the row during the drag.
            _bStopAnimation = true;
            // The Completed handlers are detached first so that the interrupted bounce neither
            // commits its target nor raises StopScrolling.
            RemoveListEndAnimationCompletedHandlers();
            //Keep the current animated value as the base value
            _trans.X = _trans.X;
            // Zeroing the duration means the shared animation object holds no pending length until
            // DoListEndAnimation sets it again.
            _listEndAnimation.Duration = new Duration(TimeSpan.Zero);
            // Passing null removes the animation from X, and the value written back just above
            // takes effect, so the row stays where the press caught it instead of jumping to its
            // value from before the animation.
            _trans.BeginAnimation(TranslateTransform.XProperty, null);
        }

        /// <summary>
        /// Check if we should start vertical panning
        /// </summary>
        private void VirtualizingTilePanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Turns a move with the left button held into horizontal scrolling by adding the
            // difference between the press point and the current point, both in panel coordinates,
            // to the offset. GetPosition includes the render transform, so once the offset has
            // caught up the pointer is back at the press point in panel coordinates, and each
            // event adds only new movement. Example: press at 300, the pointer moves 50 left, pos
            // is 250, the offset grows by 50 and the row shifts 50 left.
            if (traceVTPanelMouse.TraceVerbose)
                Trace.WriteLine("TilePanel MouseMove");

            // No press is in progress, or the press began outside the control window.
            if (_mouseDownPositionInPanel.X == SmartCenterApp.OffScreenPos && _mouseDownPositionInPanel.Y == SmartCenterApp.OffScreenPos)
                return;
            // Skips the first move after MouseDown has captured the mouse.
            if (ignoreCaptureMove)
            {
                ignoreCaptureMove = false;
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var pos = e.GetPosition(this);

                if (traceVTPanelMouse.TraceInfo)
                    Trace.WriteLine(string.Format("===> Current Mouse Position (P): {0}, Mouse Down Position (P): {1}", pos.X, _mouseDownPositionInPanel.X));

                // Any horizontal change scrolls; there is no dead zone. The _isScrolling guard
                // makes StartScrolling fire once per gesture, however many moves arrive.
                if (Math.Abs(pos.X - _mouseDownPositionInPanel.X) > 0)
                {
                    if (traceVTPanelMouse.TraceInfo)
                        Trace.WriteLine("Scrolling - Current Position (P): " + pos.X + ", Mouse Down Position (P): " + _mouseDownPositionInPanel.X);

                    RaiseStartScrollingEvent(this);
                    // SetHorizontalOffset damps the offset beyond the edges, so there the offset
                    // lags the pointer and the difference keeps growing while the user drags past
                    // an end.
                    SetHorizontalOffset(HorizontalOffset + (_mouseDownPositionInPanel.X - pos.X));
                }
            }
        }

        /// <summary>
        /// Returns the amount to subtract from the offset to put the tile at index in the middle of
        /// the screen: the current offset minus the tile's left edge, plus the gap that centres a
        /// scaled tile on the full screen width. Example: tile 400, scale 1, screen 1920, index 5,
        /// offset 1000 give -1000 + 760 = -240, and AnimateToPosition turns that into the
        /// destination 1240. An item without a mapping, or an application that is not a
        /// SmartCenterApp, gives 0, which means no move.
        /// </summary>
        public double GetOffsetToCenter(int index)
        {
            if (itemIndexToUIIndexMap.ContainsKey(index))
            {
                // This local shadows the field of the same name; the null test makes any other
                // application type return 0.
                SmartCenterApp _App = Application.Current as SmartCenterApp;
                if (_App != null)
                {
                    double currentOffset = HorizontalOffset - (ChildSize.Width * index);
                    double centerOffset = (_App.FullScreenWidth - (ChildSize.Width * _App.ScaleWidth)) / 2;
                    return centerOffset + currentOffset;
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts the timer animation towards the centred offset; postAction runs on the UI thread
        /// from StopAnimation once the destination has been reached.
        /// </summary>
        public void MoveToCenter(int index, Action postAction)
        {
            AnimateToPosition(GetOffsetToCenter(index), postAction);
        }

        /// <summary>
        /// Finds the tile control inside a container by hit-testing the point (10, 10) in the
        /// container's own coordinates and taking the templated parent of the element hit. Returns
        /// null when nothing is hit there, the hit is not a FrameworkElement, or its templated
        /// parent is not a TileControlBase.
        /// </summary>
        public TileControlBase GetTileControleBase(FrameworkElement child)
        {
            if (child != null)
            {
                HitTestResult r = VisualTreeHelper.HitTest(child, new Point(10, 10));
                if (r != null && r.VisualHit != null)
                {
                    FrameworkElement element = r.VisualHit as FrameworkElement;
                    if (element != null)
                        return element.TemplatedParent as TileControlBase;
                }
            }
            return null;
        }

        /// <summary>
        /// Centres the tile, then launches it. The callback looks up the container mapped to the
        /// item at the moment the animation ends, finds its tile control with the same (10, 10) hit
        /// test as GetTileControleBase, and calls LaunchToLargeView.
        /// </summary>
        public void StartLaunchTile(int index)
        {
            MoveToCenter(index, () =>
            {
                FrameworkElement child = Children[itemIndexToUIIndexMap[index]] as FrameworkElement;
                if (child != null)
                {
                    HitTestResult r = VisualTreeHelper.HitTest(child, new Point(10, 10));
                    if (r != null && r.VisualHit != null)
                    {
                        FrameworkElement element = r.VisualHit as FrameworkElement;
                        if (element != null)
                        {
                            TileControlBase tileControlBase = element.TemplatedParent as TileControlBase;
                            if (tileControlBase != null)
                                tileControlBase.LaunchToLargeView();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Check left/right flick (swipe) or list end animation.
        /// </summary>
        private void VirtualizingTilePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Classifies the finished gesture by its horizontal distance in window coordinates and
            // its duration. A short, small gesture raises StartLaunch. A gesture within the flick
            // limits animates several tiles onward. Anything else falls through to the edge check
            // in DoListEndAnimation; so does a launch, because the launch branch does not return.
            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine("TilePanel MouseUp");

            // The press began outside the control window, so this release is ignored.
            if (_mouseDownPositionInWindow.X == SmartCenterApp.OffScreenPos && _mouseDownPositionInWindow.Y == SmartCenterApp.OffScreenPos)
                return;

            mouseUpTime = DateTime.Now;
            // The distance is measured in window coordinates because the panel itself moves under
            // the pointer while dragging; a panel-relative distance would shrink back towards zero
            // as the offset catches up.
            Vector movement = e.GetPosition(_App.ControlWindow) - _mouseDownPositionInWindow;
            TimeSpan timeSpan = mouseUpTime - mouseDownTime;
            
            // Launch Event
            if (Math.Abs(movement.X) <= LaunchMaxMouseMovement && timeSpan.TotalMilliseconds < LaunchMaxTimeSpan)
            {
                if (e.Source != null)
                {
                    if (traceVTPanelMouse.TraceInfo)
                        Trace.WriteLine("Launching tile.");

                    // The element under the pointer becomes the routed source, so handlers can
                    // tell which tile was tapped.
                    RaiseEvent(new RoutedEventArgs(StartLaunchEvent, e.Source));
                }
            }
            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine("MouseDown time: " + timeSpan.TotalMilliseconds + " Movement: " + movement);

            // Reset mouse down position (new events will appear after this, so set it before raising them)
            _mouseDownPositionInPanel = new Point(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos);
            _mouseDownPositionInWindow = new Point(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos);

            // Flick Event
            if (timeSpan.TotalMilliseconds < FlickMaxTimeSpan && Math.Abs(movement.X) < FlickMaxMouseMovement && Math.Abs(movement.X) > FlickMinMouseMovement)
            {
                // Ratio of tile width to viewport width. Above 0.6 the configured flick distance
                // is used as is; otherwise the larger of half the container count and the
                // configured distance is used. Example: 7 containers and a setting of 2 give 3,
                // and with tiles wider than 0.6 of the viewport they give 2.
                double flickChildWidthPercentage = ChildSize.Width / _viewport.Width;

                // The pointer moved left, so the content moves towards higher item indices: the
                // target lies past the last visible tile and is clamped to the last item.
                if (movement.X < 0) // Flick left
                {
                    if (traceVTPanelMouse.TraceInfo)
                        Trace.WriteLine("Left Flick");

                    int flickDistance = Children.Count / 2;
                    if (flickChildWidthPercentage > 0.6)
                        flickDistance = ixvevo.SmartCenter.Properties.Settings.Default.FlickDistance;
                    else if (flickDistance < ixvevo.SmartCenter.Properties.Settings.Default.FlickDistance)
                        flickDistance = ixvevo.SmartCenter.Properties.Settings.Default.FlickDistance;

                    int index = PreviousLastVisibleItemIndex + flickDistance;

                    // A target past the end of the list centres the last item instead.
                    if (index < ItemsControl.GetItemsOwner(this).Items.Count)
                    {
                        AnimateToCenterOfTile(index);
                        // Returning skips the edge check here, because the timer animation runs
                        // DoListEndAnimation itself when it stops.
                        return;
                    }
                    else 
                    {
                        AnimateToCenterOfTile(ItemsControl.GetItemsOwner(this).Items.Count - 1);
                        return;
                    }
                }
                else if (movement.X > 0) // Flick right
                {
                    if (traceVTPanelMouse.TraceInfo)
                        Trace.WriteLine("Right Flick");

                    int flickDistance = Children.Count / 2;
                    if (flickChildWidthPercentage > 0.6)
                        flickDistance = ixvevo.SmartCenter.Properties.Settings.Default.FlickDistance;
                    else if (flickDistance < ixvevo.SmartCenter.Properties.Settings.Default.FlickDistance)
                        flickDistance = ixvevo.SmartCenter.Properties.Settings.Default.FlickDistance;

                    int index = PreviousFirstVisibleItemIndex - flickDistance;
                    if (index >= 0)
                    {
                        AnimateToCenterOfTile(index);
                        return;
                    }
                    else
                    {
                        AnimateToCenterOfTile(0);
                        return;
                    }
                }
            }

            // No flick was recognised: if the drag left the row beyond an edge it bounces back,
            // otherwise scrolling is reported as stopped.
            DoListEndAnimation();
        }

        /// <summary>
        /// Check if we've reached the edge of the list and animate the list back into view.
        /// </summary>
        private void DoListEndAnimation()
        {
            // Animates the transform, not the offset, from the current position to the nearest
            // edge; _offset.X keeps the overscrolled value until ListEndAnimation_Completed
            // commits the target. Transform values are negated offsets. Example: offset -120 with
            // left edge 0 animates X from 120 to 0 over 250 ms.
            var leftEdge = GetLeftEdgeOffset();
            var rightEdge = GetRightEdgeOffset();

            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine("Check for list end animation. _offset.X: " + _offset.X + " left edge: " + leftEdge + " right edge: " + rightEdge);

            if (_offset.X < leftEdge)
            {
                if (traceVTPanelMouse.TraceInfo)
                    Trace.WriteLine("Left edge animation: " + leftEdge);
                // The handler is registered before the animation starts, so MouseDown can cancel
                // the commit if the user grabs the row during the bounce.
                AddListEndAnimationCompletedHandler();
                // BeginTime and Duration are set again for every bounce because completion sets
                // BeginTime to null and MouseDown zeroes Duration.
                _listEndAnimation.BeginTime = TimeSpan.Zero;
                _listEndAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(_listEndAnimationDuration));
                _listEndAnimation.From = -_offset.X;
                _listEndAnimation.To = _listEndAnimationTarget = -leftEdge;
                // While the transform moves, each clock tick requests an arrange;
                // ListEndAnimation_Completed detaches this handler again.
                _listEndAnimation.CurrentTimeInvalidated -= new EventHandler(_listEndAnimation_CurrentTimeInvalidated);
                _listEndAnimation.CurrentTimeInvalidated += new EventHandler(_listEndAnimation_CurrentTimeInvalidated);
                _trans.BeginAnimation(TranslateTransform.XProperty, _listEndAnimation);
                return;
            }
            else if (_offset.X > rightEdge)
            {
                if (traceVTPanelMouse.TraceInfo)
                    Trace.WriteLine("Right edge animation: " + rightEdge);
                AddListEndAnimationCompletedHandler();
                _listEndAnimation.BeginTime = TimeSpan.Zero;
                _listEndAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(_listEndAnimationDuration));
                _listEndAnimation.From = -_offset.X;
                _listEndAnimation.To = _listEndAnimationTarget = -rightEdge;
                _listEndAnimation.CurrentTimeInvalidated -= new EventHandler(_listEndAnimation_CurrentTimeInvalidated);
                _listEndAnimation.CurrentTimeInvalidated += new EventHandler(_listEndAnimation_CurrentTimeInvalidated);
                _trans.BeginAnimation(TranslateTransform.XProperty, _listEndAnimation);
                return;
            }

            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine("No animation.");

            // The row is inside both edges and already at rest, so scrolling is reported as
            // stopped.
            RaiseStopScrollingEvent(this);
        }

        private void _listEndAnimation_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            InvalidateArrange();
        }

        /// <summary>
        /// Simple helper method to add content to all visible UIElements
        /// </summary>
        /// <param name="firstVisibleItemIndex"></param>
        /// <param name="lastVisibleItemIndex"></param>
        private void SwapUIContent(int firstVisibleItemIndex, int lastVisibleItemIndex, bool bForceSwap)
        {
            // Rebinds the reused containers. For each visible item that has a mapping, the
            // container chosen by the modulo map is recorded as showing that item. If its tile
            // control holds a different data object, the tile gets the new one through
            // OnAmsDataUpdated. A container whose tile the hit test cannot find keeps its data but
            // is still moved by arrange. Exceptions from the update are traced and swallowed, so
            // one failing tile does not stop the rest.
            if (traceVTPanelSwapping.TraceInfo)
                Trace.WriteLine(string.Format("SwapUIContent: first {0}, last {1}, force {2}", firstVisibleItemIndex, lastVisibleItemIndex, bForceSwap));

            if (itemIndexToUIIndexMap != null && uiIndexToItemIndexMap != null)
            {
                for (int itemIndex = firstVisibleItemIndex; itemIndex <= lastVisibleItemIndex; itemIndex++)
                {
                    if (itemIndexToUIIndexMap.ContainsKey(itemIndex))
                    {
                        int uiIndex = itemIndexToUIIndexMap[itemIndex];

                        // The reverse map is updated before the content check, so arrange moves
                        // the container to this item's position even when its content could not be
                        // refreshed.
                        uiIndexToItemIndexMap[uiIndex] = itemIndex;
                        if (uiIndex < Children.Count)
                        {
                            ContentPresenter scc = Children[uiIndex] as ContentPresenter;
                            if (scc != null)
                            {
                                var newItem = (AppManagementSetting)ItemsControl.GetItemsOwner(this).Items[itemIndex];
                                TileControlBase oldItem = GetTileControleBase(scc);

                                try
                                {
                                    // An update is sent only when the tile's current Ams differs
                                    // from the item, so repeated swaps over an unchanged range do
                                    // not rebind tiles.
                                    if (oldItem != null && oldItem.Ams != newItem)
                                    {
                                        if (traceVTPanelSwapping.TraceInfo)
                                        {
                                            string traceStr = string.Empty;
                                            if (oldItem.Ams == null)
                                                traceStr = string.Format("Old Ams is null, new Ams is {0} at UI index {1}", newItem.DisplayName, uiIndex);
                                            else
                                                traceStr = string.Format("Old Ams is {0}, new Ams is {1}", oldItem.Ams.DisplayName, newItem.DisplayName);
                                            Trace.WriteLine(traceStr);
                                        }
                                        oldItem.OnAmsDataUpdated(newItem);
                                    }

                                    if (uiIndexToItemIndexMap[uiIndex] != itemIndex)
                                    {
                                        uiIndexToItemIndexMap[uiIndex] = itemIndex;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine("exception : " + ex.Message);
                                }
                            }
                        }
                    }
                }

                // A forced swap follows a collection or container-count change and ends with
                // StopScrolling, so listeners treat the rebound row as settled.
                if (bForceSwap)
                    RaiseStopScrollingEvent(this);
            }
        }

        /// <summary>
        /// Helper method to set the mapping between Item index and Ui container
        /// </summary>
        /// <param name="itemCount"></param>
        private void SetItemMapping(int itemCount)
        {
            // Builds the item-to-container map as item index modulo the container count, i -
            // N*(i/N) with integer division. Example: 6 containers map item 14 to 14 - 6*2 = 2, so
            // it shares a container with items 2 and 8. Any N consecutive items get distinct
            // containers, and GetVisibleRange never returns more than numberOfUIContainers of
            // them. With no children the old map is kept as it was.
            if (itemIndexToUIIndexMap == null)
            {
                itemIndexToUIIndexMap = new Dictionary<int, int>();
            }

            if (Children != null && Children.Count > 0)
            {
                itemIndexToUIIndexMap.Clear();
                for (int i = 0; i < itemCount; i++)
                {
                    int uiIndex = i - (Children.Count * (i / Children.Count));
                    itemIndexToUIIndexMap.Add(i, uiIndex);
                }
            }
        }

        /// <summary>
        /// Helper method to set the mapping between Ui container and Its current location
        /// </summary>
        private void SetUiContainerLocationMapping()
        {
            // Resets the container-to-item map to identity, so each container starts out placed at
            // its own index; SwapUIContent then sets the entries of containers that show visible
            // items.
            if (uiIndexToItemIndexMap == null)
            {
                uiIndexToItemIndexMap = new Dictionary<int, int>();
            }
            uiIndexToItemIndexMap.Clear();
            for (int i = 0; i < Children.Count; i++)
            {
                uiIndexToItemIndexMap.Add(i, i);
            }
        }


        /// <summary>
        /// Converts a panel-relative x into an item index: it adds the scroll offset, divides by
        /// the tile width, truncates, and subtracts one. Example: offset 800, x 450 and tile 400
        /// give (int)(1250 / 400) - 1 = 2.
        /// </summary>
        public int GetItemIndexFromPoint(Point point)
        {
            int itemIndex = (int)((_offset.X + point.X) / ChildSize.Width);

            return itemIndex - 1;
        }

        /// <summary>
        /// Writes each item's index and display name on one trace line, provided ItemsSource is an
        /// ObservableCollection of AppManagementSetting.
        /// </summary>
        private void TraceCollection()
        {
            ObservableCollection<AppManagementSetting> amsItems = ItemsControl.GetItemsOwner(this).ItemsSource as ObservableCollection<AppManagementSetting>;
            if (amsItems != null)
            {
                StringBuilder sb = new StringBuilder("Items               : ");
                for (int itemsI = 0; itemsI < ItemsControl.GetItemsOwner(this).Items.Count; itemsI++)
                {
                    sb.Append( itemsI);sb.Append(": "); sb.Append(amsItems[itemsI].DisplayName); sb.Append(" ");
                }
                System.Diagnostics.Trace.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// Writes both maps as index:value pairs, reading keys 0 to Count - 1 in order.
        /// </summary>
        private void TraceMaps()
        {
            if (uiIndexToItemIndexMap != null)
            {
                StringBuilder uisb = new StringBuilder("uiIndex Map         : ");
                for (int i = 0; i < uiIndexToItemIndexMap.Count; i++)
                {
                    uisb.Append(i); uisb.Append(":"); uisb.Append(uiIndexToItemIndexMap[i]); uisb.Append(" ");
                }
                System.Diagnostics.Trace.WriteLine(uisb.ToString());
            }

            if (itemIndexToUIIndexMap != null)
            {
                StringBuilder uisb = new StringBuilder("itemIndex Map       : ");
                for (int i = 0; i < itemIndexToUIIndexMap.Count; i++)
                {
                    uisb.Append(i); uisb.Append(":"); uisb.Append(itemIndexToUIIndexMap[i]); uisb.Append(" ");
                }
                System.Diagnostics.Trace.WriteLine(uisb.ToString());
            }
        }

        /// <summary>
        /// Writes, for each container, its generator position, the display name and the section of
        /// its content to the trace.
        /// </summary>
        private void TraceUIElements()
        {
            var children = this.InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            int count = ItemsControl.GetItemsOwner(this).Items.Count;

            StringBuilder iecSb = new StringBuilder("Items(Index, Offset): ");
            StringBuilder contentSb = new StringBuilder("UIElements content  : ");
            StringBuilder templateSb = new StringBuilder("UIElements templates: ");
            StringBuilder sectionSb = new StringBuilder("UIElements Section  : ");
            StringBuilder isVisibleSb = new StringBuilder("UIElements IsVisible: ");

            StringBuilder sb = new StringBuilder("UIElements           :");
            for (int i = 0; i < this.Children.Count; i++)
            {
                string displayName = string.Empty;
                string dataTemplate = string.Empty;
                string section = string.Empty;
                string isVisible = string.Empty;
                GeneratorPosition positionFromUIIndex = generator.GeneratorPositionFromIndex(i);
                ContentPresenter scc = Children[i] as ContentPresenter;

                if (scc != null)
                {
                    AppManagementSetting _data = scc.Content as AppManagementSetting;

                    if (_data != null)
                    {
                        displayName = _data.DisplayName;
                        dataTemplate = _data.CurrentDataTemplate;
                        section = _data.Section.ToString();
                        isVisible = _data.IsVisible.ToString();
                    }

                    sb.Append(string.Format("{0}:{{{1},{2}}}, ", 
                    i, positionFromUIIndex.Index, positionFromUIIndex.Offset));
                    
                    contentSb.Append(string.Format("{0}: {1}, ", i, displayName));
                    templateSb.Append(string.Format("{0}: {1}, ", i, dataTemplate));
                    sectionSb.Append(string.Format("{0}: {1}, ", i, section));
                    isVisibleSb.Append(string.Format("{0}: {1}, ", i, isVisible));
                }
            }

            for (int itemsI = 0; itemsI < count; itemsI++)
            {
                GeneratorPosition modelPosition = generator.GeneratorPositionFromIndex(itemsI);
                iecSb.Append(string.Format("{0}:{{{1},{2}}}, ",
                    itemsI, modelPosition.Index, modelPosition.Offset));
            }

            System.Diagnostics.Trace.WriteLine(sb.ToString());
            System.Diagnostics.Trace.WriteLine(contentSb.ToString());
            System.Diagnostics.Trace.WriteLine(sectionSb.ToString());
        }

        /// <summary>
        /// Helper method to generate UIElements
        /// </summary>
        /// <param name="firstVisibleItemIndex"></param>
        /// <param name="lastVisibleItemIndex"></param>
        private void GenerateUnrealizedUIElement(int firstVisibleItemIndex, int lastVisibleItemIndex)
        {
            // Realizes containers through the item container generator. It starts at the first
            // visible item, or earlier when fewer than the pool size of items follow it, and
            // realizes at most the smaller of the item count and the pool size. New containers are inserted at the child index that matches their
            // generator position and prepared; every container returned, new or reused, is
            // measured at ChildSize. Children beyond the pool size are then removed.
            int count = ItemsControl.GetItemsOwner(this).Items.Count;
            if (traceVTPanelSwapping.TraceInfo)
                Trace.WriteLine(string.Empty);
            if (traceVTPanelSwapping.TraceInfo)
                Trace.WriteLine(string.Format("Need new item. isRealized {0}. Children.Count {1}, itemCount {2}, numberOfUIContainers {3}", isRealized, Children.Count, count, numberOfUIContainers));

            if (traceVTPanelSwapping.TraceInfo)
            {
                TraceCollection();
                TraceUIElements();
                TraceMaps();
            }

            var children = this.InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            firstVisibleItemIndex = Math.Max(0, Math.Min(firstVisibleItemIndex, count - numberOfUIContainers));
            var startPos = generator.GeneratorPositionFromIndex(firstVisibleItemIndex);
            // An offset of 0 means the start item already has a container at startPos.Index;
            // otherwise a new container goes right after the realized container before it.
            int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

            if (traceVTPanelSwapping.TraceInfo)
                Trace.WriteLine(string.Format("startPos {{{0},{1}}} childIndex {2}", startPos.Index, startPos.Offset, childIndex));

            // With allowStartAtRealizedItem true, GenerateNext returns existing containers with
            // newlyRealized false, so they are measured again but not added a second time.
            using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                for (int itemIndex = firstVisibleItemIndex; itemIndex < Math.Min(count, firstVisibleItemIndex + numberOfUIContainers); itemIndex++)
                {
                    bool newlyRealized;
                    // Get or create the child
                    var child = generator.GenerateNext(out newlyRealized) as UIElement;
                    if (child != null)
                    {
                        if (newlyRealized)
                        {
                            // Figure out if we need to insert the child at the end or somewhere in the middle
                            if (childIndex >= children.Count)
                            {
                                base.AddInternalChild(child);

                                if (traceVTPanelSwapping.TraceInfo)
                                    Trace.WriteLine(string.Format("Add generated new child to index {0}", childIndex));
                            }
                            else
                            {
                                base.InsertInternalChild(childIndex, child);
                                
                                if (traceVTPanelSwapping.TraceInfo)
                                    Trace.WriteLine(string.Format("Insert generated new child to index {0}", childIndex));
                            }
                            generator.PrepareItemContainer(child);
                            // Marks the panel as realized, which switches later measure passes
                            // from generating containers to swapping their content.
                            isRealized = true;
                        }
                        // Measure the child
                        child.Measure(GetChildSize());
                    }

                    childIndex++;
                }

                if (traceVTPanelSwapping.TraceInfo)
                    TraceUIElements();
                //Children count too large
                RemoveExtraInternalChildren(generator);
            }
        }

        /// <summary>
        /// Collecting all the UIElements that are not in the desired range.
        /// </summary>
        /// <param name="firstVisibleItemIndex"></param>
        /// <param name="lastVisibleItemIndex"></param>
        private void CleanUpItems(int firstVisibleItemIndex, int lastVisibleItemIndex)
        {
            // Walks the containers from the end so that removing one does not shift the indices
            // still to be visited. Every container whose item lies outside the given range is
            // removed from both the generator and the panel.
            var children = this.InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            for (int i = children.Count - 1; i >= 0; i--)
            {
                GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
                if (itemIndex < firstVisibleItemIndex || itemIndex > lastVisibleItemIndex)
                {
                    generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Remove all generated containers and internal children.
        /// </summary>
        internal void CleanUpAll()
        {
            // Drops every container and flags a collection change, so the next measure pass
            // regenerates the pool and rebuilds both maps.
            HasCollectionChanged = true;
            ItemContainerGenerator.RemoveAll();
            RemoveInternalChildRange(0, Children.Count);
        }

        /// <summary>
        /// Remove extra internal Children
        /// </summary>
        /// <param name="generator"></param>
        private void RemoveExtraInternalChildren(IItemContainerGenerator generator)
        {
            // Removes children beyond the pool size from the last one down, first from the generator and then from
            // the panel; a generator exception is traced and the panel child is removed anyway.
            if (Children.Count > numberOfUIContainers)
            {
                for (int i = Children.Count - 1; i >= numberOfUIContainers; i--)
                {
                    GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                    try
                    {
                        if (childGeneratorPos.Offset == 0)
                            generator.Remove(childGeneratorPos, 1);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message);
                    }
                    RemoveInternalChildRange(childGeneratorPos.Index, 1);
                }
            }
        }

        /// <summary>
        /// Measure system called by the runtime.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Drives the recycling on every layout pass. It refreshes extent and viewport,
            // computes the visible range and the pool size, then either generates containers (on
            // the first pass, or when there are fewer children than needed) or swaps content when
            // the range moved. After a container-count or collection change it rebuilds both maps
            // and force-swaps the visible range. The full available size is returned, so the panel
            // takes whatever its parent offers.
            UpdateScrollInfo(availableSize);

            int firstVisibleItemIndex;
            int lastVisibleItemIndex;
            GetVisibleRange(out firstVisibleItemIndex, out lastVisibleItemIndex);


            int itemCount = ItemsControl.GetItemsOwner(this).Items.Count;
            // Example: a 1920 viewport and 400 tiles give ceil(4.8) + 1 = 6 containers.
            numberOfUIContainers = (int)Math.Ceiling(_viewport.Width / ChildSize.Width) + 1;//>Make sure more elements are available for shifting
            // Generation only fills the pool up to min(items, pool size); once enough children
            // exist, scrolling reuses them through SwapUIContent.
            if (!isRealized || (Children.Count < Math.Min(itemCount, numberOfUIContainers)))
            {
                GenerateUnrealizedUIElement(firstVisibleItemIndex, lastVisibleItemIndex);
            }
            else
            {
                // The swap walks the whole visible range but rebinds only tiles whose data differs
                // from their item.
                if (IsVisibleRangeChanged(firstVisibleItemIndex, lastVisibleItemIndex))
                {
                    if (traceVTPanelSwapping.TraceInfo)
                    {
                        Trace.WriteLine("VisibleRangeChanged -- Before SwapUIContent");
                        TraceCollection();
                        TraceUIElements();
                        TraceMaps();
                    }
                    SwapUIContent(firstVisibleItemIndex, lastVisibleItemIndex, false);
                    if (traceVTPanelSwapping.TraceInfo)
                    {
                        Trace.WriteLine("VisibleRangeChanged -- After SwapUIContent");
                        TraceCollection();
                        TraceUIElements();
                        TraceMaps();
                        System.Diagnostics.Trace.WriteLine(string.Empty);
                    }
                }
            }

            bool childCountChanged = (PreviousChildCount != Children.Count);
            // True on the pass right after the first generation, when containers exist but neither
            // map has been built yet; the maps are then built without a swap.
            bool initializing = ((isRealized && itemIndexToUIIndexMap == null && uiIndexToItemIndexMap == null));
            // Computed after the swap but before the previous range is updated, so it agrees with
            // the decision above; it feeds only the trace output.
            bool hasVisibleRangeChanged = IsVisibleRangeChanged(firstVisibleItemIndex, lastVisibleItemIndex);

            if (traceVTPanelSwapping.TraceInfo)
            {
                if (childCountChanged || initializing || hasVisibleRangeChanged || HasCollectionChanged)
                {
                    Trace.WriteLine(string.Format("=============================", childCountChanged));
                    if (childCountChanged)
                        Trace.WriteLine(string.Format("childCountChanged: {0} old: {1} new: {2}", childCountChanged, PreviousChildCount, Children.Count));

                    if (initializing)
                        Trace.WriteLine(string.Format("initializing: {0}", initializing));

                    if (hasVisibleRangeChanged)
                        Trace.WriteLine(string.Format("hasVisibleRangeChanged: {0}", hasVisibleRangeChanged));

                    if (HasCollectionChanged)
                        Trace.WriteLine(string.Format("HasCollectionChanged: {0}", HasCollectionChanged));
                }
            }

            // The order matters: the item map is built from the current child count, the reverse
            // map is reset to identity, and only then does SwapUIContent fill in the reverse
            // entries for visible items.
            if (childCountChanged || initializing || HasCollectionChanged)
            {
                SetItemMapping(ItemsControl.GetItemsOwner(this).Items.Count);
                SetUiContainerLocationMapping();

                if (childCountChanged || HasCollectionChanged)
                {
                    if (traceVTPanelSwapping.TraceInfo)
                    {
                        Trace.WriteLine("Children/Collection -- Before SwapUIContent");
                        TraceCollection();
                        TraceUIElements();
                        TraceMaps();
                    }
                    SwapUIContent(firstVisibleItemIndex, lastVisibleItemIndex, true);
                    if (traceVTPanelSwapping.TraceInfo)
                    {
                        Trace.WriteLine("Children/Collection -- After SwapUIContent");
                        TraceCollection();
                        TraceUIElements();
                        TraceMaps();
                        System.Diagnostics.Trace.WriteLine(string.Empty);
                    }

                    // Recorded after the forced swap, so the next pass detects further changes
                    // against this count.
                    PreviousChildCount = Children.Count;
                    HasCollectionChanged = false;
                }
            }

            // Stored at the end, so both the swaps above and the next pass compare against the
            // range of the previous pass.
            PreviousFirstVisibleItemIndex = firstVisibleItemIndex;
            PreviousLastVisibleItemIndex = lastVisibleItemIndex;
            return availableSize;
        }

        /// <summary>
        /// Arrange system called by the runtime.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Places each container at the absolute position of the item it currently shows, item
            // index times tile width, so scrolling needs only the render transform. When all
            // containers together are narrower than the final width, they are shifted by half the
            // leftover space. Example: 3 containers of 400 in 1920 are shifted by (1920 - 1200) /
            // 2 = 360.
            if (traceVTPanel.TraceInfo)
                Trace.WriteLine("ArrangeOverride");

            UpdateScrollInfo(finalSize);
            // Go through all children and arrange them.
            int end = Children.Count;
            for (int uiIndex = 0; uiIndex < end; ++uiIndex)
            {
                UIElement child = Children[uiIndex];
                double totalWidth = Children.Count * ChildSize.Width;
                double offset;
                if (totalWidth < finalSize.Width)
                {
                    offset = (finalSize.Width - totalWidth) / 2;
                    ArrangeChild(uiIndexToItemIndexMap[uiIndex], child, finalSize, offset);
                }
                else
                    ArrangeChild(uiIndexToItemIndexMap[uiIndex], child, finalSize, 0);

                if (traceVTPanel.TraceVerbose)
                    Trace.WriteLine("====> Insert UI Child : " + uiIndex + " at: " + uiIndexToItemIndexMap[uiIndex] + " Display name: " + ((ixvevo.SmartCenter.AppManagement.AppManagementSetting)((ContentPresenter)Children[uiIndex]).Content).DisplayName);
            }

            return finalSize;
        }

        /// <summary>
        /// Are we trying to show a different set of items than is currently in view?
        /// </summary>
        private bool IsVisibleRangeChanged(int currentFirstVisibleItemIndex, int currentLastVisibleItemIndex)
        {
            return (currentFirstVisibleItemIndex != PreviousFirstVisibleItemIndex || currentLastVisibleItemIndex != PreviousLastVisibleItemIndex);
        }

        /// <summary>
        /// Update the location mapping between Items and Containers when Items are added or removed
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            // Handles collection changes reported by the generator. Removals, replacements and
            // moves drop the affected containers from the panel; additions realize containers for
            // the visible range. Every handled change sets HasCollectionChanged, so the next
            // measure pass rebuilds both maps and force-swaps content.
            int count = ItemsControl.GetItemsOwner(this).Items.Count;
            if (traceVTPanelSwapping.TraceInfo)
            {
                Trace.WriteLine("===========================================");
                Trace.WriteLine(string.Format("OnItemsChanged {0}, ItemsCount {1}, SamePanelDragDrop {2}", args.Action, count, SamePanelDragDrop));
                TraceCollection();
                TraceUIElements();
            }

            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    HasCollectionChanged = true;
                    int childrenCountBefore = Children.Count; 
                    if (traceVTPanelSwapping.TraceInfo)  
                        Trace.WriteLine(string.Format("Before RemoveInternalChildRange Children count is {0}",Children.Count));
                    // args.Position is a generator position among realized containers, and
                    // ItemUICount is the number of containers involved, which is zero when the
                    // changed items had none.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);    
                    if (traceVTPanelSwapping.TraceInfo)  
                        Trace.WriteLine(string.Format("After RemoveInternalChildRange Children count is {0}",Children.Count));
                    int childrenCountAfter = Children.Count;
                    if (traceVTPanelSwapping.TraceInfo)
                        Trace.WriteLine(string.Format("args.Position: {{{0},{1}}}, countBefore {2}, countAfter {3}", args.Position.Index, args.Position.Offset, childrenCountBefore, childrenCountAfter));

                    break;
                case NotifyCollectionChangedAction.Add:
                    HasCollectionChanged = true;
                    if (traceVTPanelSwapping.TraceInfo)
                        Trace.WriteLine("Adding a child");
                    int firstVisibleItemIndex;
                    int lastVisibleItemIndex;
                    GetVisibleRange(out firstVisibleItemIndex, out lastVisibleItemIndex);
                    GenerateUnrealizedUIElement(firstVisibleItemIndex, lastVisibleItemIndex);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Helper Method
        /// <summary>
        /// Calculated the extent of the virtualizing tile panel.        
        /// </summary>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            // The extent is a single row, item count times tile width by one tile height;
            // availableSize is not used. Example: 20 items of 400 give 8000.
            return new Size(itemCount * ChildSize.Width, 1 * ChildSize.Height);
        }

        /// <summary>
        /// Get the range of children that are visible.
        /// </summary>
        /// <param name="firstVisibleItemIndex">The item index of the first visible item.</param>
        /// <param name="lastVisibleItemIndex">The item index of the last visible item.</param>
        private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {
            // Divides the offset, and the offset plus the viewport width, by the tile width and
            // floors both, then clamps the result to the list. Example: offset 1000, viewport 1920
            // and tile 400 give items 2 to 7. A negative offset from overscroll clamps the first
            // index to 0; with no items the last index is -1, so loops over the range do nothing.
            firstVisibleItemIndex = (int)Math.Floor(_offset.X / ChildSize.Width);
            lastVisibleItemIndex = (int)Math.Floor((_offset.X + _viewport.Width) / ChildSize.Width);

            var itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            if (lastVisibleItemIndex >= itemCount)
            {
                lastVisibleItemIndex = itemCount - 1;
            }
            if (firstVisibleItemIndex < 0)
            {
                firstVisibleItemIndex = 0;
            }
        }

        /// <summary>
        /// Get the size of the child controls.
        /// </summary>
        private Size GetChildSize()
        {
            return ChildSize;
        }

        /// <summary>
        /// Arrange the child
        /// </summary>
        private void ArrangeChild(int itemIndex, UIElement child, Size finalSize, double offset)
        {
            // Stores the same absolute position in the ChildLocation attached property as it uses
            // for the arrange rectangle.
            Rect childRect = new Rect(itemIndex * ChildSize.Width + offset, 0, ChildSize.Width, ChildSize.Height);
            child.SetValue(ChildLocationProperty, new Point(itemIndex * ChildSize.Width + offset, 0));
            child.Arrange(childRect);            
        }

        #endregion

        #region IScrollInfo Members
        /// <summary>
        /// Scroll owner.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// Can we scroll horizontally?
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get;
            set;
        }

        /// <summary>
        /// Can we scroll vertically?
        /// </summary>
        public bool CanVerticallyScroll
        {
            get;
            set;
        }

        /// <summary>
        /// The current horizontal scroll offset.
        /// </summary>
        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        /// <summary>
        /// The current vertical scroll offset.
        /// </summary>
        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        /// <summary>
        /// The extent of the virtualizing panel
        /// </summary>
        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        /// <summary>
        /// The extent of the virtualizing panel
        /// </summary>
        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        /// <summary>
        /// The viewport height of the virtualizing panel
        /// </summary>
        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        /// <summary>
        /// The viewport width of the virtualizing panel
        /// </summary>
        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        /// <summary>
        /// Scroll one line up.
        /// </summary>
        public void LineUp()
        {
            // Vertical steps are 10 units and pages are the viewport height. SetVerticalOffset
            // clamps them, and the offset stays at 0 whenever the viewport is at least as tall as
            // the one-row extent.
            SetVerticalOffset(VerticalOffset - 10);
        }

        /// <summary>
        /// Scroll one line down.
        /// </summary>
        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + 10);
        }

        /// <summary>
        /// Scroll one page up.
        /// </summary>
        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewport.Height);
        }

        /// <summary>
        /// Scroll one page down.
        /// </summary>
        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + _viewport.Height);
        }

        /// <summary>
        /// Scroll up for a mouse wheel movement.
        /// </summary>
        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - 10);
        }

        /// <summary>
        /// Scroll down for a mouse wheel movement.
        /// </summary>
        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + 10);
        }

        /// <summary>
        /// Scroll one line left.
        /// </summary>
        public void LineLeft()
        {
            // Horizontal line steps go through SetHorizontalOffset and are therefore damped beyond
            // the edges.
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        /// <summary>
        /// Scroll one line right.
        /// </summary>
        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        /// <summary>
        /// Gets or sets a value that specifies whether layout should cause centering when there
        /// are fewer items to display than the size of the panel.
        /// </summary>
        public bool CenterEndItems
        {
            // When true, the edges become the offsets that centre the first and last tile, so the
            // list ends can rest in the middle of the viewport.
            get { return (bool)GetValue(CenterEndItemsProperty); }
            set { SetValue(CenterEndItemsProperty, value); }
        }
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        /// <summary>
        /// Scroll one line left for a mouse wheel movement.
        /// </summary>
        public void MouseWheelLeft()
        {
        }

        /// <summary>
        /// Scroll one line right for a mouse wheel movement.
        /// </summary>
        public void MouseWheelRight()
        {
        }

        /// <summary>
        /// Scroll one page left.
        /// </summary>
        public void PageLeft()
        {
        }

        /// <summary>
        /// Scroll one page right.
        /// </summary>
        public void PageRight()
        {
        }

        /// <summary>
        /// Set the current horizontal scroll offset.
        /// </summary>
        /// <param name="offset">The offset value.</param>
        public void SetHorizontalOffset(double offset)
        {
            // Applies a new offset with rubber-band damping: beyond an edge only a quarter of the
            // excess is kept. Example: left edge 0 and a request of -80 give -20; right edge 6080
            // and a request of 6200 give 6110. It updates the offset, the timer position,
            // PropertyChanged listeners and the scroll owner, moves the row through the transform,
            // and invalidates measure so the next pass swaps content for the new range.
            if (traceVTPanelScroll.TraceInfo)
                Trace.WriteLine("SetHorizontalOffset: " + offset);

            const bool edgeDetect = true;
            var viewportWidth = _viewport.Width;
            var extentWidth = _extent.Width;

            var leftEdge = GetLeftEdgeOffset();
            var rightEdge = GetRightEdgeOffset();

            if (traceVTPanelScroll.TraceInfo)
                Trace.WriteLine("Left edge is: " + leftEdge + " Right edge is: " + rightEdge);

            if (edgeDetect)
            {
                if (offset < leftEdge)
                {
                    var remainder = offset;
                    remainder -= leftEdge;
                    remainder /= 4;
                    remainder += leftEdge;
                    if (traceVTPanelScroll.TraceInfo)
                        Trace.WriteLine("Left edge adjustment: " + remainder);
                    offset = remainder;
                }
                else if (offset > rightEdge)
                {
                    var remainder = offset;
                    remainder -= rightEdge;
                    remainder /= 4;
                    remainder += rightEdge;
                    if (traceVTPanelScroll.TraceInfo)
                        Trace.WriteLine("Right edge adjustment: " + remainder);
                    offset = remainder;
                }
            }

            if (traceVTPanelScroll.TraceInfo)
                Trace.WriteLine("Adjusted offset: " + offset);

            _offset.X = offset;
            // Keeping _currentPos equal to the offset lets the next timer animation begin from
            // here; AnimateToCenterOfTile depends on this because it does not set _currentPos
            // itself.
            _currentPos = offset;
            ci.Notify(this, "HorizontalOffset");
            if (_owner != null)
                _owner.InvalidateScrollInfo();
            //Transforms the render output according to the new offset position.
            _trans.X = -offset;
            // Force us to realize the correct children
            InvalidateMeasure();
        }

        /// <summary>
        /// Set the current vertical scroll offset.
        /// </summary>
        /// <param name="offset">The offset value.</param>
        public void SetVerticalOffset(double offset)
        {
            // Clamps to the range 0 to extent height minus viewport height, and to 0 when the
            // viewport is at least as tall as the extent. Example: extent 600, viewport 400 and a
            // request of 300 give 200. Unlike the horizontal setter, it raises no PropertyChanged.
            if (offset < 0 || _viewport.Height >= _extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewport.Height >= _extent.Height)
                {
                    offset = _extent.Height - _viewport.Height;
                }
            }
            _offset.Y = offset;

            if (_owner != null)
                _owner.InvalidateScrollInfo();

            _trans.Y = -offset;
            //Force us to realize the correct children
            InvalidateMeasure();
        }

        //Sets the current horizontal scroll offset without any left/right edge adjustment.
        private void ForceHorizontalOffset(double offset)
        {
            // Makes the same updates as SetHorizontalOffset without damping; timer steps and
            // extent corrections use it because they need the exact value.
            if (traceVTPanelScroll.TraceInfo)
                Trace.WriteLine("ForceHorizontalOffset: " + offset);

            _offset.X = offset;
            _currentPos = offset;
            ci.Notify(this, "HorizontalOffset");
            if (_owner != null)
                _owner.InvalidateScrollInfo();

            _trans.X = -offset;
            // Force us to realize the correct children
            InvalidateMeasure();
        }

        /// <summary>
        /// This method updates the extent based on how many items we have and also let the scrollviewer set
        /// up the correct scrolling state.
        /// </summary>
        /// <param name="availableSize">The size available.</param>
        private void UpdateScrollInfo(Size availableSize)
        {
            // When the extent changes, it is replaced, and if it shrank the offset is pulled back
            // so the view does not hang past the new end. The viewport is updated only afterwards,
            // so these corrections use the previous viewport width. An extent no wider than the
            // viewport, or zero items, resets the offset to 0.
            var itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            Size extent = CalculateExtent(availableSize, itemCount);

            if (extent != _extent)
            {
                // grow is true when the new extent is narrower than the old one.
                bool grow = extent.Width < _extent.Width;

                // growWidth is how far the right end of the view lies past the new extent;
                // growPageChange is how far it lay past the old one.
                double growWidth = (_offset.X + _viewport.Width) - extent.Width;
                double growPageChange = (_offset.X + _viewport.Width) - _extent.Width;
                _extent = extent;

                // Example: tile 400, 20 items become 19, offset 6080, viewport 1920. The view end
                // 8000 is not past the old extent, but it is 400 past the new 7600, so the offset
                // drops to 5680 and the last tile stays at the right edge. If the view end was
                // already past the old extent, one tile width is subtracted instead.
                if (grow && extent.Width > _viewport.Width)
                {
                    if (Math.Floor(growPageChange) > 0)
                    {
                        ForceHorizontalOffset(HorizontalOffset - ChildSize.Width);
                    }
                    else
                    {
                        if (Math.Floor(growWidth) > 0)
                        {
                            if (HorizontalOffset - growWidth > 0)
                                ForceHorizontalOffset(HorizontalOffset - growWidth);
                            else ForceHorizontalOffset(0);
                        }
                    }
                }

                if (extent.Width <= _viewport.Width)
                    ForceHorizontalOffset(0);
                if (itemCount == 0)
                    ForceHorizontalOffset(0);

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }
            }
            // The viewport follows the size passed in, and both measure and arrange call this, so
            // it stays current.
            if (availableSize != _viewport)
            {
                _viewport = availableSize;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty CenterEndItemsProperty = DependencyProperty.Register(
            "CenterEndItems",
            typeof(bool),
            typeof(VirtualizingTilePanel),
            new PropertyMetadata(false));

        #endregion
        #region Force horizontal offset when list end reached.

        /// <summary>
        /// The currently running end-of-list animation.
        /// </summary>
        private readonly DoubleAnimation _listEndAnimation;

        /// <summary>
        /// The target value of the current (or last) end-of-list animation.
        /// </summary>
        private double _listEndAnimationTarget;



        /// <summary>
        /// Apply the target offset once the end-of-list animation has completed.
        /// </summary>
        private void ListEndAnimation_Completed(object sender, EventArgs e)
        {
            // Commits a finished bounce. First the per-frame handler is detached; the new delegate
            // matches on target and method, so one subscription goes. Then the transform's value
            // is set to the target and the offset and timer position are derived from it, and only
            // then is the animation removed. In the other order, X would briefly show its old base
            // value.
            _listEndAnimation.CurrentTimeInvalidated -= new EventHandler(_listEndAnimation_CurrentTimeInvalidated);
            _listEndAnimation.BeginTime = null;
            //Set the actual values of TranslateTransform
            _trans.X = _listEndAnimationTarget;
            _offset.X = -_trans.X;
            _currentPos = _offset.X;
            //Remove the animation now, or we won't be able to scroll the content
            _trans.BeginAnimation(TranslateTransform.XProperty, null);
            RaiseStopScrollingEvent(this);
        }

        /// <summary>
        /// Add a ListEndAnimation Completed handler.
        /// </summary>
        private void AddListEndAnimationCompletedHandler()
        {
            // Each bounce adds a fresh delegate both to the animation and to the list, so
            // RemoveListEndAnimationCompletedHandlers can detach exactly those.
            var handler = new System.EventHandler(ListEndAnimation_Completed);
            _listEndAnimationCompletedHandlers.Add(handler);
            _listEndAnimation.Completed += handler;
        }

        /// <summary>
        /// Remove all the ListEndAnimation completed handlers.
        /// </summary>
        private void RemoveListEndAnimationCompletedHandlers()
        {
            foreach (var handler in _listEndAnimationCompletedHandlers)
            {
                _listEndAnimation.Completed -= handler;
            }
            _listEndAnimationCompletedHandlers.Clear();
        }

        /// <summary>
        /// Get left edge offset.
        /// </summary>
        private double GetLeftEdgeOffset()
        {
            // Lowest resting offset: normally 0 minus the edge distance, or, with CenterEndItems,
            // the negative offset that centres tile 0. Example: viewport 1920 and tile 400 give
            // -760.
            if (CenterEndItems)
                return GetCenteredTileOffset(0);
            return -_edgeDistance;
        }

        /// <summary>
        /// Get right edge offset.
        /// </summary>
        private double GetRightEdgeOffset()
        {
            // Highest resting offset: extent minus viewport when the row is wider than the
            // viewport, otherwise 0. With CenterEndItems it centres the last item of the list.
            if (CenterEndItems)
                return GetCenteredTileOffset(ItemsControl.GetItemsOwner(this).Items.Count - 1);
            if (_extent.Width > _viewport.Width)
                return _extent.Width - _viewport.Width + _edgeDistance;
            return 0;
        }

        /// <summary>
        /// Get corrected width offset (width adjusted to center the tile)
        /// </summary>
        private double GetCenteredTileOffset(double tileindex)
        {
            // Offset that puts a tile's centre at the viewport centre: the tile's left edge minus
            // half the free width. Example: index 3, tile 400 and viewport 1920 give 1200 - 760 =
            // 440.
            double center = (_viewport.Width - ChildSize.Width) / 2;
            return tileindex * ChildSize.Width - center;
        }
        #endregion

        #region INotifyPropertyChanged
        // Declare the event
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized accessors lock on this panel while delegates are combined or removed,
            // so concurrent subscriptions do not overwrite each other.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ci = (PropertyChangedEventHandler)Delegate.Combine(ci, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ci = (PropertyChangedEventHandler)Delegate.Remove(ci, value); }
        }

        #endregion


        /// <summary>
        /// Scrolls the item at the specified index into view.
        /// </summary>
        /// <param name="index">Specify the zero-based index of the item to bring into view. </param>
        public void ScrollIntoView(int index)
        {
            // Animates the item to the screen centre, using the scaled tile width both for the
            // item's position and for the centring gap. It does nothing while there are fewer
            // children or items than ceil(viewport / tile) + 1, for indices outside the list, and
            // when the application is not a SmartCenterApp. Example: tile 400, scale 1, screen
            // 1920, index 5 and offset 1000 give 760 + (1000 - 2000) = -240, so the destination is
            // 1240.
            int itemCount = ItemsControl.GetItemsOwner(this).Items.Count;
            int numberOfUIContainers = (int)Math.Ceiling(_viewport.Width / ChildSize.Width) + 1;
            if ((Math.Min(itemCount, Children.Count) < numberOfUIContainers))
                return;
            if ((itemCount > 0) && (index < itemCount))
            {
                SmartCenterApp _App = Application.Current as SmartCenterApp;
                if (_App != null)
                {
                    double childWidth = ChildSize.Width * _App.ScaleWidth;
                    double currentOffset = childWidth * index;
                    double newOffset = HorizontalOffset - currentOffset;
                    double centerOffset = (_App.FullScreenWidth - childWidth) / 2;
                    AnimateToPosition(centerOffset + newOffset, null);
                }
            }
        }
        /// <summary>
        /// Starts the back-and-forth motion from offset 0. GetNextValue reverses it at 0 and at
        /// PageWidth and resets the step at each turn. This mode does not set the stop flag itself,
        /// so it runs until _bStopAnimation is set elsewhere.
        /// </summary>
        public void AutoLeftAndRight()
        {
            _bPageScroll = false;
            _currentPos = 0;
            _step = DESIREDSTEP;
            InitAnimation();
        }

        /// <summary>
        /// offsetValue is subtracted from the current offset to give the destination, and
        /// _direction is true when that destination is larger. callBack may be null; otherwise it
        /// runs once on the UI thread when the animation stops.
        /// </summary>
        public void AnimateToPosition(double offsetValue, Action callBack)
        {
            _bPageScroll = true;
            _direction = offsetValue < 0;
            _currentPos = HorizontalOffset;
            destinationPos = HorizontalOffset - offsetValue;
            _step = DESIREDSTEP;
            CallbackEvent = callBack;
            InitAnimation();
        }

        /// <summary>
        /// Computes the offset that centres the tile: index times width minus half the free
        /// viewport width (tile 400, viewport 1920, index 10 give 4000 - 760 = 3240). When the
        /// whole row fits, the target is half a viewport: negative for item 0, positive otherwise.
        /// With a single item and a positive current offset, the target is negated and the motion
        /// runs towards larger offsets. The motion starts from _currentPos with a step of 6.
        /// </summary>
        public void AnimateToCenterOfTile(int index)
        {
            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine(String.Format("AnimateToCenterOfTile: {0}", index));

            double dNewPosition;
            if (_viewport.Width >= _extent.Width)
            {
                if (index == 0)
                    dNewPosition = -(_viewport.Width / 2);
                else
                    dNewPosition = _viewport.Width / 2;
            }
            else
            {
                Size size = ChildSize;
                dNewPosition = size.Width * index - (_viewport.Width / 2 - ChildSize.Width / 2);
            }
            _bPageScroll = true;
            if (index == 0 && ItemsControl.GetItemsOwner(this).Items.Count == 1)
            {
                if (HorizontalOffset > 0)
                {
                    _direction = true;
                    dNewPosition = -dNewPosition;
                }
                else
                    _direction = false;
            }
            else
            {
                if (HorizontalOffset < dNewPosition)
                    _direction = true;
                else
                    _direction = false;
            }
            destinationPos = dNewPosition;
            _step = 6;

            if (traceVTPanelMouse.TraceInfo)
                Trace.WriteLine(String.Format("AnimateToCenterOfTile destinationPos = {0} _step {1}", destinationPos, _step));

            InitAnimation();
        }

        /// <summary>
        /// Scroll left until last TV is at the left edge - subtractMovement
        /// </summary>
        /// <param name="subtractMovement"></param>
        public void AnimateLeft(double subtractMovement)
        {
            // Moves one panel width plus subtractMovement towards larger offsets and stops at
            // extent minus viewport; a negative argument shortens the move.
            _bPageScroll = true;
            _direction = true;
            _currentPos = HorizontalOffset;
            destinationPos = HorizontalOffset + ActualWidth + subtractMovement;
            if (destinationPos > _extent.Width - _viewport.Width)
                destinationPos = _extent.Width - _viewport.Width;
            _step = 5;
            InitAnimation();
        }

        /// <summary>
        /// Scroll right until first TV is at the right edge - subtractMovement
        /// </summary>
        /// <param name="subtractMovement"></param>
        public void AnimateRight(double subtractMovement)
        {
            // Mirror of AnimateLeft: moves one panel width plus subtractMovement towards smaller
            // offsets, and not below 0.
            _bPageScroll = true;
            _direction = false;
            _currentPos = HorizontalOffset;
            destinationPos = HorizontalOffset - ActualWidth - subtractMovement;
            if (destinationPos < 0)
                destinationPos = 0;
            _step = 5;
            InitAnimation();
        }

        /// <summary>
        /// Pages one screen width forward and snaps down to a tile boundary with integer division.
        /// Example: offset 1000, screen 1920 and tile 400 give 2920 / 400 = 7, so the destination
        /// is 2800. The destination is not clamped here; the edge check that runs after the stop
        /// bounces back any overshoot.
        /// </summary>
        public void AnimateLeft()
        {
            _bPageScroll = true;
            _direction = true;
            _currentPos = HorizontalOffset;
            destinationPos = ((int)(HorizontalOffset + PageWidth) / (int)ChildSize.Width) * ChildSize.Width;
            _step = DESIREDSTEP;
            InitAnimation();
        }

        /// <summary>
        /// Pages one screen width back. Integer division truncates towards zero, so offset 1000
        /// gives -920 / 400 = -2 and a destination of -800, which the edge bounce after the stop
        /// pulls back to the left edge.
        /// </summary>
        public void AnimateRight()
        {
            _bPageScroll = true;
            _direction = false;
            _currentPos = HorizontalOffset;
            destinationPos = ((int)(HorizontalOffset - PageWidth) / (int)ChildSize.Width) * ChildSize.Width;
            _step = DESIREDSTEP;
            InitAnimation();
        }
        #region Members -- page continue scroll
        /// <summary>
        /// True moves towards larger offsets, so the content shifts left; false moves towards
        /// smaller offsets.
        /// </summary>
        bool _direction = true;

        #endregion
        #region Members -- paging
        /// <summary>
        /// Target offset in page mode; GetNextValue clamps onto it exactly, and its equality test
        /// relies on that.
        /// </summary>
        double destinationPos;
        #endregion

        #region GetNextValue
        // boolean flag to decide how to calculate the new position value        
        private bool _bPageScroll;

        // current position of the page- it is also the new offset for scroll
        private double _currentPos = 0;

        // increment to the next value
        private double _step = DESIREDSTEP;        

        /// <summary>
        /// Method that calculates the new position value, checks its consistency and
        /// returns true if the value has been successfully calculated, false otherwise.
        /// </summary>
        /// <returns></returns>
        private bool GetNextValue()
        {
            // Advances _currentPos by a growing step and returns false once stopped. In page mode
            // the stop comes when the position equals the destination: the tick that reaches it
            // clamps exactly onto it, and the following tick sees the equality. In back-and-forth
            // mode the direction turns at 0 and at PageWidth.
            if (_bPageScroll)
            {
                if (_currentPos == destinationPos)
                {
                    _bStopAnimation = true;
                }
            }
            else
            {
                if (_currentPos <= 0)
                {
                    _step = DESIREDSTEP;
                    _direction = true;
                }
                if (_currentPos >= PageWidth)
                {
                    _step = DESIREDSTEP;
                    _direction = false;
                }
            }

            if (_bStopAnimation == false)
            {
                
                // The added term is PageWidth times |tanh(2s) - exp(0.02/s)|. For the starting
                // steps used here it shrinks as the step grows, so the motion keeps speeding up
                // but more gently. Example with PageWidth 1920: a step of 6 gains about 6.4 and
                // becomes about 12.4; a step of 60 gains about 0.64.
                _step += PageWidth * (Math.Abs(Math.Tanh(2 * _step) - Math.Exp(0.02 / _step)));

                if (_direction)
                {
                    _currentPos += _step;
                }

                else
                {
                    _currentPos -= _step;
                }
                if (_bPageScroll)
                {
                    if (_direction)
                    {
                        // Clamping lands exactly on the destination, so the equality test at the
                        // top fires on the next tick and no step overshoots.
                        if (_currentPos > destinationPos)
                            _currentPos = destinationPos;
                    }
                    else
                    {
                        if (_currentPos < destinationPos)
                            _currentPos = destinationPos;
                    }
                }
            }

            if (traceVTPanelAnimation.TraceInfo)
                Trace.WriteLine(String.Format("GetNextValue() _currentPos {0} destinationPos {1} step {2}", _currentPos, destinationPos, _step));

            return !(_bStopAnimation);
        }
        #endregion
        #region Manually Calling TimerTickMethod
        /// <summary>
        /// The timer method that is called every specified method.
        /// </summary>
        /// <param name="state">TimeSpan elapsed since the last call.</param>
        private void TimerTickMethod(Object state)
        {

            // Runs on a thread-pool thread. The single-argument Timer constructor passes the timer
            // itself as state, so each tick can dispose its own one-shot timer. The step is
            // computed and applied synchronously on the UI thread, and a new timer is armed only
            // while GetNextValue returns true, so the chain ends by itself. When the stop flag is
            // set afterwards, StopAnimation runs from this thread.
            Timer tmr = state as Timer;
            if (tmr != null)
            {
                if (_bStopAnimation == false)
                {
                    tmr.Dispose();

                    // But we need this to make sure the close animation is run on the UI thread.
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            // CheckFrameRate is raised once per step, before the new position is
                            // applied.
                            this.RaiseEvent(new RoutedEventArgs(VirtualizingTilePanel.CheckFrameRateEvent, this));
                            if (GetNextValue())
                            {
                                ForceHorizontalOffset(_currentPos);
                                tmr = new Timer(new TimerCallback(TimerTickMethod));
                                // Page scrolls tick every 10 ms and the back-and-forth motion
                                // every 5 ms; a period of 0 makes each timer fire only once.
                                tmr.Change(_bPageScroll ? DESIREDINTERVAL * 2 : DESIREDINTERVAL, 0);
                            }
                        }));
                }
            }
            if (_bStopAnimation == true)
            {
                StopAnimation();
            }
        }


        #endregion
        #region Functions -- Initialisers

        #region InitAnimation
        /// <summary>
        /// Function that initializes the tile scrolling to its start position.
        /// </summary>
        public void InitAnimation()
        {
            // Raises StartScrolling once per scroll session, arms the first one-shot timer, and
            // then clears the stop flag that lets the ticks proceed.
            object sender = this;

            // raise a start scrolling event, and
            RaiseStartScrollingEvent(sender);

            // set the timer to call the method at the above specified marks.

            _timer = new Timer(new TimerCallback(TimerTickMethod));
            _timer.Change(_bPageScroll ? DESIREDINTERVAL * 2 : DESIREDINTERVAL, 0);


            _bStopAnimation = false;
        }
        #endregion

        /// <summary>
        /// _isScrolling makes Start and Stop alternate, so repeated calls from drags and timer
        /// steps raise StartScrolling only once until a matching stop. A null source defaults to
        /// the panel.
        /// </summary>
        public void RaiseStartScrollingEvent(object source)
        {
            if (!_isScrolling)
            {
                _isScrolling = true;
                if (source == null) source = this;
                this.RaiseEvent(new RoutedEventArgs(VirtualizingTilePanel.StartScrollingEvent, source));
            }
        }

        /// <summary>
        /// Raises StopScrolling only if a start is outstanding, then allows the next start.
        /// </summary>
        public void RaiseStopScrollingEvent(object source)
        {
            if (_isScrolling)
            {
                _isScrolling = false;
                if (source == null) source = this;
                this.RaiseEvent(new RoutedEventArgs(VirtualizingTilePanel.StopScrollingEvent, source));
            }
        }
        #endregion


        /// <summary>
        /// Called from the timer thread, so each UI step goes through Dispatcher.Invoke, which
        /// waits until the UI thread has run it. Stop followed by Start gives listeners a stop and
        /// a fresh start. DoListEndAnimation then either bounces to the edge, and its completion
        /// raises the final stop, or raises that stop at once. The callback runs after that and is
        /// cleared, so it fires once.
        /// </summary>
        public void StopAnimation()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                RaiseStopScrollingEvent(this);
            }));

            this.Dispatcher.Invoke(new Action(() =>
            {
                RaiseStartScrollingEvent(this);
            }));

            this.Dispatcher.Invoke(new Action(DoListEndAnimation));

            _bStopAnimation = true;
            if (CallbackEvent != null)
            {
                // Needs to be run in the UI Thread
                this.Dispatcher.Invoke(CallbackEvent);
                CallbackEvent = null;
            }
        }

        #region IsAccelerate
        /// <summary>
        /// True between a raised StartScrolling and the next StopScrolling.
        /// </summary>
        private bool _isScrolling = false;
        /// <summary>
        /// Action run after the current timer animation stops; AnimateToPosition sets it and
        /// StopAnimation clears it after invoking it.
        /// </summary>
        private Action CallbackEvent;
        #endregion

        #region ALL INITIALIZATION / INSTANTIATION / DECLARATION
        /// <summary>
        /// Holds the first timer of a chain; each later tick creates its own timer in a local
        /// variable.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Direct routed event raised on the UI thread at every timer step.
        /// </summary>
        public static readonly RoutedEvent CheckFrameRateEvent = EventManager.RegisterRoutedEvent("CheckFrameRate", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(VirtualizingTilePanel));

        public event RoutedEventHandler CheckFrameRate
        {
            add { AddHandler(CheckFrameRateEvent, value); }
            remove { RemoveHandler(CheckFrameRateEvent, value); }
        }
        #endregion


    }
}
