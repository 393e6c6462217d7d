using System;
using System.Runtime.InteropServices;

namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// Registers a window for the shell's drive and media notifications. They arrive as the
    /// message WM_SHNOTIFY (0x401) with the event (SHCNE_DRIVEADD, SHCNE_MEDIAINSERTED) in lParam,
    /// which the window's message hook reads. The registration lasts as long as the window.
    /// </summary>
    public class MediaDeviceDetection
    {
        private const uint WM_SHNOTIFY = 0x0401;
        private const int CSIDL_DESKTOP = 0x0000;
        private const int SHCNRF_InterruptLevel = 0x0001;
        private const int SHCNRF_ShellLevel = 0x0002;

        [StructLayout(LayoutKind.Sequential)]
        private struct SHChangeNotifyEntry
        {
            public IntPtr pIdl;
            [MarshalAs(UnmanagedType.Bool)]
            public bool Recursively;
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll")]
        private static extern uint SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, uint wMsg, int cEntries, ref SHChangeNotifyEntry pfsne);

        public MediaDeviceDetection(IntPtr hwnd)
        {
            // Without SHCNRF_NewDelivery the event id comes in lParam, as the hook expects. The
            // desktop, watched recursively, covers every drive.
            IntPtr desktopPidl;
            if (SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL_DESKTOP, out desktopPidl) == 0)
            {
                SHChangeNotifyEntry entry = new SHChangeNotifyEntry { pIdl = desktopPidl, Recursively = true };
                SHChangeNotifyRegister(hwnd, SHCNRF_InterruptLevel | SHCNRF_ShellLevel,
                    Win32.Win32.SHCNE_DRIVEADD | Win32.Win32.SHCNE_MEDIAINSERTED, WM_SHNOTIFY, 1, ref entry);
            }
        }
    }
}
