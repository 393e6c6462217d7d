using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Utility;
using Timer = System.Windows.Threading.DispatcherTimer;


namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel
{
    /// <summary>
    /// Button for one hosted application. A click raises the bubbling CarouselTileClicked event
    /// carrying HostedApplicationInfo, and the Running or NotRunning state follows its IsRunning.
    /// </summary>
    [TemplateVisualState(Name = "Dragging", GroupName = "CarouselDragStates")]
    [TemplateVisualState(Name = "DraggedItemInCarousel", GroupName = "CarouselDragStates")]
    [TemplateVisualState(Name = "Running", GroupName = "CarouselTileStates")]
    [TemplateVisualState(Name = "NotRunning", GroupName = "CarouselTileStates")]
    public class TouchCarouselTile : Button
    {
        /// <summary>
        /// Attached and inherited, so a value set on a container reaches every tile beneath it. The
        /// negative default lets the tile extend past its layout slot by 7 on each side and 3 above
        /// and below.
        /// </summary>
        public static readonly DependencyProperty ExtensionMarginProperty = DependencyProperty.RegisterAttached(
            "ExtensionMargin",
            typeof (Thickness),
            typeof (TouchCarouselTile),
            new FrameworkPropertyMetadata(new Thickness(-7, -3, -7, -3), FrameworkPropertyMetadataOptions.Inherits));

        public static Thickness GetExtensionMargin(DependencyObject dObj)
        {
            return (Thickness) (dObj.GetValue(ExtensionMarginProperty));
        }

        public static void SetExtensionMargin(DependencyObject dObj, Thickness value)
        {
            dObj.SetValue(ExtensionMarginProperty, value);
        }

        public static readonly DependencyProperty HostedApplicationInfoProperty = DependencyProperty.Register("HostedApplicationInfo",
            typeof(IHostedApplicationInfo),
            typeof(TouchCarouselTile),
            new UIPropertyMetadata(null, CarouselItemPropertyChanged));

        public IHostedApplicationInfo HostedApplicationInfo
        {
            get { return (IHostedApplicationInfo)GetValue(HostedApplicationInfoProperty); }
            set { SetValue(HostedApplicationInfoProperty, value); }
        }

        /// <summary>
        /// The handler is moved from the old info to the new one, so a replaced info stops driving
        /// this tile's state.
        /// </summary>
        private static void CarouselItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TouchCarouselTile tile = (TouchCarouselTile)d;
            tile.RemoveCarouselTilePropertyChangedHandler(e.OldValue as IHostedApplicationInfo);
            tile.AddCarouselTilePropertyChangedHandler();
        }

        private void RemoveCarouselTilePropertyChangedHandler(IHostedApplicationInfo oldValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= CarouselItem_PropertyChangedHandler;
            }
        }

        private void AddCarouselTilePropertyChangedHandler()
        {
            if (HostedApplicationInfo != null)
            {
                HostedApplicationInfo.PropertyChanged += CarouselItem_PropertyChangedHandler;
            }
        }

        /// <summary>
        /// A change to any property on the info, not only IsRunning, re-evaluates the state, with
        /// transitions.
        /// </summary>
        private void CarouselItem_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            GoToStateForIsRunning(true);
        }

        public static readonly RoutedEvent CarouselTileClickedEvent = EventManager.RegisterRoutedEvent(
            "CarouselTileClicked",
            RoutingStrategy.Bubble,
            typeof (CarouselTileClickedEventHandler),
            typeof (TouchCarouselTile));

        public event CarouselTileClickedEventHandler CarouselTileClicked
        {
            add { AddHandler(CarouselTileClickedEvent, value); }
            remove { RemoveHandler(CarouselTileClickedEvent, value); }
        }

        private void RaiseCarouselTileClickedEvent()
        {
            var args = new CarouselTileClickedEventArgs(CarouselTileClickedEvent, HostedApplicationInfo);
            RaiseEvent(args);
        }

        static TouchCarouselTile()
        {
            // Applied once for the type, before any tile is created.
            UiResources.ApplyDefaultStyle<TouchCarouselTile>();
        }


        /// <summary>
        /// Creates a new instance of a <see cref="TouchCarouselTile"/>.
        /// </summary>
        public TouchCarouselTile()
            : base()
        {
            Loaded += CarouselTile_Loaded;
            Unloaded += CarouselTile_Unloaded;
            
            
            Click += this.CarouselTile_Click;
        }

        /// <summary>
        /// A carousel tile will be raise the Carousel TileClicked.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event args.</param>
        public void CarouselTile_Click(object sender, RoutedEventArgs e)
        {
            RaiseCarouselTileClickedEvent();
        }

        private void CarouselTile_Loaded(object sender, RoutedEventArgs e)
        {
            // Without transitions, so a newly loaded tile shows its current state instead of
            // animating into it.
            GoToStateForIsRunning(false);
        }

        private void CarouselTile_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the info so it stops updating this tile's state while the tile is
            // unloaded.
            RemoveCarouselTilePropertyChangedHandler(HostedApplicationInfo);
        }

        private void GoToStateForIsRunning(bool useTransitions)
        {
            try
            {
                // Any exception, including one from a null HostedApplicationInfo, is ignored, and
                // the tile keeps its present state.
                VisualStateManager.GoToState(this, HostedApplicationInfo.IsRunning ? "Running" : "NotRunning", useTransitions);
            }
            catch { }
        }

    }
}
