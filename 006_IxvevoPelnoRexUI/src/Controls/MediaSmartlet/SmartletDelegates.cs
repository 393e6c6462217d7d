using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// A command a loaded smartlet sent to the shell.
    /// </summary>
    public delegate void SmartletMessage(MainAppProxyImpl sender, string cmdId, string cmdArgs);

    /// <summary>
    /// Asks the shell to place a smartlet at a point, given in screen or canvas coordinates; false
    /// when the shell does not take it.
    /// </summary>
    public delegate bool AddSmartletEvent(SmartletContent smartletContent, Point location, bool pointIsScreen);

    public delegate void RemoveSmartletEvent(object sender, SmartletContent smartletContent);

    /// <summary>
    /// Every smartlet file found at start has been loaded.
    /// </summary>
    public delegate void AllSmartletsLoaded();

    /// <summary>
    /// A command a plug-in library sent back through its controller.
    /// </summary>
    public delegate void ControllerImplExecuteEvent(string cmdId, object cmdArgs);
}
