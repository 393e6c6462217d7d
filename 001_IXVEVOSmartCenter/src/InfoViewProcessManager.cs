using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ixvevo.PelnoRex.SmartletShared;

namespace ixvevo.SmartCenter
{

    /// <summary>
    /// Holds at most one helper process at a time, either attached or started here, and caches its
    /// main window handle until the process exits, is killed or gives way to another.
    /// </summary>
    public class InfoViewProcessManager
    {
        private Process _currentProcess;
        private IntPtr _processMainWindowHandle = IntPtr.Zero;
        public static readonly TraceSwitch traceProcessManager = new TraceSwitch("ProcessManager", "ProcessManager tracing");
        private static readonly TraceSwitch traceWin32 = new TraceSwitch("Win32", "Win32 calls tracing");

        /// <summary>
        /// ProcessManagementParameters contains the settings for tweaking process management
        /// </summary>
        private ProcessManagementParameters _procMgmtParams;

        public IntPtr ProcessMainWindowHandle
        {
            get
            {
                return _processMainWindowHandle;
            }
            set
            {
                _processMainWindowHandle = value;
            }
        }

        public Process CurrentProcess
        {
            get { return _currentProcess; }
            internal set
            {
                _currentProcess = value;
            }
        }


        /// <summary>
        /// Raised from Process.Exited, which runs on a thread-pool thread because no
        /// SynchronizingObject is set, so handlers must marshal to the UI thread themselves.
        /// </summary>
        public event EventHandler<InfoviewEventHandler> ProcessExited;

        public InfoViewProcessManager(ProcessManagementParameters procMgmtParams)
        {
            _procMgmtParams = procMgmtParams;
        }

        /// <summary>
        /// LaunchProcess() - Starts the .exe file passed as arg, using args.
        /// </summary>
        /// <param name="AppPath">Filename of the .exe on disk</param>
        /// <param name="AppParameters">Parameters passed to the .exe</param>
        /// <param name="allowAttach">If true, attaches to an already running instance of the app</param>
        /// <param name="checkOnly">If true, doesn't start the app, just processes the passed parameters</param>
        /// <param name="startHidden"> To start the App hidden from a foreground screen</param>
        /// <returns>true if a new process was started, false if no new process was started</returns>
        public bool LaunchProcess(string AppPath, string AppParameters, bool allowAttach, bool checkOnly, bool startHidden)
        {
            // Stays false when attaching or when checkOnly blocks a start, so the return value
            // only signals a fresh launch.
            bool bNewProcessCreated = false;

            if (traceProcessManager.TraceInfo)
                Trace.WriteLine(string.Format("Starting {0} {1} (allowAttach: {2}, checkOnly {3})", AppPath, AppParameters, allowAttach, checkOnly));

            if (allowAttach)
            {
                // See if the AppPath we're given is already running, only if allowed
                var processName = Path.GetFileNameWithoutExtension(AppPath);
                var heldProcess = _currentProcess;
                // Only an instance in the active console session is accepted, so copies run by
                // other logged-on users are never attached.
                _currentProcess = FindCurrentUserProcess(processName);
                // The held process gives way to the one found: its exit hook is removed, and a
                // window cached for another process is dropped.
                if (heldProcess != null)
                {
                    heldProcess.Exited -= newProcess_Exited;
                    if (_currentProcess == null || _currentProcess.Id != heldProcess.Id)
                        _processMainWindowHandle = IntPtr.Zero;
                }

                if (_currentProcess != null && !_currentProcess.HasExited())
                {
                    _currentProcess.EnableRaisingEvents = true;//sets event handling and Exited property correctly
                    // This lookup can block for up to a second of WaitForInputIdle plus the handle
                    // wait time, and it may kill a process that never shows a window.
                    if (GetMainWindowForProcess() != IntPtr.Zero)
                        AppNotifyMessages.PostAppAttachedMessage(_processMainWindowHandle);
                }
                else
                    _currentProcess = null;
            }

            // Also catches an attached process that exited or was killed during the window lookup
            // above.
            if (_currentProcess == null || _currentProcess.HasExited())    // Process didn't already exist, or it does but we shouldn't attach
            {
                if (!checkOnly)
                {
                    bNewProcessCreated = true;
                    _currentProcess = StartApp(AppPath, AppParameters, startHidden);
                }
            }

            // StartApp returns null when the start info can't be built or Process.Start throws,
            // and shell-started launches can also yield null.
            if (_currentProcess != null && !_currentProcess.HasExited())//bail out if for some reason we couldn't start
                AddExitHandlerAndReturnMainWindowHandle(_currentProcess);

            return bNewProcessCreated;
        }

