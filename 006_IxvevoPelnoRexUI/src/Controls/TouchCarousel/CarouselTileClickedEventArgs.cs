using System.Windows;
using Ixvevo.PelnoRex.UI.Model;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel
{
    /// <summary>
    /// Provides the hosted application whose carousel tile was clicked.
    /// </summary>
    public class CarouselTileClickedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the hosted application of the clicked tile.
        /// </summary>
        public IHostedApplicationInfo HostedAppInfo { get; private set; }

        /// <summary>
        /// Initialize a CarouselTileClickedEventArgs instance based on a raised Routed Event.
        /// </summary>
        /// <param name="applicationModeChangedEvent">The originally raised RoutedEvent,
        /// which serves as the basis of the payload event here.</param>
        /// <param name="hostedAppInfo">The hosted application of the clicked tile.</param>
        public CarouselTileClickedEventArgs(RoutedEvent applicationModeChangedEvent, IHostedApplicationInfo hostedAppInfo)
            : base(applicationModeChangedEvent)
        {
            // The value is stored as given, null included. The private setter fixes it after
            // construction.
            HostedAppInfo = hostedAppInfo;

        }

    }
}
