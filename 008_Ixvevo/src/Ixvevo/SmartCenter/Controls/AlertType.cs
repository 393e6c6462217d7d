namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// The kind of alert the Alert banner shows, compared by AlertTypeVisibilityConverter. No file
    /// names a kind yet, so the banner keeps the default value.
    /// </summary>
    public enum AlertType
    {
    }
}