        /// <summary>
        /// A found handle is returned without being checked again. A zero result isn't kept, so
        /// every call on a windowless process repeats the full, slow search.
        /// </summary>
        public IntPtr GetMainWindowForProcess()
        {
            if (_processMainWindowHandle == IntPtr.Zero)
            {
                _processMainWindowHandle = FindMainWindowForProcess(_currentProcess);
            }
            return _processMainWindowHandle;
        }

        /// <summary>
        /// AddExitHandlerAndReturnMainWindowHandle() - Hooks the Exited event of the process and looks up its main window
        /// </summary>
        /// <param name="newProcess">Process to watch</param>
        /// <returns>Main window handle of the process, or IntPtr.Zero if none was found</returns>
        private IntPtr AddExitHandlerAndReturnMainWindowHandle(Process newProcess)
        {
            newProcess.EnableRaisingEvents = true;
            // Removed first, so a process hooked by an earlier launch gets one handler only.
            newProcess.Exited -= newProcess_Exited;
            newProcess.Exited += newProcess_Exited;
            return GetMainWindowForProcess();
        }



        /// <summary>
        /// Returns null when the expanded path can't be turned into a FileInfo, for example when it
        /// is empty or malformed. StartApp then ends up returning null.
        /// </summary>
        private static ProcessStartInfo CreateStartInfo(string application, string parameters, bool startHidden)
        {
            //Replace any environment variables with values, including {SmartAppsPath}
            application = Environment.ExpandEnvironmentVariables(application);

            var psi = new ProcessStartInfo(application, parameters);

            try
            {
                FileInfo startApp = new FileInfo(application);
                psi.WorkingDirectory = startApp.DirectoryName;
            }
            catch
            {
                psi = null;
            }

            if (psi != null)
            {
                psi.WindowStyle = ProcessWindowStyle.Normal;
                if (startHidden)
                    psi.WindowStyle = ProcessWindowStyle.Hidden;

                psi.UseShellExecute = true;
            }
            return psi;
        }

