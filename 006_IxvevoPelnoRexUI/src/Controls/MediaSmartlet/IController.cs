namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Links a smartlet with the shell. Register returns null when the smartlet is declined.
    /// </summary>
    public interface IController
    {
        IAdaptor Register(IMainAppProxy sender, SmartletSetting config);

        void Unregister();
    }
}
