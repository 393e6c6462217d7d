using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ixvevo.SmartCenter.WindowManagement {
    // Win32 alone would name the namespace ixvevo.SmartCenter.Win32; this alias names its class.
    using Win32 = ixvevo.SmartCenter.Win32.Win32;

    /// <summary>
    /// Keeps a hosted app's window full screen and above the SmartCenter window, re-checking the
    /// stacking order on a timer a few times.
    /// </summary>
    public static class WindowZOrderVerifier {
        #region Variables and Delegates

        /// <summary>
        /// Boolean switch for trace level
        /// </summary>
        public static TraceSwitch traceZOrder = new TraceSwitch("ZOrder", "Z-Order verification tracing", "0");

        /// <summary>
        /// Timer used to check (a maximum of a few times) the Z-Order of a large view
        /// </summary>
        private static Timer _timer;

        /// <summary>
        /// Number of Z-Order checks to do if Z-Order were not right
        /// </summary>
        private static readonly int VerifyZOrderAttempts = 5;

        /// <summary>
        /// Current Z-Order check attemp
        /// </summary>
        private static int currentZorderAttemp; 

        /// <summary>
        /// Windows and dispatcher used by the delayed Z-Order check
        /// </summary>
        private static IntPtr _pendingHostedAppWindowHandle;
        private static IntPtr _pendingSmartCenterWindowHandle;
        private static Dispatcher _pendingDispatcher;

        /// <summary>
        /// Matches the signature of VerifyLargeViewWindowZOrder so the check can be passed to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void Function_IntPtr_IntPtr_Returning_Void(IntPtr ptrTop, IntPtr ptrBottom);

        #endregion
        #region Splitter Z-Order        

        /// <summary>
        /// Embedded, helper function to bring a given App's, primary window to the top.
        /// </summary>
        /// <param name="hWnd">Handle to the window</param>
        private static void BringToTop(IntPtr hWnd, IntPtr afterWnd) {
            // SWP_NOSIZE and SWP_NOMOVE make the zero coordinates ignored, so only the stacking
            // order and visibility change.
            Win32.SetWindowPos(hWnd, afterWnd, 0, 0, 0, 0, Win32.SWP_NOSIZE | Win32.SWP_NOMOVE | Win32.SWP_SHOWWINDOW);
        }

        /// <summary>
        /// SetWindowPos is skipped for a zero handle or a window that cannot respond. It is also
        /// skipped when a move is asked for, the window is already at (left, top), and either
        /// SWP_NOSIZE is set or the size already matches. With SWP_NOMOVE set, SetWindowPos is
        /// always called.
        /// </summary>
        public static void SetWindowPosAndSize(IntPtr windowHandle, IntPtr windowToInsertAfter, int left, int top, int width, int height, uint windowFlags) {
            if (IntPtr.Zero != windowHandle) {
                if (!Win32.CanWindowRespond(windowHandle)) {
                    return;
                }

                Win32.RECT rect;
                Win32.GetWindowRect(windowHandle, out rect);
                bool sizeWindow;

                if ((windowFlags & Win32.SWP_NOMOVE) == 0) {
                    if (traceZOrder.TraceInfo) Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Moving"));

                    // Check if window where it is supposed to go already
                    if (rect.Left == left && rect.Top == top) {
                        if (traceZOrder.TraceInfo) Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Window already there!"));

                        // Check size
                        sizeWindow = false;
                        if ((windowFlags & Win32.SWP_NOSIZE) == 0) {
                            if (traceZOrder.TraceInfo) Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Sizing"));

                            if (rect.Height != height || rect.Width != width) {
                                sizeWindow = true;
                            } else {
                                if (traceZOrder.TraceInfo) Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Window already right size!"));
                            }
                        }

                        // If window does not need to be sized, exit method
                        if (!sizeWindow) {
                            if (traceZOrder.TraceInfo) Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) No action needed!"));
                            return;
                        }
                    }
                }

                bool ret = Win32.SetWindowPos(windowHandle, windowToInsertAfter, left, top, width, height, windowFlags);

                if (traceZOrder.TraceInfo) Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) handle {0} after {1} left {2} top {3} width {4} height {5} flags {6}",
                        windowHandle, windowToInsertAfter, left, top, width, height, windowFlags));
                if (!ret) {
                    int result = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    if (traceZOrder.TraceWarning) Trace.WriteLine("SetWindowPos() LastError: " + result);
                }
            }
        }

        private static void VerifyLargeViewWindowZOrderTimerProc(object state) {
            // The one-argument Timer constructor passes the timer itself as state, so the callback
            // can dispose the timer that fired it.
            Timer timer = state as Timer;
            if (timer == null) {
                return;
            }
            timer.Dispose();
            _pendingDispatcher.Invoke(DispatcherPriority.Normal, new Function_IntPtr_IntPtr_Returning_Void(VerifyLargeViewWindowZOrder), _pendingHostedAppWindowHandle, _pendingSmartCenterWindowHandle);
        }

        /// <summary>
        /// Verifies the Z-Order of the two windows. The hosted app should be on top and
        /// the SmartCenter below.
        /// </summary>
        /// <param name="hostedAppWindowHandle">Hosted app window</param>
        /// <param name="smartCenterWindowHandle">SmartCenter main window</param>
        public static void VerifyLargeViewWindowZOrder(IntPtr hostedAppWindowHandle, IntPtr smartCenterWindowHandle) {

            Rect screenBounds = new Rect(0.0, 0.0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            POINTAPI point = new POINTAPI();
            // The cast applies to the sum before integer division: a 1920 x 1080 screen gives
            // (960, 540).
            point.x = (int)(screenBounds.Left + screenBounds.Width) / 2;
            point.y = (int)(screenBounds.Top + screenBounds.Height) / 2;

            // ChildWindowFromPointEx expects client coordinates of the parent, so the screen point
            // is converted first.
            Win32.ScreenToClient(hostedAppWindowHandle, ref point);
            IntPtr childWindow = Win32.ChildWindowFromPointEx(hostedAppWindowHandle, point, Win32.ChildWindowFromPointFlags.CWP_ALL);
            if (childWindow != IntPtr.Zero) {
                IntPtr parentWindow = Win32.GetParent(childWindow);
                // The hosted app counts as visible only if it, or a direct child of it, is the
                // window at the screen centre.
                if (hostedAppWindowHandle.Equals(childWindow) || hostedAppWindowHandle.Equals(parentWindow)) {
                    BringToTop(hostedAppWindowHandle, (IntPtr)Win32.HWND_TOPMOST);

                    Win32.SwitchToThisWindow(hostedAppWindowHandle, true);
                    IntPtr TmpChild = smartCenterWindowHandle;

                    // Iterate downwards on the Window stack until we find the hosted app window
                    while (!TmpChild.Equals(IntPtr.Zero)) {
                        // Walks from the SmartCenter window toward the top of the stack. Finding
                        // the hosted app means it lies above SmartCenter; reaching zero means it
                        // does not.
                        TmpChild = Win32.GetWindow(TmpChild, Win32.GW_HWNDPREV);

                        if (TmpChild.Equals(hostedAppWindowHandle)) {
                            break;
                        }
                    }

                    // Applied again after SwitchToThisWindow, so the last stacking call here is
                    // always HWND_TOPMOST.
                    BringToTop(hostedAppWindowHandle, (IntPtr)Win32.HWND_TOPMOST);

                    if (TmpChild.Equals(hostedAppWindowHandle)) {
                        currentZorderAttemp = 0;
                        return;
                    }
                }
            }

            // With SWP_NOZORDER, the HWND_BOTTOM argument below is ignored. With SWP_NOSIZE, only
            // the move to the screen's top-left corner takes effect.
            uint windowFlags = Win32.SWP_NOSIZE | Win32.SWP_NOZORDER | Win32.SWP_SHOWWINDOW;

            int top = (int)screenBounds.Top;
            int left = (int)screenBounds.Left;
            int screenWidth = (int)screenBounds.Width;
            int screenHeight = (int)screenBounds.Height;

            SetWindowPosAndSize(hostedAppWindowHandle, new IntPtr(Win32.HWND_BOTTOM), left, top, screenWidth, screenHeight, windowFlags);
            BringToTop(hostedAppWindowHandle, (IntPtr)Win32.HWND_TOPMOST);

            // Check Z-Order later in case windows where not yet settled on the stack when originally being moved
            if (currentZorderAttemp++ < VerifyZOrderAttempts) {
                _pendingHostedAppWindowHandle = hostedAppWindowHandle;
                _pendingSmartCenterWindowHandle = smartCenterWindowHandle;
                _pendingDispatcher = Dispatcher.CurrentDispatcher;
                _timer = new Timer(VerifyLargeViewWindowZOrderTimerProc);
                // A period of zero disables repeats, so the check runs once, 500 ms later.
                _timer.Change(500, 0);
            } else {
                currentZorderAttemp = 0;
            }
        }

        #endregion
    }

}
