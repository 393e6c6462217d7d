namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// Host side of the link: libraries send commands back by id with untyped arguments.
    /// </summary>
    public interface IControllerExtension
    {
        void ExecuteCmd(string cmdId, object cmdArgs);
    }
}
