namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// Marks an implementer as an external library rather than a full app.
    /// </summary>
    public interface IExternLib
    {
        bool IsLib{ get; }
    }
}
