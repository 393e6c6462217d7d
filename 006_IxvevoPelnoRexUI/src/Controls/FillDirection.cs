namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// The direction in which an ImageRectangle repeats its image.
    /// </summary>
    public enum FillDirection
    {
        None,
        Horizontal,
        Vertical
    }
}
