namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// Which value of a tile's settings FindAmsInSettingsBySearchKey compares.
    /// </summary>
    public enum SearchKey
    {
        Id,
        DisplayName,
        ClsId
    }
}
