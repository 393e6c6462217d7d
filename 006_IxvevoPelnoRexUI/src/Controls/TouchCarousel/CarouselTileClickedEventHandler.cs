/*
 * Declares the handler signature for a carousel tile click.
 */
namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel
{
    public delegate void CarouselTileClickedEventHandler(object sender, CarouselTileClickedEventArgs args);
}
