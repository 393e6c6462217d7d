using System.Windows;

namespace IXVEVO.PelnoRex.Library
{
    /// <summary>
    /// Base window of an application hosted by the shell: SmartCenterSupport is the SmartCenter
    /// attached to this window, created before the window gets its handle.
    /// </summary>
    public class InfoviewWindow : Window
    {
        public InfoviewWindow()
        {
            SmartCenterSupport = new SmartCenter(this);
        }

        public SmartCenter SmartCenterSupport { get; private set; }
    }
}
