namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// Whether an alert arrived or went away.
    /// </summary>
    public enum AlertEventFlag
    {
        Add,
        Remove
    }
}
