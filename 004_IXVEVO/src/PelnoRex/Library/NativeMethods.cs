using System;
using System.Runtime.InteropServices;

namespace IXVEVO.PelnoRex.Library
{
    /// <summary>
    /// Win32 declarations the library uses: hiding a window from task switching, and the tablet
    /// and restart-manager messages SmartCenter answers.
    /// </summary>
    internal static class NativeMethods
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_APPWINDOW = 0x00040000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Makes the window a tool window, which Alt+Tab and the taskbar do not list.
        /// </summary>
        public static void HideWindow(IntPtr hWnd)
        {
            int exStyle = GetWindowLong(hWnd, GWL_EXSTYLE);
            SetWindowLong(hWnd, GWL_EXSTYLE, (exStyle | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW);
        }

        internal static class TabletConstants
        {
            public const int WM_TABLET_QUERYSYSTEMGESTURESTATUS = 0x02CC;
            public const int TABLET_DISABLE_FLICKS = 0x00010000;
            public const int TABLET_DISABLE_TOUCHUIFORCEOFF = 0x00000200;
        }

        internal static class RestartManagerConstants
        {
            public const int WM_QUERYENDSESSION = 0x0011;
            public const int WM_ENDSESSION = 0x0016;
            public const uint ENDSESSION_CLOSEAPP = 0x00000001;
        }
    }
}
