namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// Tells a path lookup whether to return empty or the full path.
    /// </summary>
    public enum ReturnType
    {
        ReturnEmptyIfNotExist,
        ReturnFullPath
    }
}
