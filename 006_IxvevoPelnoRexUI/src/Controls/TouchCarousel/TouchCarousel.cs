using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Ixvevo.PelnoRex.UI.Utility;
using System.Windows.Data;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.AmsRuntime;
using ixvevo.SmartCenter.Lib;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel {
    /// <summary>
    /// Carousel row that accepts tiles torn out of itself or out of a sibling carousel. It shows a
    /// drop marker in its adorner layer and auto-scrolls while the shared dragging window is near
    /// either edge.
    /// </summary>
    public class TouchCarousel : ItemsControl, IScrollableLayer {

        #region auto scroll
        /// <summary>
        /// The timer ticks every 10 ms and moves ScrollPosition by 4 per tick, which is about 400
        /// units per second.
        /// </summary>
        private const double _autoScrollInterval = 10;
        private double _currentScrollPosition;
        private double _autoScrollIncrement = 4;
        private readonly DispatcherTimer _autoScrollTimer = new DispatcherTimer();
        public static readonly DependencyProperty AutoScrollBoundaryProperty =
            DependencyProperty.Register("AutoScrollBoundary", typeof(double), typeof(TouchCarousel), new UIPropertyMetadata(100.0));

        public double AutoScrollBoundary {
            get { return (double)GetValue(AutoScrollBoundaryProperty); }
            set { SetValue(AutoScrollBoundaryProperty, value); }
        }

        #endregion

        private Adorner _adorner;
        private AdornerLayer _adornerLayer;

        /// <summary>
        /// These statics are shared by every carousel instance. One window and one dragged tile
        /// serve all rows, so a tile torn out of one row can be dropped on another.
        /// </summary>
        private static Window _tileDraggingWindow;
        private static DraggedTile _draggedTile;
        private static TouchCarouselTile _originalTile;

        private TranslateTransform _adornerTranslateTransform;
        private ScaleTransform _adornerScaleTransform;

        /// <summary>
        /// This is shared across carousels and holds the marker X from the last hover update. A
        /// change in X triggers a fresh fade-in.
        /// </summary>
        private static double _lastInsertionPointX = 0;

        private bool _isAutoScrolling;

        private static DoubleAnimation _adornerFadeIn;
        private static DoubleAnimation _adornerFadeOut;

        static TouchCarousel() {
            UiResources.ApplyDefaultStyle<TouchCarousel>();
            ScrollableLayerProperties.AddOwner<TouchCarousel>();
        }

        #region MultiCarouselDraggedItemDropped

        public static readonly RoutedEvent MultiCarouselDraggedItemDroppedEvent = EventManager.RegisterRoutedEvent("MultiCarouselDraggedItemDropped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TouchCarousel));
        public event RoutedEventHandler MultiCarouselDraggedItemDropped {
            add { AddHandler(MultiCarouselDraggedItemDroppedEvent, value); }
            remove { RemoveHandler(MultiCarouselDraggedItemDroppedEvent, value); }
        }

        #endregion

        // Timings for fading animation and stuff
        private static Storyboard _adornerFadeInSb;
        private static Storyboard _adornerFadeOutSb;

        public TouchCarousel() {
            Loaded += TouchCarousel_Loaded;
            AddHandler(DragRegion.DragRegionTearOutEvent, new DragRegionTearOutEventHandler(DragRegionTornOut));

            _autoScrollTimer.Interval = TimeSpan.FromMilliseconds(_autoScrollInterval);
            _autoScrollTimer.Tick += AutoScroll;

            Unloaded += TouchCarousel_Unloaded;
        }

        void TouchCarousel_Unloaded(object sender, RoutedEventArgs e) {
            RemoveHandler(DragRegion.DragRegionTearOutEvent, new DragRegionTearOutEventHandler(DragRegionTornOut));

            _isAutoScrolling = false;
            _autoScrollTimer.Stop();

            if (_tileDraggingWindow != null) {
                _tileDraggingWindow.LocationChanged -= TileDraggingWindowLocationChanged;
                _tileDraggingWindow.Hide();
            }
            if (_draggedTile != null) {
                _draggedTile.OnDraggedTileDropped -= DraggedTileDropped;
            }
            if (_adornerLayer != null && _adorner != null) {
                _adornerLayer.Remove(_adorner);
            }
        }

        /// <summary>
        /// The sign of _autoScrollIncrement sets the direction. It is negative near the left edge,
        /// so ScrollPosition increases there, and positive near the right edge, so it decreases.
        /// </summary>
        private void AutoScroll(object sender, EventArgs e) {
            ScrollPosition -= _autoScrollIncrement;
        }

        /// <summary>
        /// An empty carousel over a source collection, with pt inside it: in three-row basic mode the
        /// whole row is then one drop target.
        /// </summary>
        private bool IsEmptyCarouselUnder(Point pt) {
            return ItemsSource is ListCollectionView // Don't accept drops if the source collection is null
                && Items.Count == 0
                && pt.X >= 0 && pt.X <= ActualWidth // set drop target to a single carousel, no matter where the user's hovering
                && pt.Y >= 0 && pt.Y <= ActualHeight;
        }

        private void TouchCarousel_Loaded(object sender, RoutedEventArgs e) {
            // Reattach the handlers that Unloaded detached.
            RemoveHandler(DragRegion.DragRegionTearOutEvent, new DragRegionTearOutEventHandler(DragRegionTornOut));
            AddHandler(DragRegion.DragRegionTearOutEvent, new DragRegionTearOutEventHandler(DragRegionTornOut));
            if (_tileDraggingWindow != null) {
                _tileDraggingWindow.LocationChanged -= TileDraggingWindowLocationChanged;
                _tileDraggingWindow.LocationChanged += TileDraggingWindowLocationChanged;
            }
            if (_draggedTile != null) {
                _draggedTile.OnDraggedTileDropped -= DraggedTileDropped;
                _draggedTile.OnDraggedTileDropped += DraggedTileDropped;
            }

            // Add the drop adorner.
            _adorner = new TouchCarouselDropAdorner(this) { IsHitTestVisible = false };
            _adornerLayer = AdornerLayer.GetAdornerLayer(this);
            _adornerLayer.Add(_adorner);
            _adornerLayer.Opacity = 0;

            _adornerTranslateTransform = new TranslateTransform(0, 0);
            // The marker is scaled vertically around Y = 25, not around its top edge.
            _adornerScaleTransform = new ScaleTransform(1, 1) { CenterY = 25 };

            // Create static values for animation
            if (_adornerFadeOut == null) {
                // Created once for all carousels. From is read when the first carousel loads, just
                // after the layer opacity was set to 0.
                _adornerFadeOut = new DoubleAnimation {
                    From = _adornerLayer.Opacity,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(50)
                };
            }
            if (_adornerFadeIn == null) {
                _adornerFadeIn = new DoubleAnimation {
                    From = _adornerLayer.Opacity,
                    To = 1,
                    Duration = TimeSpan.FromMilliseconds(50)
                };
            }

            // Create storyboards for animation
            _adornerFadeInSb = new Storyboard();
            // These storyboards are static, so each carousel that loads replaces the ones created
            // by earlier carousels.
            _adornerFadeOutSb = new Storyboard();

            // Clean up storyboard
            EventHandler storyboardCompleted = (s, e1) => {
                                                   // Reading Opacity returns the animated value, and
                                                   // assigning it writes that value as the local value.
                                                   // The final opacity then survives once the animation
                                                   // is cleared.
                                                   _adornerLayer.Opacity = _adornerLayer.Opacity;
                                               };
            _adornerFadeInSb.Completed += storyboardCompleted;
            _adornerFadeOutSb.Completed += storyboardCompleted;
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Create window (for dragging functionality)
            if (_tileDraggingWindow == null) {
                _tileDraggingWindow = new Window {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = new SolidColorBrush(Colors.Transparent),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    Topmost = true,
                    ResizeMode = ResizeMode.NoResize
                };
            }
            // Every carousel subscribes to the shared window, so each one sees every move. Each
            // carousel hit-tests on its own to decide whether it shows the marker.
            _tileDraggingWindow.LocationChanged -= TileDraggingWindowLocationChanged;
            _tileDraggingWindow.LocationChanged += TileDraggingWindowLocationChanged;

            // Create dragged tile (for dragging functionality)
            if (_draggedTile == null) {
                // Note that when we're handling the one-mode-fits-all layout, we don't use any layout coefficients to
                // determine size
                _draggedTile = new DraggedTile {
                    Width = 140.0 / Utility.DpiCoefficient.X,
                    Height = 140.0 / Utility.DpiCoefficient.Y
                };
            }

            // Hook up event handler
            _draggedTile.OnDraggedTileDropped -= DraggedTileDropped;
            _draggedTile.OnDraggedTileDropped += DraggedTileDropped;
            // Every carousel also subscribes to the drop, so DraggedTileDropped runs on all of
            // them. The IsVisible check there filters this.
            _tileDraggingWindow.Content = _draggedTile;

            if (_originalTile == null) {
                _originalTile = new TouchCarouselTile();
            }
        }
        public void TileDraggingWindowLocationChanged(object sender, EventArgs e) {
            // A collapsed carousel, or a carousel inside a collapsed grid, ignores the drag
            // entirely.
            Grid draggableGrid = this.TryFindParent<Grid>();
            if (draggableGrid != null) {
                if ((Visibility == Visibility.Collapsed) || (draggableGrid.Visibility == Visibility.Collapsed)) return;
            }

            // A little adjustment for the position of the adorner (bottom center of where user's pointing)
            Point pt = Mouse.GetPosition(this);
            pt.Y += 40;
            HitTestResult hit = VisualTreeHelper.HitTest(this, pt);

            if (hit == null) {
                pt.Y -= 80;
                hit = VisualTreeHelper.HitTest(this, pt);
            }

            TouchCarouselTile tile = null;
            if (hit != null) {
                // With the default boundary of 100, auto-scroll runs while the pointer is within
                // 100 of the left edge or 100 of the right edge. It only starts when the probe
                // hits something in the carousel.
                if (pt.X <= AutoScrollBoundary || pt.X >= ActualWidth - AutoScrollBoundary) {
                    // The direction is fixed when scrolling starts. Moving straight from one edge
                    // zone to the other keeps the old direction until the pointer leaves the
                    // zones.
                    if (!_isAutoScrolling) {
                        _isAutoScrolling = true;

                        if (pt.X <= AutoScrollBoundary) {
                            _autoScrollIncrement = -Math.Abs(_autoScrollIncrement);
                        } else {
                            _autoScrollIncrement = Math.Abs(_autoScrollIncrement);
                        }
                        _autoScrollTimer.Start();
                    }
                } else if (_isAutoScrolling) {
                    _isAutoScrolling = false;
                    _autoScrollTimer.Stop();
                }

                tile = hit.VisualHit.TryFindParent<TouchCarouselTile>();
                if (tile != null) {
                    TransformInsertionPoint(tile);
                    var transGroup = new TransformGroup();
                    transGroup.Children.Add(_adornerTranslateTransform);
                    transGroup.Children.Add(_adornerScaleTransform);

                    _adornerLayer.RenderTransform = transGroup;

                    // Fade in again only when the marker was hidden or has moved to a different
                    // gap.
                    if (_adornerLayer.Opacity == 0 || _adornerTranslateTransform.X != _lastInsertionPointX) {
                        AdornerFadeIn();
                    }

                    _lastInsertionPointX = _adornerTranslateTransform.X;
                } else if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic
                    && UserInterfaceOverridesAndCustomizations.CarouselRowMode == CarouselRowMode.Three
                    && IsEmptyCarouselUnder(pt)) {
                    // Empty carousel in three-row basic mode: the whole row is one drop target.
                    // The marker is placed at the centre only once, while it is still hidden.
                    if (_adornerLayer.Opacity == 0) {
                        // Put the adorner in the center of the carousel
                        _adornerTranslateTransform.X = ActualWidth / 2;
                        _adornerTranslateTransform.Y = 0;
                        _adornerScaleTransform.ScaleY = 1;

                        var transGroup = new TransformGroup();
                        transGroup.Children.Add(_adornerTranslateTransform);
                        transGroup.Children.Add(_adornerScaleTransform);

                        _adornerLayer.RenderTransform = transGroup;

                        if (_adornerLayer.Opacity == 0 || _adornerTranslateTransform.X != _lastInsertionPointX) {
                            AdornerFadeIn();
                        }

                        _lastInsertionPointX = _adornerTranslateTransform.X;
                    }
                } else {
                    if (_adornerLayer.Opacity == 1) {
                        AdornerFadeOut();
                    }
                }
            } else {
                if (_isAutoScrolling) {
                    _isAutoScrolling = false;
                    _autoScrollTimer.Stop();
                }

                if (_adornerLayer.Opacity == 1) {
                    AdornerFadeOut();
                }
            }
        }
        private void AdornerFadeIn() {
            Storyboard.SetTarget(_adornerFadeIn, _adornerLayer);
            Storyboard.SetTargetProperty(_adornerFadeIn, new PropertyPath(OpacityProperty));
            _adornerFadeInSb.Children.Add(_adornerFadeIn);
            _adornerFadeInSb.Begin();
        }
        private void AdornerFadeOut() {
            Storyboard.SetTarget(_adornerFadeOut, _adornerLayer);
            Storyboard.SetTargetProperty(_adornerFadeOut, new PropertyPath(OpacityProperty));
            _adornerFadeOutSb.Children.Add(_adornerFadeOut);
            _adornerFadeOutSb.Begin();
        }

        /// <summary>
        /// Places the marker in the gap between the hovered tile and its neighbour on the side of
        /// the pointer. The neighbour index wraps, so -1 becomes the last item and Count becomes 0.
        /// </summary>
        public void TransformInsertionPoint(TouchCarouselTile tile) {
            Point tileLocation = tile.TranslatePoint(new Point(), this);

            var containingObject = ItemContainerGenerator.ContainerFromItem(tile.HostedApplicationInfo);
            var currentTileIndex = ItemContainerGenerator.IndexFromContainer(containingObject);

            int insertionIndex;
            bool isInsertionTileOnRight = false;

            Point tileRelativeMousePoint = Mouse.GetPosition(tile);
            if (tileRelativeMousePoint.X < tile.ActualWidth / 2.0) {
                // Insertion is happening from the left
                insertionIndex = currentTileIndex - 1;
            } else {
                // Insertion is happening from the right
                insertionIndex = currentTileIndex + 1;
                isInsertionTileOnRight = true;
            }

            // If it's wrapping backwards
            if (insertionIndex < 0) {
                insertionIndex = Items.Count - 1;
            }

            // If it's wrapping forward.
            if (insertionIndex >= Items.Count) {
                insertionIndex = 0;
            }

            // Fallback when the neighbour has no realised TouchCarouselTile. The marker then sits
            // at the hovered tile's own edge.
            DependencyObject insertionContainingObject = ItemContainerGenerator.ContainerFromIndex(insertionIndex);
            TouchCarouselTile insertionTile = insertionContainingObject.TryFindFirstChild<TouchCarouselTile>();
            if (insertionTile == null) {
                // This should hardly ever happen.
                _adornerTranslateTransform.X = (isInsertionTileOnRight) ? (tileLocation.X + tile.ActualWidth) : tileLocation.X;
                _adornerTranslateTransform.Y = tileLocation.Y;
                // The marker image is 140 tall, so the scale matches the tile height. A 105-tall
                // tile gives 0.75.
                _adornerScaleTransform.ScaleY = tile.ActualHeight / 140.0;
                return;
            }

            Point insertionTileLocation = insertionTile.TranslatePoint(new Point(), this);

            double insertionTileRightBound = insertionTileLocation.X + insertionTile.ActualWidth;
            double currentTileLeftBound = tileLocation.X;

            if (isInsertionTileOnRight) {
                currentTileLeftBound = tileLocation.X + tile.ActualWidth;
                insertionTileRightBound = insertionTileLocation.X;
            }

            // This is half the gap between facing edges. For a hovered left edge at 300 and a
            // neighbour right edge at 280, the half gap is 10 and the marker goes to 290.
            double distanceToHalfwayPoint = Math.Abs(currentTileLeftBound - insertionTileRightBound) / 2.0;

            double translateX;
            // Use the hovered tile's own edge when the neighbour is collapsed, when it is far away
            // (for example the wrapped end of the row), or when it is the same tile (single item).
            // The marker sits 3 outside that edge.
            if (insertionTile.Visibility == Visibility.Collapsed || distanceToHalfwayPoint > tile.ActualWidth || tile == insertionTile) {
                translateX = currentTileLeftBound - 3;

                if (isInsertionTileOnRight) {
                    translateX += 6;
                }
            } else {
                translateX = Math.Min(currentTileLeftBound, insertionTileRightBound) + distanceToHalfwayPoint;
            }

            _adornerTranslateTransform.X = translateX;

            double translateY = Math.Min(tileLocation.Y, insertionTileLocation.Y);
            _adornerTranslateTransform.Y = translateY;

            // The average height of both tiles, relative to the 140-tall image.
            _adornerScaleTransform.ScaleY = (tile.ActualHeight + insertionTile.ActualHeight) / 2 / 140.0;
        }

        #region ScrollableLayer methods

        public double ScrollPosition {
            get { return (double)GetValue(ScrollableLayerProperties.ScrollPositionProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollPositionProperty, value); }
        }

        public double ScrollCoefficient {
            get { return (double)GetValue(ScrollableLayerProperties.ScrollCoefficientProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollCoefficientProperty, value); }
        }

        public double ActualScrollPosition {
            get { return (double)GetValue(ScrollableLayerProperties.ActualScrollPositionProperty); }
        }

        #endregion

        #region Carousel Rearranging

        // Attributes for overall state for rearranging.
        public bool RearrangeMode { get; set; }

        /// <summary>
        /// This gets called from an event being raised by a carousel tile.
        /// It starts dragging the torn-out tile in the dragging window.
        /// </summary>
        private void DragRegionTornOut(object sender, DragRegionTearOutEventArgs args) {
            // Set before the null check, so RearrangeMode stays true even if the source is not a
            // carousel tile.
            RearrangeMode = true;
            _originalTile = args.SourceElement as TouchCarouselTile;
            if (_originalTile == null) {
                // It should never get to this (unless context is wrong)
                return;
            }
            object containingObject = ItemContainerGenerator.ContainerFromItem(_originalTile.HostedApplicationInfo);
            int sourceTileIndex = ItemContainerGenerator.IndexFromContainer((DependencyObject)containingObject);

            try {
                // Visual state failures are swallowed. Dragging proceeds even if the template has
                // no such state.
                VisualStateManager.GoToState(_originalTile as FrameworkElement, "DraggedItemInCarousel", false);
            } catch {
            }

            double widthCoefficient = ApplicationChrome.GetWidthCoefficient(this);
            double heightCoefficient = ApplicationChrome.GetHeightCoefficient(this);

            _draggedTile.OriginalIndex = sourceTileIndex;
            _draggedTile.HostedApplicationInfo = _originalTile.HostedApplicationInfo;

            // Store the original carousel in the TouchCarouselTile
            _draggedTile.LastHostCarousel = this;

            // Position the dragging window
            _tileDraggingWindow.Left = (args.ClickedPoint.X - ((_draggedTile.Width / widthCoefficient) / 2)) * widthCoefficient;
            _tileDraggingWindow.Top = (args.ClickedPoint.Y - (_draggedTile.Height / heightCoefficient * 0.8)) * heightCoefficient;
            _tileDraggingWindow.Show();

            // Capture keeps the mouse-up on the dragged tile even after the pointer leaves this
            // carousel.
            _draggedTile.CaptureMouse();
        }

        private void DraggedTileDropped(object sender, EventArgs args) {
            // If user drags icon out of a carousel and then back to the same carousel, this event will be raised twice. Single out the second case.
            if (IsVisible) {
                bool insertionIsRight = false;

                _draggedTile.ReleaseMouseCapture();
                // Tidy up stuff like auto-scrolling and mousing capturing
                if (_isAutoScrolling) {
                    _isAutoScrolling = false;
                    _autoScrollTimer.Stop();
                }
                // Clearing the animation after writing 0 makes sure the marker is hidden at once,
                // not held at the animated value.
                _adornerLayer.Opacity = 0;
                _adornerLayer.BeginAnimation(OpacityProperty, null);

                _tileDraggingWindow.Hide();

                // Detect if the mouse up is on top of a tile by hit testing like we do above
                Point pt = Mouse.GetPosition(this);
                pt.Y += 40;
                HitTestResult hit = VisualTreeHelper.HitTest(this, pt);

                if (hit == null) {
                    pt.Y -= 80;
                    hit = VisualTreeHelper.HitTest(this, pt);
                }

                TouchCarouselTile insertionTile = null;
                if (hit != null) {
                    insertionTile = hit.VisualHit.TryFindParent<TouchCarouselTile>();
                }
                if (insertionTile != null
                    || (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic
                        && UserInterfaceOverridesAndCustomizations.CarouselRowMode == CarouselRowMode.Three
                        && IsEmptyCarouselUnder(pt))) {
                    object containingObjectInsertionTile = (insertionTile != null) ? ItemContainerGenerator.ContainerFromItem(insertionTile.HostedApplicationInfo) : null;
                    int insertionIndex = (insertionTile != null) ? ItemContainerGenerator.IndexFromContainer((DependencyObject)containingObjectInsertionTile) : 0;

                    // If the mouse is on the right side of the insertion tile
                    if (insertionTile != null && Mouse.GetPosition(insertionTile).X > insertionTile.ActualWidth / 2.0) {
                        insertionIsRight = true;
                        insertionIndex++;
                    }

                    // The index wraps the same way as the marker. Dropping on the right half of
                    // the last tile gives Count, which becomes 0.
                    if (insertionIndex >= Items.Count) {
                        insertionIndex -= Items.Count;
                    }

                    if (insertionIndex < 0) {
                        insertionIndex += Items.Count;
                    }

                    if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.Unknown || UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexPro || (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic && UserInterfaceOverridesAndCustomizations.CarouselRowMode == CarouselRowMode.Two)) {
                        var sourceInfo = (HostedApplicationInfo)_originalTile.HostedApplicationInfo;
                        var insertionInfo = (HostedApplicationInfo)insertionTile.HostedApplicationInfo;

                        // The moved item takes the target's InitialCollectionIndex shifted by one
                        // toward the drop side. The target's own index is not changed.
                        int sourceInitialCollectionIndex = insertionInfo.InitialCollectionIndex;
                        sourceInitialCollectionIndex += (insertionIsRight) ? 1 : -1;

                        sourceInfo.InitialCollectionIndex = sourceInitialCollectionIndex;

                        var source = (ListCollectionView)ItemsSource;
                        var listCollection = (ObservableCollection<HostedApplicationInfo>)source.SourceCollection;

                        // The insert position was computed against the list that still contained
                        // the moved item, so it is shifted back when the item came before it.
                        int sourceIndex = listCollection.IndexOf(sourceInfo);
                        listCollection.Remove(sourceInfo);
                        if (sourceIndex >= 0 && sourceIndex < insertionIndex) {
                            insertionIndex--;
                        }
                        listCollection.Insert(insertionIndex, sourceInfo);
                    } else if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic && UserInterfaceOverridesAndCustomizations.CarouselRowMode == CarouselRowMode.Three) {
                        if (IsEmptyCarouselUnder(pt)) {
                            // insert this one into the current carousel if it's empty (because you can't drop it into an item in it)
                            var sourceInfo = (HostedApplicationInfo)_originalTile.HostedApplicationInfo;
                            sourceInfo.MultiCollectionIndex = 0;
                            // A carousel with any other name leaves CarouselAppGroup unchanged.
                            switch (this.Name) {
                                case "TouchCarouselTop":
                                    sourceInfo.CarouselAppGroup = MultiCarouselGroup.TopMulti;
                                    break;

                                case "TouchCarouselMiddle":
                                    sourceInfo.CarouselAppGroup = MultiCarouselGroup.Middle;
                                    break;

                                case "TouchCarouselBottom":
                                    sourceInfo.CarouselAppGroup = MultiCarouselGroup.Bottom;
                                    break;
                            }

                            var source = (ListCollectionView)ItemsSource;
                            var listCollection = (ObservableCollection<HostedApplicationInfo>)source.SourceCollection;

                            listCollection.Remove(sourceInfo);
                            listCollection.Add(sourceInfo);
                        } else {
                            var sourceInfo = (HostedApplicationInfo)_originalTile.HostedApplicationInfo;
                            var insertionInfo = (HostedApplicationInfo)insertionTile.HostedApplicationInfo;

                            int sourceMultiCollectionIndex = insertionInfo.MultiCollectionIndex;
                            sourceMultiCollectionIndex += (insertionIsRight) ? 1 : -1;

                            // A cross-row drop adopts the target tile's group, with
                            // MultiCollectionIndex set one beside the target.
                            sourceInfo.CarouselAppGroup = insertionInfo.CarouselAppGroup;
                            sourceInfo.MultiCollectionIndex = sourceMultiCollectionIndex;

                            var source = (ListCollectionView)ItemsSource;
                            var listCollection = (ObservableCollection<HostedApplicationInfo>)source.SourceCollection;

                            listCollection.Remove(sourceInfo);
                            listCollection.Insert(insertionIndex, sourceInfo);
                        }
                    }

                    // Raised only when the drop landed on a tile of this carousel or on its empty row.
                    RaiseEvent(new RoutedEventArgs(MultiCarouselDraggedItemDroppedEvent));
                }

                // Resets the torn-out tile's visual state even when the drop missed every tile.
                if (RearrangeMode) {
                    try {
                        VisualStateManager.GoToState(_originalTile as FrameworkElement, "NotDragging", false);
                    } catch {
                    }
                    RearrangeMode = false;
                }
            }
        }

        /// <summary>
        /// Puts amsItem in the middle group at the slot of the tile under the carousel centre, then
        /// shifts that tile's index up by one. If no tile is at the centre, the index becomes 0.
        /// </summary>
        public void SetTilePosition(AppManagementSetting amsItem, bool setMultiCollectionIndex) {
            amsItem.CarouselAppGroup = ixvevo.SmartCenter.Lib.MultiCarouselGroup.Middle;
            Point tileLocation = new Point(ActualWidth / 2, ActualHeight / 2);

            HitTestResult hit = VisualTreeHelper.HitTest(this, tileLocation);

            TouchCarouselTile insertionTile = null;
            if (hit != null) {
                insertionTile = hit.VisualHit.TryFindParent<TouchCarouselTile>();
            }
            if (insertionTile != null) {
                var sourceInfo = (HostedApplicationInfo)insertionTile.HostedApplicationInfo;
                if (setMultiCollectionIndex) {
                    amsItem.MultiCollectionIndex = sourceInfo.MultiCollectionIndex;
                    sourceInfo.MultiCollectionIndex++;
                } else {
                    amsItem.InitialCollectionIndex = sourceInfo.InitialCollectionIndex;
                    sourceInfo.InitialCollectionIndex++;
                }
            } else {
                if (setMultiCollectionIndex) {
                    amsItem.MultiCollectionIndex = 0;
                } else {
                    amsItem.InitialCollectionIndex = 0;
                }
            }
        }
        #endregion
    }
}
