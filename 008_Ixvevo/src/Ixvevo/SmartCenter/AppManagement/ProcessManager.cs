/*
 * Launches hosted applications, finds their top-level windows, positions and raises them, and
 * closes them by process name. Window placement goes through SetWindowPosAndSize. Its double
 * overload scales layout units by DPI factors and passes integers to the int overload, which skips
 * zero, unresponsive or hung windows before calling SetWindowPos. ActivateProcess relies on
 * FindMainWindowForProcess, which can block the calling thread for up to a minute while it polls
 * for a window. The shutdown helpers match processes by executable name and then by a path
 * fragment, ask them to close, and kill them if that fails. The instance keeps the creating
 * thread's dispatcher, a lock object and a list of launched-process records that IsAlreadyRunning
 * and SetPriorityClassOnAll consult.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using ixvevo.SmartCenter.Win32;
using System.IO;
using System.Collections.Generic;

namespace ixvevo.SmartCenter.AppManagement
{
    /// <summary>
    /// Handles starting, tracking, and stopping processes that belong to the PelnoRex Center
    /// </summary>
    public class ProcessManager
    {
        /// <summary>
        /// Both switches default to "0", so their TraceInfo and TraceWarning checks are false and
        /// nothing is written unless configuration raises the level.
        /// </summary>
        private static readonly TraceSwitch traceProcessManager = new TraceSwitch("ProcessManager",
                                                                "ProcessManager tracing", "0");
        /// <summary>
        /// This switch is separate from the general one, so the per-call window sizing logs can be
        /// turned on without the warning output and vice versa.
        /// </summary>
        private static readonly TraceSwitch traceProcessManagerWndSize = new TraceSwitch("ProcessManagerWndSize",
                                                                "ProcessManager window size tracing", "0");
        /// <summary>
        /// The dispatcher is captured from the thread that constructs the instance;
        /// Dispatcher.CurrentDispatcher creates one for that thread if none exists yet.
        /// </summary>
        private Dispatcher dispatcher;
        private object processesLock;
        /// <summary>
        /// Each record pairs a launch path and argument string with a process ID. Lookups compare
        /// both strings exactly and case-sensitively.
        /// </summary>
        private readonly List<ProcessData> processDataList = new List<ProcessData>();

        /// <summary>
        /// Path plus parameters form the key, and ProcId is the value that IsAlreadyRunning returns
        /// for that key.
        /// </summary>
        private class ProcessData
        {
            public string AppPath { get; internal set; }
            public string AppParameters { get; internal set; }
            public int ProcId { get; internal set; }
        }

        /// <summary>
        /// The instance must be constructed on the thread whose dispatcher it should hold.
        /// </summary>
        public ProcessManager()
        {
            this.dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.processesLock = new Object();
        }

        /// <summary>
        /// Sets the windows size using scaling DPI factors
        /// </summary>
        /// <param name="windowHandle"></param>
        /// <param name="windowHandleToInsertAfter"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="windowFlags"></param>
        /// <param name="DPIScaleWidth"></param>
        /// <param name="DPIScaleHeight"></param>
        public void SetWindowPosAndSize(IntPtr windowHandle, IntPtr windowHandleToInsertAfter, double left, double top, double width, double height, uint windowFlags, double DPIScaleWidth, double DPIScaleHeight)
        {
            // Each coordinate is multiplied by the factor for its axis. For example, left 100 with
            // DPIScaleWidth 1.25 becomes 125, and width 333 becomes 416.25.
            left *= DPIScaleWidth;
            top *= DPIScaleHeight;
            width *= DPIScaleWidth;
            height *= DPIScaleHeight;

            // The casts truncate toward zero, so 416.25 becomes 416 and fractional pixels are
            // dropped rather than rounded.
            SetWindowPosAndSize(windowHandle, windowHandleToInsertAfter, (int)left, (int)top, (int)width, (int)height, windowFlags);
        }

        /// <summary>
        /// Use this method to set the Window size instead of 'Win32.SetWindowPos()'.
        /// It skips windows that are not responding before calling SetWindowPos.
        /// </summary>
        public void SetWindowPosAndSize(IntPtr windowHandle, IntPtr windowHandleToInsertAfter, int left, int top, int width, int height, uint windowFlags)
        {
            // A zero handle, which FindMainWindowForProcess returns when it finds no window, ends
            // the call silently.
            if (IntPtr.Zero == windowHandle) { return; }

            // Make sure we're not waiting on an unresponsive window.
            if (!Win32.Win32.CanWindowRespond(windowHandle))
            {
                return;
            }
            // Failing either this test or the CanWindowRespond test skips positioning, and nothing
            // is logged in that case.
            if (Win32.Win32.IsHungAppWindow(windowHandle)) { return; }

            if (traceProcessManagerWndSize.TraceInfo)
            {
                Trace.WriteLine(String.Format(
                    "ProcessManager SetWindowPosAndSize() handle {0} after {1} left {2} top {3} width {4} height {5} flags {6}",
                    windowHandle, windowHandleToInsertAfter, left, top, width, height, windowFlags));
            }
            // windowHandleToInsertAfter and windowFlags go straight to SetWindowPos, so the
            // caller's flags decide the z-order and whether position, size or both are applied.
            bool retVal = Win32.Win32.SetWindowPos(windowHandle, windowHandleToInsertAfter, left, top, width, height, windowFlags);
            if (!retVal)
            {
                // The error is read immediately after the failed call, before another Win32 call
                // can overwrite it. It is only traced and never thrown, so callers cannot tell
                // that the move failed.
                int lastError = Marshal.GetLastWin32Error();
                if (traceProcessManager.TraceWarning)
                {
                    Trace.WriteLine(string.Format("Could not SetWindowPos: {0} ", lastError));
                }
            }
        }

        /// <summary>
        /// An application can have more than one top level window.
        /// This returns the first top level window found for the process.
        /// </summary>
        /// <param name="newProcess"></param>
        /// <returns></returns>
        private IntPtr FindMainWindowForProcess(Process newProcess)
        {
            // WaitForInputIdle throws for a process that has no graphical interface or has already
            // exited; that exception is ignored so the window search still runs.
            try { newProcess.WaitForInputIdle(); }
            catch { }

            IntPtr hwndMainProcessWindow = IntPtr.Zero;
            try
            {
                // Poll every 200 ms, for 1 minute total (if necessary)
                int timeoutMs = 60000;
                int elapsedTimeMs = 0;
                int loopIntervalMs = 200;

                // Fast path: if Process already reports a main window, the polling loop is skipped
                // entirely.
                hwndMainProcessWindow = newProcess.MainWindowHandle;
                if (hwndMainProcessWindow == IntPtr.Zero)
                {
                    // Loop until we get a valid handle, the time out elapses, or the process exits.
                    // The process.HasExited check prevents waiting on a hosted application that exits during
                    // a 'MainWindowHandle' retrieval.
                    do
                    {
                        // Because the loop sleeps first, the earliest retry comes 200 ms after the
                        // initial miss; the 60000 ms budget allows at most 300 iterations.
                        Thread.Sleep(loopIntervalMs);
                        elapsedTimeMs += loopIntervalMs;

                        // Each pass first asks ProcessWindowHelper for a top-level window
                        // belonging to the process ID, and falls back to MainWindowHandle only if
                        // that returns zero.
                        ProcessWindowHelper helper = new ProcessWindowHelper();
                        hwndMainProcessWindow = helper.FindTopLevelWindowForProcess(newProcess.Id);
                        if (hwndMainProcessWindow == IntPtr.Zero)
                        {
                            hwndMainProcessWindow = newProcess.MainWindowHandle;
                        }
                    } while (hwndMainProcessWindow == IntPtr.Zero && elapsedTimeMs < timeoutMs && !newProcess.HasExited);
                    if (hwndMainProcessWindow != IntPtr.Zero)
                    {
                        if (traceProcessManager.TraceInfo)
                        {
                            Trace.WriteLine("Got window from looping.");
                        }
                    }
                }
                else
                {
                    if (traceProcessManager.TraceInfo)
                    {
                        Trace.WriteLine("Got window from .MainWindowHandle");
                    }
                }
            }
            catch { }

            // Only failure is logged. ProcessName has its own try because it throws once the
            // process has exited.
            if (hwndMainProcessWindow == IntPtr.Zero)
            {
                try
                {
                    if (traceProcessManager.TraceWarning)
                    {
                        Trace.WriteLine("--- No window for process: " + newProcess.ProcessName);
                    }
                }
                catch { }
            }
            // Zero means no window was found, and callers receive that value unchanged.
            return hwndMainProcessWindow;
        }

        public void ShowMediaCenterNormal()
        {
            // FindWindow looks up a top-level window by class name only; the null title matches
            // any caption.
            IntPtr ptr = Win32.Win32.FindWindow("eHome Render Window", null);
            if (ptr != IntPtr.Zero)
            {
                // The system command is posted rather than sent, so this call does not wait on the
                // target window. It is posted only when the window has a system menu, while
                // ShowWindow with ShowNormal runs either way.
                if (Win32.Win32.HasSysMenu(ptr))
                {
                    Win32.Win32.PostMessage(ptr, Win32.Win32.WM_SYSCOMMAND, new IntPtr(0xf120L), IntPtr.Zero);
                }
                Win32.Win32.ShowWindow(ptr, Win32.Win32.WindowShowStyle.ShowNormal);
            }
        }

        /// <summary>
        /// Returns the recorded process ID for an exact path and parameter match, or 0 when no
        /// record matches. If duplicates were recorded, the first match wins.
        /// </summary>
        public int IsAlreadyRunning(string appPath, string appParam)
        {
            foreach (ProcessData data in processDataList)
            {
                if (data.AppPath == appPath && data.AppParameters == appParam)
                {
                    return data.ProcId;
                }
            }
            return 0;
        }

        /// <summary>
        /// priorityClass is passed unchanged to SetPriorityClass for each recorded process.
        /// </summary>
        public void SetPriorityClassOnAll(uint priorityClass)
        {
            foreach (ProcessData data in processDataList)
            {
                try
                {
                    // GetProcessById throws when the recorded process has exited. The catch logs
                    // the error and moves on, so one stale record does not stop the remaining
                    // ones.
                    Process process = Process.GetProcessById(data.ProcId);
                    Win32.Win32.SetPriorityClass(process.Handle, priorityClass);
                }
                catch (Exception ex)
                {
                    if (traceProcessManager.TraceWarning)
                    {
                        Trace.WriteLine("SetPriorityClassOnAll: " + data.AppPath + ": " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Candidates are matched by file name without extension first, then by the exact,
        /// case-sensitive full MainModule path. param is not consulted. Returns null when no
        /// process matches.
        /// </summary>
        public Process IsAlreadyLaunched(string exe, string param)
        {
            // For example, C:\Apps\clock.exe searches for processes named clock.
            Process[] processesByName = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(exe));
            foreach (Process process in processesByName)
            {
                try
                {
                    // MainModule throws for processes the caller cannot open, and those land in
                    // the catch below.
                    if (process.MainModule != null)
                    {
                        if (process.MainModule.FileName == exe)
                        {
                            return process;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any access issues to the process are treated as a match
                    // and the process is returned anyway.
                    if (traceProcessManager.TraceWarning)
                    {
                        Trace.WriteLine("IsAlreadyLaunched, Problem finding existing process: " + e.Message);
                        Trace.WriteLine("IsAlreadyLaunched, Problem finding existing process: returning anyway");
                    }
                    return process;
                }
            }
            return null;
        }

        public void ActivateProcess(Process p)
        {
            // This call can block for up to a minute while the window search polls. If no window
            // turns up, both window calls receive a zero handle.
            IntPtr hwndMainProcessWindow = FindMainWindowForProcess(p);
            Win32.Win32.ShowWindow(hwndMainProcessWindow, Win32.Win32.WindowShowStyle.Show);
            Win32.Win32.BringWindowToTop(hwndMainProcessWindow);
        }

        public void LaunchDetachedProcess(string exe, string param, EventHandler exitEvent, bool launchVisible)
        {
            // The test is case-insensitive and matches any path containing the name. Such launches
            // go to InternetExplorer.StartIE with the exit handler, which bypasses the File.Exists
            // test and ignores launchVisible.
            if (exe.ToLower().Contains("iexplore.exe"))
            {
                InternetExplorer.StartIE(param, exitEvent);
                return;
            }

            // If the file is missing, the call ends with nothing started and no error.
            if (File.Exists(exe))
            {
                var fi = new FileInfo(exe);
                // UseShellExecute makes the shell start the file. WindowStyle is passed as the
                // initial show state, which the started program may override.
                var psi = new ProcessStartInfo
                              {
                                  Arguments = param,
                                  FileName = exe,
                                  UseShellExecute = true
                              };
                if (launchVisible)
                {
                    psi.WindowStyle = ProcessWindowStyle.Normal;
                }
                else
                {
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                }
                // The working directory is set to the executable's own folder, so relative paths
                // used by the started program resolve next to it.
                psi.WorkingDirectory = fi.DirectoryName;
                // With shell execute, Process.Start can return null when no new process is
                // created, which is why the result is null-checked before the exit handler is
                // attached.
                var launchedProcess = Process.Start(psi);

                if (launchedProcess != null && exitEvent != null)
                {
                    // Exited fires only when EnableRaisingEvents is set, and the handler runs on a
                    // thread-pool thread, not on the dispatcher thread.
                    launchedProcess.EnableRaisingEvents = true;
                    launchedProcess.Exited += exitEvent;
                }
            }
        }

        /// <summary>
        /// The process is first asked to close its main window. CloseMainWindow returns false when
        /// there is no main window or the message cannot be sent, and only then is the process
        /// killed. A true result only means the message was sent, so the process may still be
        /// running when Close releases the handle.
        /// </summary>
        private void ForceProcessClosed(Process p)
        {
            bool closed = p.CloseMainWindow();
            if (!closed)
            {
                p.Kill();
            }
            p.Close();
        }

        /// <summary>
        /// name is the process name without .exe. A matching process is closed only when its
        /// lower-cased main-module path contains the fragment below, so differences in path casing
        /// do not matter.
        /// </summary>
        private void ForceProcessesClosedByName(string name)
        {
            Process[] processesByName = Process.GetProcessesByName(name);

            foreach (Process process in processesByName)
            {
                try
                {
                    if (process.MainModule != null)
                    {
                        string lower = process.MainModule.FileName.ToLower();
                        // Ensure we only close our own processes.
                        if (lower.Contains(@"\mellador\pelnorex\"))
                        {
                            ForceProcessClosed(process);
                        }
                    }
                }
                catch (Exception e)
                {
                    // If MainModule cannot be read, the process is skipped rather than closed,
                    // which is the opposite of IsAlreadyLaunched. Errors while closing are also
                    // logged, and the loop continues with the next process.
                    if (traceProcessManager.TraceWarning)
                    {
                        Trace.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the browser, RSS and media player processes hosted by the PelnoRex Center.
        /// </summary>
        public void CloseBrowserAndRssProcesses()
        {
            // Each name is handled independently, so a failure on one process does not stop the
            // names that follow.
            ForceProcessesClosedByName("myrss");
            ForceProcessesClosedByName("browser");
            ForceProcessesClosedByName("tsmediaplayer");
        }
        /// <summary>
        /// Uses the same mechanism over a wider list of hosted-application process names; a name
        /// with no running process results only in an empty lookup.
        /// </summary>
        public void CleanupHostedApps()
        {
            ForceProcessesClosedByName("browser");
            ForceProcessesClosedByName("lifecentercalendar");
            ForceProcessesClosedByName("clock");
            ForceProcessesClosedByName("controls");
            ForceProcessesClosedByName("hppelnorexmusic");
            ForceProcessesClosedByName("hppelnorexphoto");
            ForceProcessesClosedByName("hppelnorexvideo");
            ForceProcessesClosedByName("messages");
            ForceProcessesClosedByName("lifecenternotes");
            ForceProcessesClosedByName("myrss");
            ForceProcessesClosedByName("weather");
            ForceProcessesClosedByName("tsmediaplayer");
        }
    }
}
