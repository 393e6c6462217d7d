namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// The carousel row a tile is shown in. Restored, the default, means no row given yet. Top and
    /// Mid are the names the carousel's drop handling and the runtime use for the rows the
    /// window's filters call TopMulti and Middle, so they share their values.
    /// </summary>
    public enum MultiCarouselGroup
    {
        Restored,
        TopMulti,
        Middle,
        Bottom,
        Top = TopMulti,
        Mid = Middle
    }
}
