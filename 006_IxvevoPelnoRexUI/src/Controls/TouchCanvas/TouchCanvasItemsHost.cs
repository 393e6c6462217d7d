using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCanvas
{
    /// <summary>
    /// The host for hosting TouchCanvasItemContainers
    /// </summary>
    public class TouchCanvasItemsHost : ItemsControl, IScrollableLayer
    {
        /// <summary>
        /// Level "0" leaves tracing off; the Verbose traces below print only when the switch is
        /// raised in configuration.
        /// </summary>
        private static readonly TraceSwitch _traceTCIH = new TraceSwitch("TouchCanvasItemsHost", "TouchCanvasItemsHost Tracing", "0");

        #region Z-Ordering
        /// <summary>
        /// Every BringToTop takes the next higher ZIndex. The counter is never reset or lowered, so
        /// the most recently touched item is always in front.
        /// </summary>
        int _currentDepth;
        DependencyObject _currentTopItem;

        public bool HasTopZIndex(DependencyObject dObj)
        {
            return Equals(_currentTopItem, dObj);
        }

        public void BringToTop(DependencyObject dObj)
        {
            _currentTopItem = dObj;
            dObj.SetValue(Canvas.ZIndexProperty, ++_currentDepth);
        } 
        #endregion

        #region ItemHorizontalPosition Attached Property

        public static readonly DependencyProperty ItemHorizontalPositionProperty =
            DependencyProperty.RegisterAttached("ItemHorizontalPosition",
                                                typeof(double),
                                                typeof(TouchCanvasItemsHost),
                                                new PropertyMetadata(0.0));

        public static double GetItemHorizontalPosition(DependencyObject dObj)
        {
            return (double)dObj.GetValue(ItemHorizontalPositionProperty);
        }

        public static void SetItemHorizontalPosition(DependencyObject dObj, double value)
        {
            dObj.SetValue(ItemHorizontalPositionProperty, value);
        }

        #endregion

        #region ItemIsPinned Attached Property

        public static readonly DependencyProperty ItemIsPinnedProperty =
            DependencyProperty.RegisterAttached("ItemIsPinned",
                                                typeof(bool),
                                                typeof(TouchCanvasItemsHost),
                                                new PropertyMetadata(false, ItemIsPinnedPropertyChanged));

        /// <summary>
        /// Changes the item's stored position between the scrolling and the pinned frame so it does
        /// not jump on screen. Example: scroll -300, Left 500 shows at 200. Pinning stores 200,
        /// which with scroll ignored still shows at 200.
        /// </summary>
        private static void ItemIsPinnedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //New values...
            var isPinned = (bool)e.NewValue;

            // Get ContainerItem and ItemsControl..
            var container = d as TouchCanvasItemContainer;
            var itemsHost = container.TryFindParent<TouchCanvasItemsHost>();

            Trace.WriteLineIf(_traceTCIH.TraceVerbose, string.Format("--- ItemIsPinnedPropertyChanged() called - itemsHost is{0} null, isPinned ({1})",
                itemsHost == null ? "" : " NOT", isPinned));

            // When the container has no host in its tree, the position, drag extents and save are
            // all left untouched.
            if (itemsHost != null)
            {
                // Find content child type..
                var content = d.TryFindFirstChild<SmartletContent>();

                // Start at current position and modify based on template and scroll position..
                var itemHorizontalPosition = GetItemHorizontalPosition(container);

                // Setup variables before logic to avoid control duplication and 
                // logic errors.
                object regionExtents;

                // Enable Dragging...
                if (isPinned)
                {
                    // Pinned items get a box spanning x 0 to 1920 and y 90 to 890.
                    regionExtents = new RegionExtents
                    {
                        BoundingBox = new Rect(0, 90, 1920, 800)
                    };
                }
                else
                {
                    // Disable dragging.
                    regionExtents = DependencyProperty.UnsetValue;
                }

                double scrollPos;

                // Do position calculations..
                if (isPinned && content != null)
                {
                    scrollPos = itemsHost != null ? itemsHost.ActualScrollPosition : 0;

                    Trace.WriteLineIf(_traceTCIH.TraceVerbose, string.Format("  - ItemIsPinnedPropertyChanged() PINNED - ScrollPos: {0}, CurPos: {1}, NewPos: {2}",
                        scrollPos.ToString(),
                        GetItemHorizontalPosition(container),
                        (GetItemHorizontalPosition(container) + scrollPos).ToString()));

                    // We're putting the smartlet on the static panel,
                    // so we add the scroll position to stay in place..
                    itemHorizontalPosition += scrollPos; // Do not include App Menu Width!!!
                }
                else if (content != null)
                {
                    Trace.WriteLineIf(_traceTCIH.TraceVerbose, string.Format("  - ItemIsPinnedPropertyChanged() unpinned - ScrollPos: {0}, CurPos: {1}, NewPos: {2}",
                        itemsHost.ActualScrollPosition.ToString(),
                        GetItemHorizontalPosition(container),
                        (GetItemHorizontalPosition(container) - itemsHost.ActualScrollPosition).ToString()));

                    // We're putting the smartlet onto the scrolling volume...
                    itemHorizontalPosition -= itemsHost.ActualScrollPosition;
                }
                else
                {
                    Trace.WriteLineIf(_traceTCIH.TraceVerbose, string.Format("  - ItemIsPinnedPropertyChanged() missing SmartletContent - NewPos: {0}",
                        itemHorizontalPosition));
                }
                    
                // Update the smartlet this tick...
                SetItemHorizontalPosition(container, itemHorizontalPosition);

                // Extents are applied even when no SmartletContent was found.
                DragRegion.SetExtents(d, regionExtents);

                Trace.WriteLineIf(_traceTCIH.TraceVerbose, "=== ItemIsPinnedPropertyChanged() - exiting");

                // mark as dirty so it is saved
                if (content != null)
                    content.Save();
            }
        }

        public static bool GetItemIsPinned(DependencyObject dObj)
        {
            return (bool) dObj.GetValue(ItemIsPinnedProperty);
        }

        public static void SetItemIsPinned(DependencyObject dObj, bool value)
        {
            dObj.SetValue(ItemIsPinnedProperty, value);
        }

        #endregion

        static TouchCanvasItemsHost()
        {
            UiResources.ApplyDefaultStyle<TouchCanvasItemsHost>();
            // The host takes ownership of the shared scroll properties so the IScrollableLayer
            // members below can read and write them.
            ScrollableLayerProperties.AddOwner<TouchCanvasItemsHost>();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already containers are used directly, without being wrapped.
            return item is TouchCanvasItemContainer;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TouchCanvasItemContainer();
        }

        #region IScrollableLayer Members

        public double ScrollPosition
        {
            get { return (double) GetValue(ScrollableLayerProperties.ScrollPositionProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollPositionProperty, value); }
        }

        public double ScrollCoefficient
        {
            get { return (double)GetValue(ScrollableLayerProperties.ScrollCoefficientProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollCoefficientProperty, value); }
        }

        public double ActualScrollPosition
        {
            get
            {
                return (double) GetValue(ScrollableLayerProperties.ActualScrollPositionProperty);
            }
        }

        #endregion

        /// <summary>
        /// Union of every item's model Left/Top with its container's actual size. Gives Rect.Empty
        /// when there are no items. Every item needs a generated container whose Content is an
        /// ICanvasItem.
        /// </summary>
        public Rect GetBounds()
        {
            Rect boundaries = Rect.Empty;

            for (int i = 0; i < Items.Count; i++)
            {
                var container = (ContentControl)ItemContainerGenerator.ContainerFromIndex(i);
                var canvasItem = (ICanvasItem)container.Content;
                var area = new Rect(canvasItem.Left, canvasItem.Top, container.ActualWidth, container.ActualHeight);

                // The first area seeds the bounds; the later ones are merged into it.
                if (boundaries == Rect.Empty)
                {
                    boundaries = area;
                }
                else
                {
                    boundaries.Union(area);
                }
            }

            return boundaries;
        }

        /// <summary>
        /// Positions the specified item in the center of the screen - used for adding new Smartlets
        /// </summary>
        /// <param name="item"></param>
        public void PositionOnScreen(object item)
        {
            var container = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container != null)
                SetItemHorizontalPosition(container, (-ScrollPosition) + (1920 - container.ActualWidth) / 2);
        }

        /// <summary>
        /// Depth-first search that returns the first match in tree order. Returns null when depObj
        /// is null or nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                        return (T) child;

                    T childOfChild = FindVisualChild<T>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Returns null for a null item; also returns null when the item has no generated
        /// container.
        /// </summary>
        public static T FindVisualChildForCollectionItem<T>(ItemsControl itemsControl, object dataItem) where T:DependencyObject
        {
            if (dataItem != null)
            {
                var child = itemsControl.ItemContainerGenerator.ContainerFromItem(dataItem);
                return FindVisualChild<T>(child);
            }
            return default(T);
        }
    }
}
