namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// The collection of the settings that holds a tile; saved by name as its Section element.
    /// </summary>
    public enum InfoViewSection
    {
        Bottom,
        Top,
        Free,
        Off
    }
}
