namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// Which value of a tile's settings FindAmsInSettingsBySearchKey compares. ClsId is the tile's
    /// id by another name (a Guid string, compared with AppId).
    /// </summary>
    public enum SearchKey
    {
        Id,
        DisplayName,
        ClsId = Id
    }
}
