using System;

namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    /// <summary>
    /// Create AppEventArgs to capture notifcation state and signal event for application processing.
    /// </summary>
    /// 
    public class AppEventArgs : EventArgs
    {
        /// <summary>
        /// Each constructor sets one state and leaves the others at None, false or IntPtr.Zero, so
        /// a handler can tell which state the event carries.
        /// </summary>
        public AppEventArgs()
        {
            Notification = AppNotification.None;
            LargeMode = false;
            // IntPtr.Zero means no large window accompanies this event.
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = TsMinimizeStates.None;
            AppInteractiveState = AppInteractiveStates.None;
        }

        public AppEventArgs(AppNotification n)
        {
            Notification = n;
            LargeMode = false;
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = TsMinimizeStates.None;
            AppInteractiveState = AppInteractiveStates.None;
        }

        public AppEventArgs(TsMinimizeStates state)
        {
            Notification = AppNotification.None;
            LargeMode = false;
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = state;
            AppInteractiveState = AppInteractiveStates.None;
        }

        public AppEventArgs(AppInteractiveStates state)
        {
            Notification = AppNotification.None;
            LargeMode = false;
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = TsMinimizeStates.None;
            AppInteractiveState = state;
        }

        public AppNotification Notification
        {
            get;
            set;
        }
        public bool LargeMode
        {
            get;
            set;
        }
        public IntPtr LargeWindow
        {
            get;
            set;
        }
        public TsMinimizeStates TsMinimizeState
        {
            get;
            set;
        }
        public AppInteractiveStates AppInteractiveState
        {
            get;
            set;
        }
    }
}
