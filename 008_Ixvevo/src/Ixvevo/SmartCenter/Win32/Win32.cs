/*
 * The user32, dwmapi and kernel32 declarations the shell calls as Win32.Win32.X: window styles and
 * placement, message posting, window enumeration and hit testing, DWM composition and the console
 * session, with the message and flag values its window procedure compares against. Inside the
 * ixvevo.SmartCenter namespaces, Win32 names this namespace, so callers write Win32.Win32.X.
 */
using System;
using System.Runtime.InteropServices;
using ixvevo.SmartCenter.WindowManagement;

namespace ixvevo.SmartCenter.Win32
{
    public static class Win32
    {
        #region Messages and notification values

        public const int WM_CLOSE = 0x0010;
        public const int WM_QUERYENDSESSION = 0x0011;
        public const int WM_ENDSESSION = 0x0016;
        public const int WM_ACTIVATEAPP = 0x001C;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_POWERBROADCAST = 0x0218;
        public const int WM_TABLET_QUERYSYSTEMGESTURESTATUS = 0x02CC;
        public const int WM_APPCOMMAND = 0x0319;
        public const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

        /// <summary>
        /// The device bits of a WM_APPCOMMAND command word (the high word of lParam).
        /// </summary>
        public const int FAPPCOMMAND_MASK = 0xF000;

        public const int SHCNE_MEDIAINSERTED = 0x00000020;
        public const int SHCNE_DRIVEADD = 0x00000100;

        public const int PBT_APMSUSPEND = 0x0004;

        public const int TABLET_DISABLE_TOUCHUIFORCEOFF = 0x00000200;
        public const int TABLET_DISABLE_FLICKS = 0x00010000;

        public const uint ENDSESSION_CLOSEAPP = 0x00000001;
        public const uint ENDSESSION_LOGOFF = 0x80000000;

        #endregion

        #region Window styles and placement

        public const int GWL_HWNDPARENT = -8;
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;

        public const uint WS_VISIBLE = 0x10000000;
        public const int WS_SYSMENU = 0x00080000;
        public const int WS_POPUP = unchecked((int)0x80000000);
        public const int WS_EX_TOPMOST = 0x00000008;
        public const int WS_EX_TOOLWINDOW = 0x00000080;
        public const int WS_EX_APPWINDOW = 0x00040000;

        public const int HWND_TOPMOST = -1;
        public const int HWND_BOTTOM = 1;

        public const uint GW_HWNDPREV = 3;

        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_NOREDRAW = 0x0008;
        public const uint SWP_NOACTIVATE = 0x0010;
        public const uint SWP_FRAMECHANGED = 0x0020;
        public const uint SWP_SHOWWINDOW = 0x0040;

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            DoNotChangeSize = 0x0001,
            DoNotChangePosition = 0x0002,
            IgnoreZOrder = 0x0004,
            DoNotActivate = 0x0010,
            FrameChanged = 0x0020
        }

        public enum WindowShowStyle
        {
            Hide = 0,
            ShowNormal = 1,
            Show = 5
        }

        public enum ChildWindowFromPointFlags : uint
        {
            CWP_ALL = 0x0000
        }

        /// <summary>
        /// Screen coordinates of a window's edges, as GetWindowRect fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public int Width
            {
                get { return Right - Left; }
            }

            public int Height
            {
                get { return Bottom - Top; }
            }
        }

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// user32 exports SetWindowLongPtr only in 64-bit Windows; a 32-bit process sets the same
        /// value through SetWindowLong.
        /// </summary>
        public static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8)
            {
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            }
            return new IntPtr(SetWindowLong(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EndDeferWindowPos(IntPtr hWinPosInfo);

        #endregion

        #region Window lookup

        /// <summary>
        /// Called once per top-level window; returning false stops the enumeration. lParam is the
        /// string handed to EnumWindows.
        /// </summary>
        public delegate bool EnumCallback(IntPtr hWnd, string lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumCallback lpEnumFunc, string lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ScreenToClient(IntPtr hWnd, ref POINTAPI lpPoint);

        [DllImport("user32.dll")]
        public static extern IntPtr ChildWindowFromPointEx(IntPtr hWndParent, POINTAPI pt, ChildWindowFromPointFlags uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsHungAppWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// True when the window's style carries a system menu (WS_SYSMENU).
        /// </summary>
        public static bool HasSysMenu(IntPtr hWnd)
        {
            return (GetWindowLong(hWnd, GWL_STYLE) & WS_SYSMENU) != 0;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetPriorityClass(IntPtr hProcess, uint dwPriorityClass);

        /// <summary>
        /// True for an existing window that Windows does not report as hung, so a style change or
        /// placement sent to it will not block.
        /// </summary>
        public static bool CanWindowRespond(IntPtr hWnd)
        {
            return hWnd != IntPtr.Zero && IsWindow(hWnd) && !IsHungAppWindow(hWnd);
        }

        #endregion

        #region Messages, hooks, DWM and session

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool pfEnabled);

        /// <summary>
        /// true asks for DWM_EC_ENABLECOMPOSITION (1), false for DWM_EC_DISABLECOMPOSITION (0).
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmEnableComposition([MarshalAs(UnmanagedType.Bool)] bool uCompositionAction);

        /// <summary>
        /// Undocumented dwmapi export; where a system lacks it the call throws
        /// EntryPointNotFoundException, which DwmCompositionHelper treats as not capable.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmpIsCompositionCapable([MarshalAs(UnmanagedType.Bool)] ref bool pfButtonDown, [MarshalAs(UnmanagedType.Bool)] ref bool pfIsCompositionCapable);

        [DllImport("kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        #endregion
    }
}
