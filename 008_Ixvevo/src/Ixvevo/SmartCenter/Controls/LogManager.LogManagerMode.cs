namespace ixvevo.SmartCenter.Controls {
    /// <summary>
    /// Debug is the only member, so it is also the default value.
    /// </summary>
    public enum LogManagerMode {
        Debug
    }
 }
