using System;
using System.Collections.Generic;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter
{

    /// <summary>
    /// Finds the first visible top-level window that belongs to a process id, in EnumWindows order.
    /// Each call enumerates every top-level window.
    /// </summary>
    class ProcessWindowHelper
    {
        /// <summary>
        /// Kept in a field so the delegate passed to native code stays reachable while EnumWindows
        /// calls back into it.
        /// </summary>
        public Win32.Win32.EnumCallback callback;
        private List<IntPtr> windows;

        public bool EnumCallbackMethod(IntPtr windowHandle, string message)
        {
            windows.Add(windowHandle);
            return true;
        }

        public List<IntPtr> EnumerateTopLevelWindows()
        {
            windows = new List<IntPtr>();
            callback = EnumCallbackMethod;
            Win32.Win32.EnumWindows(callback, null);
            return windows;
        }

        public IntPtr FindTopLevelWindowForProcess(int procID)
        {
            List<IntPtr> wndlst = EnumerateTopLevelWindows();
            foreach (IntPtr wnd in wndlst)
            {
                int prc;
                Win32.Win32.GetWindowThreadProcessId(wnd, out prc);
                if (prc == procID)
                {
                    ulong winStyle = (ulong)Win32.Win32.GetWindowLong(wnd, Win32.Win32.GWL_STYLE);
                    if ((winStyle & Win32.Win32.WS_VISIBLE) == Win32.Win32.WS_VISIBLE)
                        return wnd; 
                }
            }
            return IntPtr.Zero;
        }
    }
}
