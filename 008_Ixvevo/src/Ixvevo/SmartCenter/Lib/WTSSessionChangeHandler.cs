namespace ixvevo.SmartCenter.Lib
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// This is a hidden Control used for its window handle, which receives the session change
    /// messages.
    /// </summary>
    public class WTSSessionChangeHandler : Control
    {
        private const int NOTIFY_FOR_ALL_SESSIONS = 1;
        private const int NOTIFY_FOR_THIS_SESSION = 0;
        private const int WM_WTSSESSION_CHANGE = 0x2b1;
        private EventHandler WTS_EventDelegateArray;
        private int thisSessionId;

        /// <summary>
        /// Add and remove build a new delegate and publish it only if the field still holds the one
        /// read. Otherwise they retry with the newer value, so concurrent subscribers are not lost.
        /// </summary>
        public event EventHandler WTS_Event
        {
            add
            {
                EventHandler wTS_EventDelegateArray = this.WTS_EventDelegateArray;
                EventHandler comparand;
                do
                {
                    comparand = wTS_EventDelegateArray;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(comparand, value);
                    wTS_EventDelegateArray = Interlocked.CompareExchange<EventHandler>(ref this.WTS_EventDelegateArray, handler3, comparand);
                }
                while (wTS_EventDelegateArray != comparand);
            }
            remove
            {
                EventHandler wTS_EventDelegateArray = this.WTS_EventDelegateArray;
                EventHandler comparand;
                do
                {
                    comparand = wTS_EventDelegateArray;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(comparand, value);
                    wTS_EventDelegateArray = Interlocked.CompareExchange<EventHandler>(ref this.WTS_EventDelegateArray, handler3, comparand);
                }
                while (wTS_EventDelegateArray != comparand);
            }
        }

        public WTSSessionChangeHandler()
        {
            // Reading Handle forces the window to be created so registration has a target. Flag 0
            // limits messages to this session.
            WTSRegisterSessionNotification(base.Handle, 0);
            this.thisSessionId = Process.GetCurrentProcess().SessionId;
        }

        [DllImport("kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();
        [DllImport("WtsApi32.dll")]
        private static extern bool WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] int dwFlags);

        [DllImport("WtsApi32.dll")]
        private static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unregister while the handle is still valid, before the base class destroys it.
            WTSUnRegisterSessionNotification(base.Handle);
            base.OnHandleDestroyed(e);
        }

        protected override void WndProc(ref Message m)
        {
            // This is read for every message, so each event carries the console session current at
            // that moment.
            int activeConsoleSessionId = WTSGetActiveConsoleSessionId();
            if (m.Msg == WM_WTSSESSION_CHANGE)
            {
                WTSMessage message = (WTSMessage)m.WParam.ToInt32();
                if (this.WTS_EventDelegateArray != null)
                {
                    this.WTS_EventDelegateArray(this, new SessionEventArgs(this.thisSessionId, activeConsoleSessionId, message));
                }
            }
            // Every message, including session changes, still goes on to the base handler.
            base.WndProc(ref m);
        }

        public enum WTSMessage
        {
            WTS_CONSOLE_CONNECT = 1,
            WTS_CONSOLE_DISCONNECT = 2,
            WTS_REMOTE_CONNECT = 3,
            WTS_REMOTE_DISCONNECT = 4,
            WTS_SESSION_LOCK = 7,
            WTS_SESSION_LOGOFF = 6,
            WTS_SESSION_LOGON = 5,
            WTS_SESSION_REMOTE_CONTROL = 9,
            WTS_SESSION_UNLOCK = 8
        }
    }
}
