using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Ixvevo.PelnoRex.UI.Model;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCanvas
{
    /// <summary>
    /// Canvas of stacked layers that scrolls sideways when the user drags empty space on it. Layer
    /// 0 is the background (an empty ParallaxBackground until one is put in its place); the layers
    /// given in XAML follow it. Every scrollable layer takes the canvas's ScrollPosition, which is
    /// the drag region's horizontal position. The canvas is also the items host of the items on
    /// its layers, so the active item is read from it.
    /// </summary>
    [ContentProperty("Layers")]
    public class TouchCanvas : DragRegion
    {
        public static readonly RoutedEvent ScrollCompletedEvent = EventManager.RegisterRoutedEvent(
            "ScrollCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TouchCanvas));

        private readonly Grid _layerPanel = new Grid();

        static TouchCanvas()
        {
            UiResources.ApplyDefaultStyle<TouchCanvas>();
        }

        public TouchCanvas()
        {
            // The canvas's own extents limit its scrolling only; items below it start from none.
            SetExtents(_layerPanel, RegionExtents.None);
            Content = _layerPanel;
            TouchCanvasItemBase.SetIsCanvasItemsHost(this, true);
            Layers = new ObservableCollection<FrameworkElement>();
            Layers.CollectionChanged += LayersChanged;
            Layers.Add(new ParallaxBackground());
        }

        /// <summary>
        /// The layers, bottom first. An entry set to null leaves its place empty.
        /// </summary>
        public ObservableCollection<FrameworkElement> Layers { get; private set; }

        public double ScrollPosition
        {
            get { return HorizontalPosition; }
        }

        /// <summary>
        /// Scrolls so that the item's left edge is shown at x. The canvas does not scroll
        /// vertically, so a y moves the item itself to that height. ScrollCompleted follows.
        /// </summary>
        public void ScrollTo(object item, double x, double y = double.NaN)
        {
            var canvasItem = item as ICanvasItem;
            if (canvasItem == null)
            {
                return;
            }
            BeginAnimation(VirtualHorizontalOffsetProperty, null);
            VirtualHorizontalOffset = x - canvasItem.Left;
            if (!double.IsNaN(y))
            {
                canvasItem.Top = y;
            }
            RaiseEvent(new RoutedEventArgs(ScrollCompletedEvent));
        }

        /// <summary>
        /// Limits scrolling to the items on the layers: the leftmost item can be scrolled to the
        /// left edge and the rightmost to the right edge, and position 0 is always allowed. For
        /// example, items from -500 to 2500 on a 1920 wide canvas allow positions from -580 to 500.
        /// </summary>
        public void UpdateExtents()
        {
            Rect bounds = Rect.Empty;
            foreach (FrameworkElement layer in Layers)
            {
                var host = layer as TouchCanvasItemsHost;
                if (host != null)
                {
                    bounds.Union(host.GetBounds());
                }
            }

            var extents = new RegionExtents();
            if (!bounds.IsEmpty)
            {
                double lowest = Math.Min(0, ActualWidth - bounds.Right);
                double highest = Math.Max(0, -bounds.Left);
                extents.BoundingBox = new Rect(lowest, 0, highest - lowest, 0);
            }
            else
            {
                extents.BoundingBox = new Rect(0, 0, 0, 0);
            }
            SetExtents(this, extents);
        }

        private void LayersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FrameworkElement layer in e.OldItems)
                {
                    if (layer != null)
                    {
                        if (layer is IScrollableLayer)
                        {
                            BindingOperations.ClearBinding(layer, ScrollableLayerProperties.ScrollPositionProperty);
                        }
                        _layerPanel.Children.Remove(layer);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (FrameworkElement layer in e.NewItems)
                {
                    if (layer != null)
                    {
                        if (layer is IScrollableLayer)
                        {
                            layer.SetBinding(ScrollableLayerProperties.ScrollPositionProperty,
                                             new Binding(HorizontalPositionProperty.Name) { Source = this });
                        }
                        _layerPanel.Children.Add(layer);
                    }
                }
            }
            for (int i = 0; i < Layers.Count; i++)
            {
                if (Layers[i] != null)
                {
                    Panel.SetZIndex(Layers[i], i);
                }
            }
        }
    }
}
