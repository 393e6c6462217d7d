namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// How urgent an alert is; written by name in message files. Low is the default.
    /// </summary>
    public enum AlertPriority
    {
        Low,
        Medium,
        High
    }
}
