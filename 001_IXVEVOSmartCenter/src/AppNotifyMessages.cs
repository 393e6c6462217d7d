using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using IXVEVO.PelnoRex.Library.SCHelpers;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// Registers the shell's window messages once, at type initialization, and posts them
    /// asynchronously to hosted application windows.
    /// </summary>
    public static partial class AppNotifyMessages
    {
        #region Debug Section

        private static TraceSwitch _traceAppNotifyMessages = new TraceSwitch("AppNotifyMessages", "AppNotifyMessages tracing", "0");

        #endregion Debug Section

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// These strings must match the constants in the library AppNotifyMessages so both sides
        /// get the same message id.
        /// </summary>
        private static readonly uint AppAttachedMessage = RegisterWindowMessage("38EA258B-FC18-452B-9ACB-F9AFF559E90A");

        private static readonly uint AppVisualOffScreenMessage = RegisterWindowMessage("A0D1CAA6-0D54-4d1e-B4E1-61770C166264");

        private static readonly uint AppVisualOnScreenMessage = RegisterWindowMessage("BB3B073F-84B9-4dc5-A839-1A74E76BDD4C");

        private static readonly uint SmartCenterHomeViewMessage = RegisterWindowMessage("D3AA6DE7-4EB8-410D-B7C6-D19BD2F59032");

        private static readonly uint SmartCenterLargeViewMessage = RegisterWindowMessage("12B83DE1-AC57-4B7E-AB93-2AEC16E17DBE");

        private static readonly uint TsMinimizedStateMessage = RegisterWindowMessage("38E0AC82-08B8-4FEC-84A2-F6ABA2E89E82");

        private static readonly uint AppInteractiveStateMessage = RegisterWindowMessage("380AC88B-D300-451A-9397-26F89C2A44A4");


        /// <summary>
        /// The large view window handle is sent in lParam; wParam is always zero.
        /// </summary>
        public static void PostLargeViewMessage(IntPtr applicationWindowHandle, IntPtr currentLargeViewWindowHandle)
        {
            if (_traceAppNotifyMessages.TraceInfo)
            {
                Trace.WriteLine(string.Format("Posting LargeView message to Window {0}, largeWindow {1}", applicationWindowHandle, currentLargeViewWindowHandle));
            }
            // PostMessage returns at once; the result is not checked, so a post to an invalid
            // window is lost.
            Win32.Win32.PostMessage(applicationWindowHandle, SmartCenterLargeViewMessage, IntPtr.Zero, currentLargeViewWindowHandle);
        }

        public static void PostHomeViewMessage(IntPtr applicationWindowHandle)
        {
            if (_traceAppNotifyMessages.TraceInfo)
            {
                Trace.WriteLine(string.Format("Posting HomeView message to Window {0}", applicationWindowHandle));
            }
            Win32.Win32.PostMessage(applicationWindowHandle, SmartCenterHomeViewMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public static void PostAppAttachedMessage(IntPtr applicationWindowHandle)
        {
            if (_traceAppNotifyMessages.TraceInfo)
            {
                Trace.WriteLine(string.Format("Posting AppAttached message to Window {0}", applicationWindowHandle));
            }
            Win32.Win32.PostMessage(applicationWindowHandle, AppAttachedMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public static void PostAppVisualOffScreenMessage(IntPtr applicationWindowHandle)
        {
            if (_traceAppNotifyMessages.TraceInfo)
            {
                Trace.WriteLine(string.Format("Posting AppVisualOffScreen message to Window {0}", applicationWindowHandle));
            }
            Win32.Win32.PostMessage(applicationWindowHandle, AppVisualOffScreenMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public static void PostAppVisualOnScreenMessage(IntPtr applicationWindowHandle)
        {
            if (_traceAppNotifyMessages.TraceInfo)
            {
                Trace.WriteLine(string.Format("Posting AppVisualOnScreen message to Window {0}", applicationWindowHandle));
            }
            Win32.Win32.PostMessage(applicationWindowHandle, AppVisualOnScreenMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public static void PostTsMinimizedStateMessage(IntPtr applicationWindowHandle, TsMinimizeStates tsMinimizeState)
        {
            if (_traceAppNotifyMessages.TraceInfo)
            {
                Trace.WriteLine(string.Format("Posting TsMinimizedState message to Window {0}, minimizedState {1}", applicationWindowHandle, tsMinimizeState));
            }
            // The enum value is sent in lParam through a uint cast, so the receiver reads it from
            // the low bits of lParam.
            Win32.Win32.PostMessage(applicationWindowHandle, TsMinimizedStateMessage, IntPtr.Zero, (IntPtr)(uint)tsMinimizeState);
        }

        public static void PostAppInteractiveStateMessage(IntPtr applicationWindowHandle, AppInteractiveStates appInteractiveState)
        {
            if (_traceAppNotifyMessages.TraceInfo)
            {
                Trace.WriteLine(string.Format("Posting AppInteractiveState message to Window {0}, interactiveState {1}", applicationWindowHandle, appInteractiveState));
            }
            // Sent the same way as the minimized state: wParam zero, enum value in lParam.
            Win32.Win32.PostMessage(applicationWindowHandle, AppInteractiveStateMessage, IntPtr.Zero, (IntPtr)(uint)appInteractiveState);
        }
    }
}
