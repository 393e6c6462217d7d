namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// The product variant the shell runs as. PelnoRexBasic shows the one-row and three-row
    /// carousels; PelnoRexPro and PelnoRexRx6 show the carousel of all tiles and load smartlets.
    /// </summary>
    public enum UiMode
    {
        Unknown,
        PelnoRexBasic,
        PelnoRexPro,
        PelnoRexRx6
    }

    /// <summary>
    /// How many carousel rows the PelnoRexBasic mode shows.
    /// </summary>
    public enum CarouselRowMode
    {
        One,
        Two,
        Three
    }
}
