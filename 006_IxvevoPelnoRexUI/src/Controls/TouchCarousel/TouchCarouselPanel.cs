using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel
{

    /// <summary>
    /// Lays children out on a horizontal loop around the centre. Each child's slot is its index
    /// plus ActualScrollPosition, wrapped so the list repeats. Items are eased, scaled and faded by
    /// their distance from the centre.
    /// </summary>
    public class TouchCarouselPanel : Panel, IScrollableLayer // the items themselves are the layer in the scrollable content 
    {


        #region Strongly Typed Attached Properties

        // Summary: Gets the value of the CarouselRowMode attached dependency property.  
        public static CarouselRowMode GetCarouselRowMode(DependencyObject dObj)
        {
            return (CarouselRowMode)dObj.GetValue(CarouselRowModeProperty);
        }

        // Summary: Sets the value of the CarouselRowMode attached dependency property.  
        public static void SetCarouselRowMode(DependencyObject dObj, CarouselRowMode value)
        {
            dObj.SetValue(CarouselRowModeProperty, value);
        }


        /// <summary>
        /// Attached property for carousel row mode that set carousel row to one or two
        /// </summary>
        public static readonly DependencyProperty CarouselRowModeProperty =
            DependencyProperty.RegisterAttached(
                "CarouselRowMode",
                typeof(CarouselRowMode),
                typeof(TouchCarouselPanel),
                new FrameworkPropertyMetadata(CarouselRowMode.One, FrameworkPropertyMetadataOptions.Inherits)
            );

        public static double GetMaxItemWidth(DependencyObject dObj)
        {
            return (double)dObj.GetValue(MaxItemWidthProperty);
        }

        public static void SetMaxItemWidth(DependencyObject dObj, double value)
        {
            dObj.SetValue(MaxItemWidthProperty, value);
        }


        public static readonly DependencyProperty MaxItemWidthProperty =
            DependencyProperty.RegisterAttached(
                "MaxItemWidth",
                typeof(double),
                typeof(TouchCarouselPanel),
                new FrameworkPropertyMetadata((double)140.0, FrameworkPropertyMetadataOptions.Inherits)
            );

        public static double GetMaxItemHeight(DependencyObject dObj)
        {
            return (double)dObj.GetValue(MaxItemHeightProperty);
        }

        public static void SetMaxItemHeight(DependencyObject dObj, double value)
        {
            dObj.SetValue(MaxItemHeightProperty, value);
        }


        public static readonly DependencyProperty MaxItemHeightProperty =
            DependencyProperty.RegisterAttached(
                "MaxItemHeight",
                typeof(double),
                typeof(TouchCarouselPanel),
                new FrameworkPropertyMetadata((double)140.0, FrameworkPropertyMetadataOptions.Inherits)
            );

        public static double GetMaxVisibleItems(DependencyObject dObj)
        {
            return (double)dObj.GetValue(MaxVisibleItemsProperty);
        }

        // Summary: Sets the value of the MaxVisibleItems attached dependency property.  
        public static void SetMaxVisibleItems(DependencyObject dObj, double value)
        {
            dObj.SetValue(MaxVisibleItemsProperty, value);
        }


        public static readonly DependencyProperty MaxVisibleItemsProperty =
            DependencyProperty.RegisterAttached(
                "MaxVisibleItems",
                typeof(double),
                typeof(TouchCarouselPanel),
                new FrameworkPropertyMetadata((double)18.0, FrameworkPropertyMetadataOptions.Inherits)
            );

        public static bool GetAreItemsScaled(DependencyObject dObj)
        {
            return (bool)dObj.GetValue(AreItemsScaledProperty);
        }

        public static void SetAreItemsScaled(DependencyObject dObj, bool value)
        {
            dObj.SetValue(AreItemsScaledProperty, value);
        }


        public static readonly DependencyProperty AreItemsScaledProperty =
            DependencyProperty.RegisterAttached(
                "AreItemsScaled",
                typeof(bool),
                typeof(TouchCarouselPanel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits)
            );

        #endregion

        static TouchCarouselPanel()
        {
            // The property wrappers below read ScrollableLayerProperties fields. The static
            // constructor adds this type as their owner once, before any instance exists.
            ScrollableLayerProperties.AddOwner<TouchCarouselPanel>();
        }

        private readonly Collection<Rect> _childRects = new Collection<Rect>();

        private Size _panelSize;

        public TouchCarouselPanel()
        {
            ScrollCoefficient = 1.0/140.0;
            Focusable = false;
        }


        /// <summary>
        /// The child rects are computed here to measure the children and are recomputed by index in
        /// ArrangeOverride against the final size. The desired size is always one full item, whatever the available size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _childRects.Clear();
            for (int index = 0; index < InternalChildren.Count; index++)
            {
                _childRects.Add(GetChildRect(index, InternalChildren[index], InternalChildren.Count));
                InternalChildren[index].Measure(_childRects[index].Size);
            }
            return new Size(GetMaxItemWidth(this), GetMaxItemHeight(this));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _panelSize = finalSize;
            for (int index = 0; index < InternalChildren.Count; index++)
            {
                // Adding or removing a child invalidates measure, so the cached list has one rect
                // per child by the time arrange runs.
                _childRects[index] = GetChildRect(index, InternalChildren[index], InternalChildren.Count);
                InternalChildren[index].Arrange(_childRects[index]);
            }

            return finalSize;
        }

        /// <summary>
        /// Works in item units: distance is the child's offset from the centre, wrapped into [-n/2,
        /// n/2]. With 10 children and scroll 0, index 7 wraps to -3, three slots left of centre.
        /// childCount is at least 1 because MeasureOverride only calls this inside its loop.
        /// </summary>
        private Rect GetChildRect(int i, UIElement element, int childCount)
        {
            Point OffsetPoint = new Point();
            Size szTemp;
            double halfWidth = (GetMaxVisibleItems(this)) / 2;
            double scrollPos;
            // A large scroll value is first reduced by the child count so the wrap loops below run
            // only a few times. % on a double keeps the sign and the fraction: 25.5 with 10
            // children gives 5.5.
            if (ActualScrollPosition < -childCount || ActualScrollPosition > childCount)
            {
                scrollPos = ActualScrollPosition % childCount;
            }
            else
            {
                scrollPos = ActualScrollPosition;
            }
            double distance = i + scrollPos; //to the origin of the coordinate system
            double leftbound = -childCount / 2.0; //-variables.ItemCount/2 <= i < variables.ItemCount/2
            double rightbound = childCount / 2.0;
            while (distance < leftbound)
            {
                distance += childCount;
            }
            while (distance > rightbound)
            {
                distance -= childCount;
            }
            double distanceToOrigin = Math.Abs(distance);
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexPro ||
                UserInterfaceOverridesAndCustomizations.UiMode==UiMode.PelnoRexRx6)
            {
                // In Pro and Rx6, items past 0.7 of the half span are collapsed and get an empty
                // rect. With the default 18 visible items, halfWidth is 9 and the cut-off is 6.3.
                if (distanceToOrigin > halfWidth*0.7)
                {
                    element.Visibility = Visibility.Collapsed;
                    return new Rect(0, 0, 0, 0);
                }
            }
            element.Visibility = Visibility.Visible;
            //calculate item position
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexPro ||
                UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexRx6 ||
                (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic &&
                 GetCarouselRowMode(this) == CarouselRowMode.One))
                OffsetPoint.X = (PennerDoubleAnimation.QuadEaseInOut(halfWidth + distance,(double)0,
                                                                     (double) GetMaxVisibleItems(this),
                                                                     (double) GetMaxVisibleItems(this))*_panelSize.Width/
                                 GetMaxVisibleItems(this));
            else
                OffsetPoint.X = (PennerDoubleAnimation.Linear(halfWidth + distance,(double)0,
                                                              (double) GetMaxVisibleItems(this),
                                                              (double) GetMaxVisibleItems(this))*_panelSize.Width/
                                 GetMaxVisibleItems(this));
            // Scale is 1 at the centre and falls to 0 at halfWidth. Farther items can get a value
            // of zero or below, which the size step handles.
            double item_scale = 1.0;
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic &&
                GetCarouselRowMode(this) == CarouselRowMode.One)
                item_scale = (PennerDoubleAnimation.SineEaseIn(distanceToOrigin,(double)1,(double)-1, halfWidth));
            else
                item_scale = (PennerDoubleAnimation.SineEaseIn(distanceToOrigin,(double)1,(double)-1, halfWidth));
            //calculate opacity
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexPro ||
                UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexRx6)
                element.Opacity =(PennerDoubleAnimation.QuartEaseIn(distanceToOrigin,(double)1,(double)-1,
                                                                    halfWidth*0.7));
            // In this mode, opacity reaches 0 at 0.9 of halfWidth. In Pro and Rx6 it reaches 0 at
            // 0.7, the same point where items collapse.
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic &&
                GetCarouselRowMode(this) == CarouselRowMode.One)
            {
                element.Opacity = (PennerDoubleAnimation.QuartEaseIn(distanceToOrigin,(double)1,(double)-1,
                                                                     halfWidth*0.9));
            }
            //calculate item size
            if (GetAreItemsScaled(this))
            {
                // A Size with a negative width or height throws, so a scale of zero or below gives
                // an empty size.
                if (item_scale > 0)
                    szTemp = new Size(item_scale*GetMaxItemWidth(this), item_scale*GetMaxItemHeight(this));
                else
                    szTemp = new Size(0, 0);
                OffsetPoint.X -= szTemp.Width/2;
                // Centres the item on X and vertically in the panel. With a panel height of 300 and an
                // item 140 high, Y is 80.
                OffsetPoint.Y -= szTemp.Height/2 - _panelSize.Height/2;
            }
            else
            {
                szTemp = new Size(GetMaxItemWidth(this), GetMaxItemHeight(this));
                OffsetPoint.X -= szTemp.Width/2;
                OffsetPoint.Y -= szTemp.Height/2 - _panelSize.Height/2;
            }

            return new Rect(OffsetPoint, szTemp);
        }
        #region Properties

        public double ScrollPosition
        {
            get { return (double) GetValue(ScrollableLayerProperties.ScrollPositionProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollPositionProperty, value); }
        }

        public double ScrollCoefficient
        {
            get { return (Double) GetValue(ScrollableLayerProperties.ScrollCoefficientProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollCoefficientProperty, value); }
        }

        public double ActualScrollPosition
        {
            get { return (Double) GetValue(ScrollableLayerProperties.ActualScrollPositionProperty); }
        }

        #endregion
    }
}
