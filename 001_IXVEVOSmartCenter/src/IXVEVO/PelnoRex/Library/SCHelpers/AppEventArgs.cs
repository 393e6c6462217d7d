using System;

namespace IXVEVO.PelnoRex.Library.SCHelpers {
    /// <summary>
    /// Event data for a hosted application; each constructor sets one field from its argument and
    /// leaves the rest at None, false or IntPtr.Zero.
    /// </summary>
    public class AppEventArgs : EventArgs {
        public AppEventArgs() {
            // The parameterless form carries no notification and no states, so a handler must
            // check for None.
            Notification = AppNotification.None;
            LargeMode = false;
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = TsMinimizeStates.None;
            AppInteractiveState = AppInteractiveStates.None;
        }

        public AppEventArgs(AppNotification n) {
            Notification = n;
            LargeMode = false;
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = TsMinimizeStates.None;
            AppInteractiveState = AppInteractiveStates.None;
        }

        public AppEventArgs(TsMinimizeStates state) {
            Notification = AppNotification.None;
            LargeMode = false;
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = state;
            AppInteractiveState = AppInteractiveStates.None;
        }

        public AppEventArgs(AppInteractiveStates state) {
            Notification = AppNotification.None;
            LargeMode = false;
            LargeWindow = IntPtr.Zero;
            TsMinimizeState = TsMinimizeStates.None;
            AppInteractiveState = state;
        }

        public AppNotification Notification { get; set; }

        public bool LargeMode { get; set; }

        public IntPtr LargeWindow { get; set; }

        public TsMinimizeStates TsMinimizeState { get; set; }

        public AppInteractiveStates AppInteractiveState { get; set; }
    }
}
