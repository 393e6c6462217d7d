using System;
using System.Linq;
using ixvevo.SmartCenter.AmsConfig;
using Ixvevo.PelnoRex.UI.Model;
using System.Diagnostics;
using ixvevo.SmartCenter.AmsRuntime;
using ixvevo.SmartCenter.Win32;
using System.Windows;
using Ixvevo.PelnoRex.SmartletShared;
using System.Runtime.InteropServices;
using Ixvevo.PelnoRex.UI.Controls;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// class that manages the launching of an app
    /// </summary>
    public class InfoViewBaseControl
    {
        /// <summary>
        /// Gets the settings.
        /// </summary> 
        public AppManagementSetting Ams { get { return _hostedAppInfo.Ams; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoViewBaseControl"/> class.
        /// </summary>
        /// <param name="hostedApplicationInfo">The hosted application info.</param>
        /// <param name="procMgmtParams">Process management parameters</param>
        public InfoViewBaseControl(HostedApplicationInfo hostedApplicationInfo, ProcessManagementParameters procMgmtParams)
        {
            // Ams is read through the hosted info on every access, so both objects always see the
            // same settings.
            _hostedAppInfo = hostedApplicationInfo;
            _processManagementParameters = procMgmtParams;
        }

        /// <summary>
        /// Gets the main window handle.
        /// </summary>
        /// <value>The main window handle.</value>
        public IntPtr MainWindowHandle
        {
            get
            {              
                try
                {
                    // A handle is reported only while the process is alive. Any exception during
                    // the check yields IntPtr.Zero.
                    if ((_procManager != null && _procManager.CurrentProcess != null && !ProcessExtensionMethods.HasExited(_procManager.CurrentProcess)))
                    {
                        return _procManager.ProcessMainWindowHandle;
                    }
                }
                catch { }
                return IntPtr.Zero;
            }
            
        }

        /// <summary>
        /// Returns true if has exited.
        /// </summary>
        /// <value><c>true</c> if [has exited]; otherwise, <c>false</c>.</value>
        public bool HasProcessExited
        {
            get
            {
                // A missing manager or process counts as exited. Unlike MainWindowHandle,
                // exceptions from HasExited are not caught here.
                return ((_procManager == null || _procManager.CurrentProcess == null || ProcessExtensionMethods.HasExited(_procManager.CurrentProcess)));
            }
        }

        /// <summary>
        /// Occurs when [infoview control events].
        /// </summary>
        public event EventHandler<InfoviewEventHandler> InfoviewControlEvents;

        /// <summary>
        /// Process id of the current process.
        /// </summary>
        /// <value>The process id.</value>
        public int Pid { get { return (_procManager != null && _procManager.CurrentProcess != null) ? _procManager.CurrentProcess.Id : 0; } }

        /// <summary>
        /// Both switches default to level 0, so tracing stays off unless configuration raises it.
        /// </summary>
        private static readonly TraceSwitch traceProcessManager = new TraceSwitch("ProcessManager", "ProcessManager tracing", "0");
        private static readonly TraceSwitch traceWin32 = new TraceSwitch("Win32", "Win32 calls tracing", "0");


        public bool IsRunning
        {
            // This getter is not a plain read. It runs the check-only start path, which can create
            // the process manager, take the foreground lock and start a polling timer.
            get { return InternalStartApplication(true); }
        }
        /// <summary>
        /// Starts the application.
        /// </summary>
        public bool StartApplication()
        {
            return InternalStartApplication(false);
        }

        /// <summary>
        /// Attaches to an already running application.
        /// </summary>
        internal bool AttachRunningApplication()
        {
            return InternalStartApplication(true);
        }

        /// <summary>
        /// Internals the start application.
        /// </summary>
        /// <param name="bCheckOnly">if set to <c>true</c> it only checks if process is running.</param>
        private bool InternalStartApplication(bool bCheckOnly)
        {
            bool bStarted = false;
            if (_procManager == null)
            {
                // Created on first use and reused by every later start, check and close.
                _procManager = new InfoViewProcessManager(_processManagementParameters);
            }
            if (Ams != null)
            {
                
                if(Ams.IsHostedApp && !bCheckOnly && _hostedAppInfo.State == HostedAppInfoState.NotRunning)
                {
                    // The foreground lock is taken only for a real launch and is released once a
                    // window has been found, or when the process is gone or the wait ends without
                    // one.
                    ForegroundLockManager.LockForeground(Ams.DisplayName);
                }
                // A real launch happens only from NotRunning, while a check-only call proceeds in
                // any state.
                if (_hostedAppInfo.State == HostedAppInfoState.NotRunning || bCheckOnly)
                {

                    // If we are checking to see if running make sure to set to Starting
                    if ((!bCheckOnly) && _hostedAppInfo.State == HostedAppInfoState.NotRunning)
                    {
                        _hostedAppInfo.State = HostedAppInfoState.Starting;
                    }
                    // In check-only mode this result is discarded. The answer is instead whether a
                    // live main window handle exists.
                    bool retVal = _procManager.LaunchProcess(Ams.AppPath, Ams.AppParameters, Ams.AllowAttach, bCheckOnly, false);
                    if (!bCheckOnly)
                    {
                        bStarted = retVal;
                    }
                    if (_procManager.CurrentProcess != null && !ProcessExtensionMethods.HasExited(_procManager.CurrentProcess))
                    {
                        if (Ams.IsHostedApp && !bCheckOnly)
                        {
                            // The exit handler is hooked only for real hosted launches, and it
                            // unhooks itself when it runs.
                            _procManager.ProcessExited += ProcessManager_ProcessExitedEvent;
                        }

                        // Check to see if the application was previously running. If so grab the main window handle
                        if ((Ams.IsHostedApp && !AcquireProcessMainWindowHandle()) && Ams.IsHostedApp && _procManager.CurrentProcess != null && !ProcessExtensionMethods.HasExited(_procManager.CurrentProcess))
                        {
                            // Polls every 1000 ms until a window appears, the process exits, or
                            // the state leaves Starting. Elapsed runs on a thread-pool thread, so
                            // events raised from a tick come from there.
                            System.Timers.Timer aTimer = new System.Timers.Timer(1000);
                            aTimer.Elapsed += (sender, e) =>
                            {
                                // The timer is disabled before checking and re-enabled only if
                                // still waiting. Once it stays disabled it is disposed.
                                aTimer.Enabled = false;
                                if ((_procManager != null && _procManager.CurrentProcess != null) && (!ProcessExtensionMethods.HasExited(_procManager.CurrentProcess) && !AcquireProcessMainWindowHandle() && _hostedAppInfo.State == HostedAppInfoState.Starting))
                                {
                                    aTimer.Enabled = true;
                                }
                                if (!aTimer.Enabled)
                                {
                                    ForegroundLockManager.UnlockForeground(Ams.DisplayName);
                                    aTimer.Dispose();
                                }
                                
                            };
                            aTimer.Enabled = true;
                        }
                    }
                    if (Ams.IsHostedApp && !bCheckOnly && (_procManager.CurrentProcess == null || ProcessExtensionMethods.HasExited(_procManager.CurrentProcess)))
                    {
                        ForegroundLockManager.UnlockForeground(Ams.DisplayName);
                    }
                    // app was already gone, so send notice the app is not running
                    if ((_procManager.CurrentProcess != null) && ProcessExtensionMethods.HasExited(_procManager.CurrentProcess))
                    {
                        // An already exited process is reported as a "Process" event, which sets
                        // the hosted info to NotRunning.
                        FireInfoViewEvent(this, new InfoviewEventHandler("Process", _procManager.CurrentProcess));
                    }
                }
            }
            if (bCheckOnly)
            {
                // A check-only call returns true only when a live process has a main window
                // handle.
                return MainWindowHandle != IntPtr.Zero;
            }
            else
            {
                return bStarted;
            }
        }

        /// <summary>
        /// Moves the app window offscreen.
        /// </summary>
        public void MoveAppWindowOffscreen()
        {
            // experienced problems resizing the main window when moving it off screen, so modifying size as well.
            if ((MainWindowHandle != IntPtr.Zero) && Ams.IsHostedApp)
            {
                // -32000 on both axes puts the window off screen. It is also sized to the wide
                // tile dimensions.
                UpdateWindowSizeAndPos(-32000, -32000, AppTileDimensions.WideWidth, AppTileDimensions.WideHeight, 1108u);
            }
        }


        /// <summary>
        /// Updates the size and position of the window.
        /// </summary>
        public void UpdateWindowSizeAndPos(double dleft, double dtop, double dwidth, double dheight, UInt32 flag)
        {
            // The casts truncate toward zero, so 10.9 becomes 10 and -0.5 becomes 0.
            int left = (int)dleft, top = (int)dtop, width = (int)dwidth, height = (int)dheight;
            {
                SetWindowPosAndSize((IntPtr)1, left, top, width, height, flag | 4u);
            }
        }

        /// <summary>
        /// Acquires the process main window handle.
        /// </summary>
        private bool AcquireProcessMainWindowHandle()
        {
            // For a non-hosted app, the process is dropped as soon as its window is seen. The null
            // "Process" event that follows is treated as an exit, ending in NotRunning.
            if (_procManager.GetMainWindowForProcess() != IntPtr.Zero && Ams != null)
            {
                if (Ams.IsHostedApp)
                {
                    if (Ams != null)
                    {
                        MoveAppWindowOffscreen();
                    }
                    FireInfoViewEvent(this, new InfoviewEventHandler("MainWindowHandle", MainWindowHandle));
                }
                else
                {
                    _procManager.ProcessMainWindowHandle = IntPtr.Zero;
                    _procManager.CurrentProcess = null;
                    FireInfoViewEvent(this, new InfoviewEventHandler("Process", _procManager.CurrentProcess));
                }
                // The foreground lock is released on both branches once a window has been found.
                ForegroundLockManager.UnlockForeground(Ams.DisplayName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the window pos and size.
        /// </summary>
        /// <param name="windowHandle">The window handle.</param>
        /// <param name="windowToInsertAfter">The window to insert after.</param>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="windowFlags">The window flags.</param>
        public static void SetWindowPosAndSize(IntPtr windowHandle, IntPtr windowToInsertAfter, int left, int top,
                                               int width, int height, UInt32 windowFlags)
        {
            if (IntPtr.Zero != windowHandle)
            {
                if (!ixvevo.SmartCenter.Win32.Win32.CanWindowRespond(windowHandle))
                {
                    return;
                }
                Win32.Win32.RECT actualRect;
                Win32.Win32.GetWindowRect(windowHandle, out actualRect);


                // The shortcut applies only when a move is requested, per the trace text, and the
                // window is already at the target. It then calls SetWindowPos only if a size is
                // also requested and differs. Otherwise it returns without applying any of the
                // other flags either.
                if ((windowFlags & 2u) == 0)
                {
                    if (traceWin32.TraceInfo)
                    {
                        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Moving"));
                    }
                    if ((actualRect.Left == left) && (actualRect.Top == top))
                    {
                        if (traceWin32.TraceInfo)
                        {
                            Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Window already there!"));
                        }
                        bool needsSizing = false;
                        if ((windowFlags & 1u) == 0)
                        {
                            if (traceWin32.TraceInfo)
                            {
                                Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Sizing"));
                            }
                            if (actualRect.Height != height || actualRect.Width != width)
                            {
                                needsSizing = true;
                            }
                            else if (traceWin32.TraceInfo)
                            {
                                Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Window already right size!"));
                            }
                        }
                        if (!needsSizing)
                        {
                            if (traceWin32.TraceInfo)
                            {
                                Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) No action needed!"));
                            }
                            return;
                        }
                    }
                }

                bool bResult = Win32.Win32.SetWindowPos(windowHandle, windowToInsertAfter, left, top, width, height, windowFlags);
                if (traceWin32.TraceInfo)
                {
                    Trace.WriteLine(
                String.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) handle {0} after {1} left {2} top {3} width {4} height {5} flags {6}",
                windowHandle, windowToInsertAfter, left, top, width, height, windowFlags));
                }

                // A failed SetWindowPos is only traced, and callers are not told.
                if (!bResult)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (traceWin32.TraceWarning)
                    {
                        Trace.WriteLine("SetWindowPos() LastError: " + error);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the size of the window pos and.
        /// </summary>
        /// <param name="windowHandleToInsertAfter">The window handle to insert after.</param>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="windowFlags">The window flags.</param>
        public void SetWindowPosAndSize(IntPtr windowHandleToInsertAfter, int left, int top,
                                        int width, int height, UInt32 windowFlags)
        {
            // Does nothing unless the process is alive and has a main window.
            if (IntPtr.Zero != MainWindowHandle)
            {

                if (traceWin32.TraceInfo)
                {
                    Trace.WriteLine(
                    String.Format("InfoViewBaseControl SetWindowPosAndSize(no handle) Calling other method with MainWindowHandle"));
                }
                SetWindowPosAndSize(MainWindowHandle, windowHandleToInsertAfter, left, top, width, height, windowFlags);
            }
        }


        /// <summary>
        /// Fires the place holder event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="infoviewEventHandler">The <see cref="ixvevo.SmartCenter.InfoviewEventHandler"/> instance containing the event data.</param>
        protected void FireInfoViewEvent(object sender, InfoviewEventHandler infoviewEventHandler)
        {
            if (InfoviewControlEvents != null && InfoviewControlEvents.GetInvocationList().Count() > 0)
            {
                InfoviewControlEvents(this, infoviewEventHandler);
            }
        }

        /// <summary>
        /// Handles the ProcessExitedEvent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ixvevo.SmartCenter.InfoviewEventHandler"/> instance containing the event data.</param>
        void ProcessManager_ProcessExitedEvent(object sender, InfoviewEventHandler e)
        {
            // The handler is unhooked first, then the process is killed. The state is changed only
            // if needed, because every State assignment raises an event.
            _procManager.ProcessExited -= ProcessManager_ProcessExitedEvent;
            FireInfoViewEvent(this, e);
            _procManager.KillCurrentProcess();
            if (_hostedAppInfo.State != HostedAppInfoState.NotRunning)
            {
                _hostedAppInfo.State = HostedAppInfoState.NotRunning;
            }
        }

        /// <summary>
        /// Removes from taskbar.
        /// </summary>
        public void RemoveFromTaskbar()
        {
            if (traceWin32.TraceInfo)
            {
                Trace.WriteLine(String.Format("InfoViewBaseControl RemoveFromTaskbar()"));
            }
            if (_procManager != null)
            {
                // MainWindowHandle may be IntPtr.Zero here if the process has exited.
                WindowStyleManipulation.RemoveFromTaskbar(MainWindowHandle, Ams.DisplayName);
            }
        }

        /// <summary>
        /// Close the application
        /// </summary>
        public void CloseApplication(double waitTimeBeforeKill)
        {
            if (_procManager != null)
            {
                if (this._procManager.CurrentProcess != null && this.Ams.IsHostedApp)
                {
                    // A visible hosted window is moved off screen, marked ForceClosing and sent
                    // WM_CLOSE. PostMessage does not wait, so the forced kill below is still
                    // scheduled.
                    if ((_hostedAppInfo.State == HostedAppInfoState.NewSplash ||
                        _hostedAppInfo.State == HostedAppInfoState.Running ||
                        _hostedAppInfo.State == HostedAppInfoState.OldSplash) && MainWindowHandle != IntPtr.Zero)
                    {
                        if (traceProcessManager.TraceInfo)
                        {
                            Trace.WriteLine(string.Format("Moving hosted app window off screen for close {0}", MainWindowHandle));
                        }
                        MoveAppWindowOffscreen();

                        if (traceProcessManager.TraceInfo)
                        {
                            Trace.WriteLine(string.Format("Posting WM_CLOSE to hosted app window {0}", MainWindowHandle));
                        }
                        _hostedAppInfo.State = HostedAppInfoState.ForceClosing;
                        ixvevo.SmartCenter.Win32.Win32.PostMessage(MainWindowHandle, ixvevo.SmartCenter.Win32.Win32.WM_CLOSE, IntPtr.Zero,
                        IntPtr.Zero);
                        _procManager.ProcessMainWindowHandle = IntPtr.Zero;
                    }
                    if (_procManager != null && _procManager.CurrentProcess != null)
                    {
                        // The pid is captured so the delayed kill acts only if the same process is
                        // still current. A relaunch in between leaves the new process alone.
                        int curProcId = _procManager.CurrentProcess.Id;
                        double waitTime;
                        // After the WM_CLOSE branch the state is ForceClosing, so the program gets
                        // waitTimeBeforeKill to exit on its own. Starting or Running with no
                        // window is killed without waiting.
                        if ((_hostedAppInfo.State == HostedAppInfoState.Starting) || (_hostedAppInfo.State == HostedAppInfoState.Running))
                        {
                            waitTime = 0.0;
                        }
                        else
                        {
                            waitTime = waitTimeBeforeKill;
                        }

                        _hostedAppInfo.State = HostedAppInfoState.ForceClosing;
                        TsUtility.DelayExecute(waitTime, new Action(() =>
                        {
                            try
                            {
                                if (_procManager != null && _procManager.CurrentProcess != null && curProcId == _procManager.CurrentProcess.Id)
                                {
                                    if (traceProcessManager.TraceInfo)
                                    {
                                        Trace.WriteLine(string.Format("Killing process {0}, wait time was {1}", curProcId, waitTime));
                                    }
                                    _procManager.KillCurrentProcess();
                                    _hostedAppInfo.State = HostedAppInfoState.NotRunning;
                                }
                            }
                            catch { }
                        }));


                    }
                    else
                    {
                        // Every path without a hosted, tracked process ends in NotRunning
                        // immediately.
                        _hostedAppInfo.State = HostedAppInfoState.NotRunning;
                    }

                }
                else
                {
                    _hostedAppInfo.State = HostedAppInfoState.NotRunning;
                }
            }
            else
            {
                _hostedAppInfo.State = HostedAppInfoState.NotRunning;
            }
        }

        #region data
        private InfoViewProcessManager _procManager;

        private HostedApplicationInfo _hostedAppInfo;
        private ProcessManagementParameters _processManagementParameters;
        #endregion
    }
}
