using Ixvevo.PelnoRex.SmartletShared;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// What a controller hands back when it registers a smartlet: the controller itself and the
    /// smartlet's settings.
    /// </summary>
    public interface IAdaptor
    {
        IController Controller { get; }

        ISmartletSetting Config { get; }
    }
}
