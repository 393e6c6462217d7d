using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// Changes the styles of a hosted application's window.
    /// </summary>
    public static class WindowStyleManipulation
    {
        private static readonly TraceSwitch traceWin32 = new TraceSwitch("Win32", "Win32 calls tracing", "0");

        /// <summary>
        /// Skips windows that cannot respond or are hung, since style changes would block or
        /// fail on them. A window counts as already removed when WS_EX_TOOLWINDOW is set and
        /// WS_EX_APPWINDOW is clear.
        /// </summary>
        public static void RemoveFromTaskbar(nint mainWindowHandle, string comment)
        {
            if (traceWin32.TraceWarning)
            {
                Trace.WriteLine(String.Format("InfoViewProcessManager RemoveFromTaskbar(IntPtr) handle: {0}", mainWindowHandle));
            }
            
            nint handle = mainWindowHandle;

            if (!Win32.Win32.CanWindowRespond(handle))
            {
                return;
            }
            if (Win32.Win32.IsHungAppWindow(handle))
            {
                if (traceWin32.TraceWarning)
                {
                    Trace.WriteLine(string.Format("App Window is hung. Not attempting remove from taskbar."));
                }
                return;
            }

            int exFlags = Win32.Win32.GetWindowLong(handle, Win32.Win32.GWL_EXSTYLE);
            bool needsChange = true;
            if ((exFlags & Win32.Win32.WS_EX_TOOLWINDOW) == Win32.Win32.WS_EX_TOOLWINDOW &&
                (exFlags & Win32.Win32.WS_EX_APPWINDOW) == 0)
            {
                needsChange = false;
                if (traceWin32.TraceInfo)
                {
                    Trace.WriteLine("Window is already removed from taskbar");
                }
            }

            if (needsChange)
            {
                // Adds the tool-window bit, clears the app-window bit and keeps all other
                // extended style bits.
                nint newStyle = (nint)((exFlags | Win32.Win32.WS_EX_TOOLWINDOW) & ~Win32.Win32.WS_EX_APPWINDOW);
                int show1Error = 0;
                int setWinPosError = 0;
                int show2Error = 0;

                // Hiding before the style change and showing after it makes the taskbar
                // re-evaluate the button; SetWindowPos with FrameChanged applies the new style
                // without moving, sizing, reordering or activating the window.
                bool showSuccess = Win32.Win32.ShowWindow(handle, Win32.Win32.WindowShowStyle.Hide);
                if (!showSuccess)
                {
                    // call failed, so collect the last error
                    show1Error = Marshal.GetLastWin32Error();
                }
                nint setlong = Win32.Win32.SetWindowLongPtr(handle, Win32.Win32.GWL_EXSTYLE, newStyle);
                // need the setWindowPos call for Vista and Win7
                uint flags = (uint)Win32.Win32.SetWindowPosFlags.DoNotChangeSize | (uint)Win32.Win32.SetWindowPosFlags.DoNotChangePosition |
                                  (uint)Win32.Win32.SetWindowPosFlags.IgnoreZOrder | (uint)Win32.Win32.SetWindowPosFlags.DoNotActivate |
                                  (uint)Win32.Win32.SetWindowPosFlags.FrameChanged;
                Trace.WriteLine(String.Format("InfoViewProcessManager RemoveFromTaskbar() SetWindowPos handle {0} after {1} left {2} top {3} width {4} height {5} flags {6} AMS {7}", handle, IntPtr.Zero, 0, 0, 0, 0, flags, comment));

                bool swpsuccess = Win32.Win32.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, flags);
                if (!swpsuccess)
                {
                    // call failed, so collect the last error
                    setWinPosError = Marshal.GetLastWin32Error();
                }
                // Shows the window whatever its earlier visibility, so a window that was
                // hidden before this call ends up visible.
                bool showSuccess2 = Win32.Win32.ShowWindow(handle, Win32.Win32.WindowShowStyle.Show);
                if (!showSuccess2)

                {
                    show2Error = Marshal.GetLastWin32Error();
                }
                if (traceWin32.TraceInfo)
                {
                    Trace.WriteLine(string.Format("Remove call results: 1 {0} 2 {1} 3 {2} 4 {3} ", showSuccess, setlong, swpsuccess, showSuccess2));
                    Trace.WriteLine(string.Format("Remove call errors: 1 {0} 2 {1} 3 {2}", show1Error, setWinPosError, show2Error));
                }
            }
        }
    }
}
