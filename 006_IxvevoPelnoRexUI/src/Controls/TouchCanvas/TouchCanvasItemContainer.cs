using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCanvas
{
    /// <summary>
    /// A ContentControl for use within a TouchCanvasItemsHost that 
    /// gives special data bindings to the models Left and Top properties
    /// </summary>
    public class TouchCanvasItemContainer : ContentControl
    {
        /// <summary>
        /// Left value the ApplicationLauncher animates; each change is copied straight into the
        /// content's Left, so animating this moves the model itself.
        /// </summary>
        public static readonly DependencyProperty AnimatedCanvasItemLeftProperty;

        private object _unloadedContent;
        private bool _wasUnloaded;

        static TouchCanvasItemContainer()
        {
            AnimatedCanvasItemLeftProperty = DependencyProperty.Register(
                "AnimatedCanvasItemLeft",
                typeof (double),
                typeof (TouchCanvasItemContainer),
                new UIPropertyMetadata(0.0, AnimatedCanvasItemLeftChanged));

            // Registers the default style once per type, before any instance is built.
            UiResources.ApplyDefaultStyle<TouchCanvasItemContainer>();
        }

        /// <summary>
        /// Property allows for us to animate the left property of 
        /// the CanvasItem via the ApplicationLauncher
        /// </summary>
        public double AnimatedCanvasItemLeft
        {
            get { return (double) GetValue(AnimatedCanvasItemLeftProperty); }
            set { SetValue(AnimatedCanvasItemLeftProperty, value); }
        }

        private static void AnimatedCanvasItemLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = (TouchCanvasItemContainer) d;
            // if the item is not an ICanvasItem an exception will be thrown
            var canvasItem = (ICanvasItem)container.Content;
            // This goes through the model, so the TwoWay Left binding then carries it back to
            // ItemHorizontalPosition.
            canvasItem.Left = (double) e.NewValue;
        }

        public TouchCanvasItemContainer()
        {
            Loaded += CanvasItemContainer_Loaded;
            Unloaded += CanvasItemContainer_Unloaded;

            PreviewMouseLeftButtonDown += CanvasItemContainer_PreviewMouseLeftButtonDown;
            // A right-button press also brings the item to the top, through the same handler.
            PreviewMouseRightButtonDown += CanvasItemContainer_PreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Runs in the tunnelling preview phase, before the content sees the press. e.Handled is
        /// left false so the press still reaches the content.
        /// </summary>
        void CanvasItemContainer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // handled here in order to bring the Smartlet to the top
            // while still allowing the user to interact with the smartlet
            var itemsHost = this.TryFindParent<TouchCanvasItemsHost>();
            if (itemsHost != null)
                itemsHost.BringToTop(this);
        }

        void CanvasItemContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Added on Loaded and removed on Unloaded, so a container that is loaded again gets
            // the handler back.
            this.AddPropertyChangedHandler(ContentProperty, ContentPropertyChanged);
            if (_wasUnloaded)
            {
                _wasUnloaded = false;
                SetHorizontalPositionBinding();
                if (Content == null)
                    Content = _unloadedContent;
                else
                    SetCanvasItemInfoBinding();
                _unloadedContent = null;
            }
        }

        void CanvasItemContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches this container from the model's Left, Top and IsPinned before the content
            // is dropped.
            BindingOperations.ClearAllBindings(this);
            _unloadedContent = Content;
            _wasUnloaded = true;
            Content = null;

            // Removed only after Content is set to null. The handler still runs for that change
            // but finds no ICanvasItem and binds nothing.
            this.RemovePropertyChangedHandler(ContentProperty, ContentPropertyChanged);
        }

        /// <summary>
        /// Ensure that we are getting the binding of the model correct, you never
        /// know which DependencyProperty on a custom ContentControl will be set
        /// before the Content actually arrives
        /// </summary>
        private void ContentPropertyChanged(object sender, EventArgs eventArgs)
        {
            SetCanvasItemInfoBinding();
        }

        public override void OnApplyTemplate()
        {
            // Canvas.Left is worked out from ItemHorizontalPosition and ItemIsPinned, which the
            // next call binds to the model.
            SetHorizontalPositionBinding();
            SetCanvasItemInfoBinding();
            // Done last so the drag region sees the pinned state already bound.
            SetDragRegionBinding();
        }

        private void SetDragRegionBinding()
        {
            // When the ControlTemplate has loaded it will be found to attach dragging
            var dragRegion = (DragRegion) GetTemplateChild("PART_DragRegion");
            if (dragRegion != null)
                // apply the dragregion if the application was pinned when it was loaded
                dragRegion.ApplyExtents();
        }

        /// <summary>
        /// Performs the data bindings the TouchCanvasItemsHost/Container needs to know
        /// about the model to draw the item: left, top and pinned state
        /// </summary>
        private void SetCanvasItemInfoBinding()
        {
            var canvasItem = Content as ICanvasItem;
            if (canvasItem != null)
            {
                // TwoWay, so positions changed on the container (dragging, pin conversion) are
                // written back to the model.
                var leftBinding = new Binding("Left") { Source = canvasItem, Mode = BindingMode.TwoWay };
                // The model's Left goes to ItemHorizontalPosition, not Canvas.Left, because
                // Canvas.Left also depends on scrolling.
                this.SetBinding(TouchCanvasItemsHost.ItemHorizontalPositionProperty, leftBinding);

                var topBinding = new Binding("Top") { Source = canvasItem, Mode = BindingMode.TwoWay };
                this.SetBinding(Canvas.TopProperty, topBinding);

                var isPinnedBinding = new Binding("IsPinned") { Source = canvasItem, Mode = BindingMode.TwoWay };
                this.SetBinding(TouchCanvasItemsHost.ItemIsPinnedProperty, isPinnedBinding);
            }
        }

        private void SetHorizontalPositionBinding()
        {
            var positionBinding = new MultiBinding
                {
                    Converter = new ItemScrollPositionConverter()
                };
            positionBinding.Bindings.Add(
                new Binding(ScrollableLayerProperties.ActualScrollPositionProperty.Name)
                    {
                        Source = this.TryFindParentWithoutCast<IScrollableLayer>(),
                        Mode = BindingMode.OneWay
                    }
            );
            positionBinding.Bindings.Add(
                new Binding
                    {
                        Path = new PropertyPath(TouchCanvasItemsHost.ItemHorizontalPositionProperty),
                        Source = this,
                        Mode = BindingMode.OneWay
                    }
            );
            positionBinding.Bindings.Add(
                new Binding
                    {
                        Path = new PropertyPath(TouchCanvasItemsHost.ItemIsPinnedProperty),
                        Source = this,
                        Mode = BindingMode.OneWay
                    }
            );
            // Example: scroll position -300, model Left 500. Unpinned gives Canvas.Left 200;
            // pinned gives 500.
            this.SetBinding(Canvas.LeftProperty, positionBinding);
        }
    }

    class ItemScrollPositionConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// The values come in the order the bindings were added: scroll position, model Left,
        /// pinned.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var scrollPos = (double) values[0];
            var modelLeft = (double) values[1];
            var isPinned = (bool) values[2];
            // Pinned items ignore scrolling and stay at the same place on screen.
            return (isPinned ? 0 : scrollPos) + modelLeft;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; Canvas.Left is never pushed back through this converter.
            throw new NotSupportedException();
        }
        #endregion
    }

    /// <summary>
    /// Its own inverse, so ConvertBack does the same negation as Convert.
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            return !(bool) value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            return ! (bool) value;
        }

        #endregion
    }
}
