using System.Windows;

namespace Ixvevo.PelnoRex.SmartletShared
{
    public static class DragDropWindowHelper
    {
        /// <summary>
        /// Lets the window take drops, so the smartlets and extension controls it hosts receive
        /// the drag and drop events of what is dragged onto them.
        /// </summary>
        public static void ExtensionSupportAllowDrop(Window window)
        {
            window.AllowDrop = true;
        }
    }
}
