using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// Keeps other programs from taking the foreground while hosted applications start: the shell
    /// locks it when the first application is named and unlocks it when the last named one has
    /// been released. Names are counted once, however often they are locked.
    /// </summary>
    public static class ForegroundLockManager
    {
        private const uint LSFW_LOCK = 1;
        private const uint LSFW_UNLOCK = 2;

        private static readonly HashSet<string> _lockingApplications = new HashSet<string>();

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool LockSetForegroundWindow(uint uLockCode);

        public static void LockForeground(string applicationName)
        {
            lock (_lockingApplications)
            {
                if (_lockingApplications.Add(applicationName) && _lockingApplications.Count == 1)
                {
                    LockSetForegroundWindow(LSFW_LOCK);
                }
            }
        }

        public static void UnlockForeground(string applicationName)
        {
            lock (_lockingApplications)
            {
                if (_lockingApplications.Remove(applicationName) && _lockingApplications.Count == 0)
                {
                    LockSetForegroundWindow(LSFW_UNLOCK);
                }
            }
        }
    }
}
