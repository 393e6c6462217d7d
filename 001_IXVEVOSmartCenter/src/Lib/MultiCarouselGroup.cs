namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// The carousel row a tile is shown in. Restored, the default, means no row given yet.
    /// </summary>
    public enum MultiCarouselGroup
    {
        Restored,
        TopMulti,
        Middle,
        Bottom
    }
}
