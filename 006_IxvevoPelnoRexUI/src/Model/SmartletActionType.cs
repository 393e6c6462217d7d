namespace Ixvevo.PelnoRex.UI.Model
{
    /// <summary>
    /// How many actions a smartlet offers: none, one, or a sequence of two or more.
    /// </summary>
    public enum SmartletActionType
    {
        None,
        Single,
        Sequence
    }
}
