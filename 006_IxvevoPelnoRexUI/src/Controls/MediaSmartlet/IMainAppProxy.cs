namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// The shell's side of a loaded smartlet: the smartlet sends it commands by id.
    /// </summary>
    public interface IMainAppProxy
    {
        void Execute(string cmdId, string cmdArgs);
    }
}
