using System.Windows;
using System.Windows.Interop;


namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    /// <summary>
    /// Window helpers to aid in window hide
    /// </summary>
    public class WindowManipulation
    {
        #region Hide From ALT-TAB and Window List
        /// <summary>
        /// The window must already have its handle, for example after SourceInitialized. Before
        /// that, Handle is IntPtr.Zero.
        /// </summary>
        public static void HideFromAltTab(System.Windows.Window window)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(window);

            NativeMethods.HideWindow(wndHelper.Handle);
        }
        #endregion
    }
}
