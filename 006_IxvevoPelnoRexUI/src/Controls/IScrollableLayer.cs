namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// A layer of a touch canvas that scrolls with it. ActualScrollPosition is ScrollPosition times
    /// ScrollCoefficient (see ScrollableLayerProperties), so layers with different coefficients
    /// move at different speeds.
    /// </summary>
    public interface IScrollableLayer
    {
        double ScrollPosition { get; set; }

        double ScrollCoefficient { get; set; }

        double ActualScrollPosition { get; }
    }
}