        /// <summary>
        /// FindCurrentUserProcess() - Find the interactive user instance of a process, multiple instances can exist, but only one is running on the active desktop
        /// </summary>
        /// <param name="processName">Process to look for</param>
        /// <returns>First process whose SessionId matches the current console session</returns> 
        private Process FindCurrentUserProcess(string processName)
        {
            // GetProcessesByName expects the name without ".exe", which is why the caller strips
            // the extension.
            var possibleProcesses = Process.GetProcessesByName(processName);

            if (possibleProcesses.Length > 0)
            {
                int currentConsoleSessionId = Win32.Win32.WTSGetActiveConsoleSessionId();
                foreach (var processInstance in possibleProcesses)
                {
                    try
                    {
                        // Reading SessionId can throw for an instance that has just exited or
                        // can't be opened. Such instances are skipped rather than stopping the
                        // search.
                        if (processInstance.SessionId == currentConsoleSessionId)
                            return processInstance;
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Polls every 200 ms until a handle appears, WindowHandleInitialWaitTime runs out, or the
        /// process exits. With a wait time of 1000 the loop runs five times (200, 400 … 1000). With
        /// 0 or less it still runs once because it is a do-while.
        /// </summary>
        private IntPtr FindMainWindowForProcess(Process newProcess)
        {
            try
            {
                //Lets give the app a small amount of time to pop up, added since some apps didn't have window handles when we tried to process them
                if (!newProcess.HasExited())
                {
                    // WaitForInputIdle throws for processes without a message loop. That, or an
                    // early exit, is swallowed and the search goes on.
                    newProcess.WaitForInputIdle(1000);
                }
            }
            catch
            {
                //probably means the process has died already...
            }

            var windowHandle = IntPtr.Zero;
            try
            {
                var handleWaitTime = _procMgmtParams.WindowHandleInitialWaitTime;
                var waitedTime = 0;
                const int focusingLoopWait = 200; // 200ms seems like a reasonable wait time for the sake of resources

                windowHandle = newProcess.MainWindowHandle;

                if (windowHandle == IntPtr.Zero)
                {
                    //If it is still zero, we need to find out what its deal is
                    //It's possible that the .MainWindowHandle is still not ready (some apps take a while to focus)
                    //So we implement a loop until app is focused and MainWindowHandle is captured
                    do
                    {
                        if (traceProcessManager.TraceInfo)
                            Trace.WriteLine(String.Format("Waiting for window handle in loop. Process {0}", newProcess.ProcessName));

                        Thread.Sleep(focusingLoopWait); //  Sleep 200ms per cycle
                        waitedTime += focusingLoopWait;

                        // Walks every top-level window on the desktop and accepts only a visible
                        // one owned by this process id, so it costs far more than
                        // MainWindowHandle.
                        var expensiveCheck = new ProcessWindowHelper();
                        windowHandle = expensiveCheck.FindTopLevelWindowForProcess(newProcess.Id);

                        if (windowHandle == IntPtr.Zero)
                            windowHandle = newProcess.MainWindowHandle; //now check it
                    }
                        while (windowHandle == IntPtr.Zero && waitedTime < handleWaitTime && !newProcess.HasExited());

                    //We have same code twice here on purpose
                    if (windowHandle != IntPtr.Zero && traceProcessManager.TraceInfo)
                        Trace.WriteLine("Got window from looping.");

                    if (windowHandle == IntPtr.Zero)
                    {
                        // The age is measured from the process start time, not from the time
                        // waited here. An attached process already older than
                        // ProcessLaunchKillTimeout is therefore killed after one failed search. If
                        // StartTime or Kill throws, the catch below leaves the handle zero.
                        if ((DateTime.Now - newProcess.StartTime).TotalMilliseconds > _procMgmtParams.ProcessLaunchKillTimeout && !(newProcess.HasExited))
                        {
                            if (traceProcessManager.TraceInfo)
                                Trace.WriteLine(String.Format("{0} process is terminated since it didn't produce a window within {1} milliseconds.", newProcess.ProcessName, _procMgmtParams.ProcessLaunchKillTimeout));

                            newProcess.Kill();
                        }
                    }
                }
                else
                {
                    if (traceProcessManager.TraceInfo)
                        Trace.WriteLine("Got window from .MainWindowHandle");
                }
            }
            catch { }

            if (windowHandle == IntPtr.Zero)
            {
                try
                {
                    if (traceProcessManager.TraceWarning)
                        Trace.WriteLine("--- No window for process: " + newProcess.ProcessName);
                }
                catch { }
            }

            return windowHandle;
        }

        /// <summary>
        /// Unhooks itself and clears the cached handle so the next GetMainWindowForProcess searches
        /// again. _currentProcess is left as is.
        /// </summary>
        private void newProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                var process = sender as Process;
                if (process != null)
                {
                    process.Exited -= newProcess_Exited;

                    _processMainWindowHandle = IntPtr.Zero;

                    if (ProcessExited != null)
                        ProcessExited(this, new InfoviewEventHandler("Process", process));
                }
            }
            catch
            {
            }
        }

        private Process StartApp(string appString, string parameters, bool startHidden)
        {
            var psi = CreateStartInfo(appString, parameters, startHidden);

            try
            {
                _currentProcess = Process.Start(psi);
                return _currentProcess;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Kill is skipped for a process already gone, but Close runs either way. Afterwards
        /// neither a process nor a handle is held, so LaunchProcess starts or attaches from
        /// scratch.
        /// </summary>
        public void KillCurrentProcess()
        {
            if (_currentProcess != null)
            {
                if (!_currentProcess.HasExited())
                {
                    if (traceProcessManager.TraceError)
                        Trace.WriteLine(String.Format("Killing process with ID: {0}", _currentProcess.Id));
                    _currentProcess.Kill();
                }

                _currentProcess.Close();
            }
            _currentProcess = null;
            _processMainWindowHandle = IntPtr.Zero;
        }

        /// <summary>
        /// WM_CLOSE is only posted, so the method returns at once. When the delay ends, whatever
        /// process is then held is killed if still alive. With no cached window there is nothing to
        /// close, so the kill is immediate.
        /// </summary>
        public void TryCloseProcessWindowButKillAfterWaitTime(double waitTime)
        {

            if (_processMainWindowHandle == IntPtr.Zero)
            {
                KillCurrentProcess();
                return;
            }

            Win32.Win32.PostMessage(_processMainWindowHandle, Win32.Win32.WM_CLOSE, IntPtr.Zero,
                                    IntPtr.Zero);

            double sentWaitTime = waitTime;
            TsUtility.DelayExecute(sentWaitTime, () =>
                {
                    try
                    {
                        if (_currentProcess != null)
                        {
                            if (traceProcessManager.TraceInfo)
                                Trace.WriteLine(String.Format("Killing process {0}, wait time was {1}", _currentProcess.Id, waitTime));
                            KillCurrentProcess();
                        }
                    }
                    catch
                    {
                    }
                });
        }

        private int GetParentProcess(int Id)
        {
            return ParentProc.FindParentProcess(Id).Id;
        }
    }

    public static class ProcessExtensionMethods
    {
        /// <summary>
        /// HasExited() - Exposes the Process.HasExited property in a safe way, so we don't get an exception when the process is gone
        /// </summary>
        /// <param name="processObject">Extends a Process object</param>
        /// <returns>True if process is "dead or dying"</returns>
        public static bool HasExited(this Process processObject)
        {
            var toReturn = true;
            try
            {
                toReturn = processObject.HasExited;
            }
            catch
            {
            }
            return toReturn;
        }


        /// <summary>
        /// Works like HasExited, but a live process whose child is named dw20 is killed here and
        /// reported as exited.
        /// </summary>
        public static bool HasExitedOrWatsonError(this Process processObject)
        {
            if (InfoViewProcessManager.traceProcessManager.TraceInfo)
                Trace.WriteLine("Process extension method HasExitedOrWatsonError()");

            var toReturn = true;

            try
            {
                toReturn = processObject.HasExited;
            }
            catch
            {
            }

            if (!toReturn)
            {
                if (InfoViewProcessManager.traceProcessManager.TraceInfo)
                    Trace.WriteLine("Expensive check on: " + processObject.ProcessName);
                int childPid = 0;
                // Only the single child id handed back by HasChildProcesses is examined.
                if (ParentProc.HasChildProcesses(processObject.Id, out childPid))
                {
                    var pObj = Process.GetProcessById(childPid);
                    if (pObj.ProcessName == "dw20")
                    {
                        //This process is being killed by Watson, stop monitoring or we will throw a .HasCrashed() exception in Smart Center
                        toReturn = true;
                        if (InfoViewProcessManager.traceProcessManager.TraceInfo)
                            Trace.WriteLine("Process has crashed: " + processObject.ProcessName);
                        processObject.Kill();
                    }

                    // Confirmed that the process's parent does have children.
                }
            }
            return toReturn;
        }
    }
}
