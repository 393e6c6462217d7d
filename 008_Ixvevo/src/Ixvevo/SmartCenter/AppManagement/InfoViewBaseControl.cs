/*
 * Launches an outside program or attaches to a running instance in the active console session,
 * then finds its top-level window so the shell can move it, park it offscreen, drop it from the
 * taskbar, snapshot it with PrintWindow or show it as a DWM thumbnail. The abstract control owns
 * one nested process manager, which holds the Process object and a cached main window handle that
 * both classes read and clear. StartApplication must run first: it creates the manager, launches,
 * and either finds the window at once or polls once a second until it appears. Listeners learn of
 * the window, snapshots and process exit through InfoviewControlEvents, and CloseApplication posts
 * WM_CLOSE and later kills the same process ID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Properties;
using ixvevo.SmartCenter.Win32;
using Microsoft.Win32;
using Point=System.Windows.Point;
using System.Windows.Media;
using System.Linq;
using System.Windows.Threading;
using ixvevo.SmartCenter.Lib.PreferenceManagement;


namespace ixvevo.SmartCenter.AppManagement
{	
	public abstract class InfoViewBaseControl
	{
		/// <summary>
		/// Both switches default to level "0", so their traces appear only when configuration
		/// raises the "ProcessManager" or "Win32" switch level.
		/// </summary>
		private static readonly TraceSwitch traceProcessManager = new TraceSwitch("ProcessManager", "ProcessManager tracing", "0");
		private static readonly TraceSwitch traceWin32 = new TraceSwitch("Win32", "Win32 calls tracing", "0");

		/// <summary>
		/// Last captured snapshot; write it through InfoviewBitmapSource so listeners are notified.
		/// </summary>
		private BitmapSource _infoviewBitmapSource;
		
		//Wrapper for a process that we create -- dont' want to expose .net code but would like to wrap one event and do cleanup
		private InfoViewProcessManager _procManager;

		[DllImport("gdi32.dll", EntryPoint = "BitBlt")]
		private static extern bool BitBlt(nint hdcDst, int xDst, int yDst, int cx, int cy, nint hdcSrc, int xSrc, int ySrc, uint ulRop);

		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		private static extern bool DeleteObject(nint hObject);

		/// <summary>
		/// Must be assigned before StartApplication, CloseApplication or RemoveFromTaskbar, which
		/// dereference it directly.
		/// </summary>
		public AppManagementSetting Ams { get; set; }
		#region Private Process Properties
	
		/// <summary>
		/// Returns the cached handle only while the process is alive; any exception from reading
		/// HasExited is swallowed and yields zero, so callers can treat zero as "no usable window".
		/// </summary>
		public nint MainWindowHandle
		{
			get
			{
				try
				{
					if (_procManager != null && _procManager.CurrentProcess != null && !_procManager.CurrentProcess.HasExited)
					{
						return _procManager.processMainWindowHandle;
					}
				}
				catch
				{
				}
				return IntPtr.Zero;
			}
		}		
        #endregion

		public BitmapSource InfoviewBitmapSource
		{
			get { return _infoviewBitmapSource; }
			set
			{
				_infoviewBitmapSource = value;
				// Raised on every assignment, even when the new image is null or the same one.
				FireInfoViewEvent(this, new InfoviewEventHandler("InfoviewBitmapSource", _infoviewBitmapSource));
			}			
		}

		/// <summary>
		/// Also true before the first launch, when no manager or process exists yet.
		/// </summary>
		public bool HasProcessExited
		{
			get
			{
				return _procManager == null ||
						_procManager.CurrentProcess == null ||
						_procManager.CurrentProcess.HasExited;
			}
		}

        #region Event
		/// <summary>
		/// The only notification channel; the name passed in InfoviewEventHandler
		/// ("MainWindowHandle", "InfoviewBitmapSource", "Process") tells listeners what the payload
		/// is.
		/// </summary>
		public event EventHandler<InfoviewEventHandler> InfoviewControlEvents;
        #endregion
		
		#region Public Methods
        public virtual bool Initialize()
        {
            return true;
        }

        public virtual void Uninitialize()
        {
        }
		
		/// <summary>
        /// Launch the app represented by this infoview asset... t
        /// </summary>
        /// <returns></returns>
        public virtual bool StartApplication()
        {
            // The manager is reused across launches, so state from an earlier run is cleared only
            // by KillCurrentProcess or the exit handler.
            if (_procManager == null)
            {
                _procManager = new InfoViewProcessManager();
            }
			
            if (Ams.IsHostedApp)
            {
				// The lock taken under the display name is released in
				// AcquireProcessMainWindowHandle once a window has been found, or when the
				// process is gone without producing one.
				ForegroundLockManager.LockForeground(Ams.DisplayName);
            }

            // May attach to an existing instance instead of starting a new one, and may already
            // block for the configured wait while it searches for a window.
            _procManager.LaunchProcess(Ams.AppPath, Ams.AppParameters, Ams.AllowAttach);

            if (_procManager.CurrentProcess != null && !_procManager.CurrentProcess.HasExited)
            {
                // Only hosted apps subscribe, so the exit of a non-hosted process raises no event
                // from this control.
                if (Ams.IsHostedApp)
                    _procManager.ProcessExited += ProcessManager_ProcessExitedEvent;

                if (!AcquireProcessMainWindowHandle())
                {
                    if (Ams.IsHostedApp && _procManager.CurrentProcess != null && !_procManager.CurrentProcess.HasExited)
                    {
                        // Each tick disables the timer first, so a slow lookup cannot overlap the
                        // next tick. It re-enables the timer only while the process lives and no
                        // window is found, and disposes it once polling stops. System.Timers
                        // raises Elapsed on a thread-pool thread, so the "MainWindowHandle" event
                        // may arrive off the UI thread.
                        var aTimer = new System.Timers.Timer(1000);
                        aTimer.Elapsed += (sender, e) =>
                                          {
                                              aTimer.Enabled = false;
                                              bool processAlive = _procManager != null && _procManager.CurrentProcess != null && !_procManager.CurrentProcess.HasExited;
                                              if (processAlive && !AcquireProcessMainWindowHandle())
                                              {
                                                  aTimer.Enabled = true;
                                              }
                                              else if (!processAlive)
                                              {
                                                  ForegroundLockManager.UnlockForeground(Ams.DisplayName);
                                              }
                                              if (!(aTimer.Enabled))
                                              {
                                                  aTimer.Dispose();
                                              }
                                          };
                        aTimer.Enabled = true;
                    }
                    else if (Ams.IsHostedApp)
                    {
                        ForegroundLockManager.UnlockForeground(Ams.DisplayName);
                    }
                }
            }
            else if (Ams.IsHostedApp)
            {
                ForegroundLockManager.UnlockForeground(Ams.DisplayName);
            }

            // A process that already ended during launch is reported straight away with a
            // "Process" event.
            if (_procManager.CurrentProcess != null && _procManager.CurrentProcess.HasExited)
            {
                FireInfoViewEvent(this, new InfoviewEventHandler("Process", _procManager.CurrentProcess));
            }
			// True only when the window is known now; a window found later by the timer shows up
			// only through the "MainWindowHandle" event.
			return (MainWindowHandle != IntPtr.Zero);
		}

		/// <summary>
		/// Asks the manager for the window (cached or searched). For hosted apps it releases the
		/// foreground lock, parks the window offscreen and announces the handle. For other apps it
		/// drops both the window and the process reference, so afterwards MainWindowHandle reads
		/// zero, HasProcessExited reads true and StartApplication returns false even though the app
		/// keeps running. Returns true whenever a window was found.
		/// </summary>
		private bool AcquireProcessMainWindowHandle()
		{
		    if (_procManager.GetMainWindowForProcess() != IntPtr.Zero)
			{
				if (Ams.IsHostedApp)
				{
					ForegroundLockManager.UnlockForeground(Ams.DisplayName);
					if (Ams != null)
						Ams.MoveAppWindowOffscreen();
					FireInfoViewEvent(this, new InfoviewEventHandler("MainWindowHandle", MainWindowHandle));
				}
				else
				{
					_procManager.processMainWindowHandle =
						IntPtr.Zero;
					_procManager.CurrentProcess = null;
				}
				return true;
			}
			return false;
		}

		public virtual void CloseApplication()
		{
			// Only hosted apps with a process reference are closed here; other apps are left
			// running.
			if (_procManager != null && _procManager.CurrentProcess != null && Ams.IsHostedApp)
			{
                if (MainWindowHandle != IntPtr.Zero)
				{
                    if (traceProcessManager.TraceInfo)
                        Trace.WriteLine(string.Format("Moving hosted app window off screen for close {0}", Ams.WindowHandle));

					// The window is parked offscreen, then asked to close with a posted WM_CLOSE,
					// which returns without waiting for the app to act.
					Ams.MoveAppWindowOffscreen();

					if (traceProcessManager.TraceInfo)
                        Trace.WriteLine(String.Format("Posting WM_CLOSE to hosted app window {0}", MainWindowHandle));

					Win32.Win32.PostMessage(MainWindowHandle, Win32.Win32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
					// Clearing the cache makes MainWindowHandle read zero from now on, even if the
					// app keeps its window open.
					_procManager.processMainWindowHandle = IntPtr.Zero;
				}

				var curProcess = _procManager.CurrentProcess;
				if(curProcess != null)
				{
					// The ID is captured so that the delayed kill, after CloseTimeBeforeKill, hits
					// only the same process; if a new process was launched in the meantime, its
					// different ID spares it. Exceptions are swallowed because the process may
					// already be gone.
					var curProcId = curProcess.Id;
					Utility.DelayExecute(Settings.Default.CloseTimeBeforeKill,
							() =>
							{
								try
								{							
									if(_procManager != null &&
									   _procManager.CurrentProcess != null &&										
										curProcId == _procManager.CurrentProcess.Id)								
									{								
										_procManager.KillCurrentProcess();								
									}
								}
								catch
								{
									
								}																
							});
				}								
			}
		}
		#endregion

		#region Formerly Static Interop
		/// <summary>
		/// Does nothing for a zero handle or a window that CanWindowRespond rejects. It skips
		/// SetWindowPos when a move is requested and the window is already there. Example: a window
		/// at (0,0) sized 800x600 and a request for (0,0,800,600) with no flags makes no call,
		/// while a request for (0,0,1024,768) does. With DoNotChangePosition set the call is always
		/// made, and a call that only changes z-order at the same place and size is skipped.
		/// </summary>
		public static void SetWindowPosAndSize(nint windowHandle, nint windowToInsertAfter, int left,
												int top,
												int width, int height, uint windowFlags)
		{
			if (IntPtr.Zero != windowHandle)
			{
				if(!Win32.Win32.CanWindowRespond(windowHandle))
				{
					return;
				}
				Win32.Win32.RECT curWindowSize;
				Win32.Win32.GetWindowRect(windowHandle, out curWindowSize);
				if((windowFlags & (uint)Win32.Win32.SetWindowPosFlags.DoNotChangePosition) == 0)
				{
				    if (traceWin32.TraceInfo)
				    {
				        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Moving"));
				    }
					if(curWindowSize.Left == left && curWindowSize.Top == top)
					{
					    if (traceWin32.TraceInfo)
					    {
					        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Window already there!"));
					    }
						bool reposition = false;
						// When DoNotChangeSize is set, size is not compared, so a matching
						// position alone is enough to skip the call.
						if ((windowFlags & (uint) Win32.Win32.SetWindowPosFlags.DoNotChangeSize) == 0)
						{
						    if (traceWin32.TraceInfo)
						    {
						        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Sizing"));
						    }
							if (curWindowSize.Height != height ||
								curWindowSize.Width != width)
							{
								reposition = true;
							}
							else
							{
							    if (traceWin32.TraceInfo)
							    {
							        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) Window already right size!"));
							    }
							}
						}
						if (reposition == false)
						{
						    if (traceWin32.TraceInfo)
						    {
						        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) No action needed!"));
						    }
							return;
						}
					}
				}

				bool success = Win32.Win32.SetWindowPos(windowHandle, windowToInsertAfter, left, top, width, height,
														windowFlags);
			    if (traceWin32.TraceInfo)
			    {
			        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(with handle) handle {0} after {1} left {2} top {3} width {4} height {5} flags {6}", windowHandle, windowToInsertAfter, left, top, width, height, windowFlags));
			    }
			    // A failure is only traced, with the last Win32 error; nothing is thrown or
			    // returned.
			    if (!success)
				{
					int lastError = Marshal.GetLastWin32Error();

					if (traceWin32.TraceWarning)
					{
						Trace.WriteLine("SetWindowPos() LastError: " + lastError);
					}
				}
			}
		}

		/// <summary>
		/// Force the Application window to a specific size and position.
		/// </summary>
		/// <param name="windowHandleToInsertAfter"></param>
		/// <param name="left"></param>
		/// <param name="top"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void SetWindowPosAndSize(nint windowHandleToInsertAfter, int left, int top, int width, int height, uint windowFlags)
		{
			// Applies the static version to this control's own window and does nothing when no
			// live window is known.
			if (IntPtr.Zero != MainWindowHandle)
			{
			    if (traceWin32.TraceInfo)
			    {
			        Trace.WriteLine(string.Format("InfoViewBaseControl SetWindowPosAndSize(no handle) Calling other method with MainWindowHandle"));
			    }
			    SetWindowPosAndSize(MainWindowHandle, windowHandleToInsertAfter, left, top, width, height, windowFlags);
			}
		}

		public void SetPriorityClass(uint priorityClass)
		{
			// Changes the OS priority of the launched process; it is a no-op before a launch or
			// after a kill.
			if (_procManager != null &&
				_procManager.CurrentProcess != null)
				Win32.Win32.SetPriorityClass(_procManager.CurrentProcess.Handle, priorityClass);
		}
		#endregion

		/// <summary>
		/// Always passes this control as sender, ignoring the sender argument. A non-null event
		/// always has at least one handler, so the count test adds nothing to the null test.
		/// </summary>
		protected void FireInfoViewEvent(object sender, InfoviewEventHandler infoviewEventHandler)
		{
			if (InfoviewControlEvents != null && InfoviewControlEvents.GetInvocationList().Count() > 0)
			{
				InfoviewControlEvents(this, infoviewEventHandler);
			}
		}
		
		/// <summary>
		/// Runs from the manager's Exited callback on a thread-pool thread. Unsubscribing first
		/// keeps a reused manager from calling this twice. The kill then closes the Process object
		/// and clears the manager's state.
		/// </summary>
		private void ProcessManager_ProcessExitedEvent(object sender, InfoviewEventHandler e)
		{
            _procManager.ProcessExited -= ProcessManager_ProcessExitedEvent;
            FireInfoViewEvent(this, e);
			_procManager.KillCurrentProcess();
		}

		#region GDI PrintWindow Version
		/// <summary>
		/// Captures only while a live window exists; otherwise it returns the previous snapshot,
		/// which may be stale or null.
		/// </summary>
		public virtual BitmapSource CreateInfoviewBitmapSource()
		{
			if (IntPtr.Zero != MainWindowHandle)
			{
				InfoviewBitmapSource = CaptureWindow(MainWindowHandle);
			}
			return InfoviewBitmapSource;
		}

		/// <summary>
		/// Sizes the bitmap from the full window rectangle, frame included, renders it with
		/// PrintWindow and converts the GDI bitmap into a WPF BitmapSource. Returns null when
		/// PrintWindow fails or anything throws; for example, a zero-width rectangle makes the
		/// Bitmap constructor throw.
		/// </summary>
		public BitmapSource CaptureWindow(nint handle)
		{
			if (traceProcessManager.TraceVerbose)
			{
				Trace.WriteLine("-----> Enter GDIWindowCapture::CaptureWindow");
			}
			try
			{
				BitmapSource bitmapSource;

				Win32.Win32.RECT windowRect;
				Win32.Win32.GetWindowRect(handle, out windowRect);
				var bmp = new System.Drawing.Bitmap(windowRect.Width, windowRect.Height);
				try
				{
					using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
					{
						nint hdcBitmap = g.GetHdc();
						bool succeeded = Win32.Win32.PrintWindow(handle, hdcBitmap, 0);
						// The device context is handed back to GDI+ before the bitmap is read
						// again, which GDI+ requires.
						g.ReleaseHdc(hdcBitmap);

						if (!succeeded)
						{
							return null;
						}

						nint hBitmap = bmp.GetHbitmap();
						try
						{
							bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
								hBitmap, IntPtr.Zero, Int32Rect.Empty,
								BitmapSizeOptions.FromEmptyOptions());
						}
						finally
						{
							DeleteObject(hBitmap);
						}

						g.Dispose();
					}
					bmp.Dispose();
					// Freezing makes the image immutable, so it can be used from threads other
					// than the one that captured it.
					bitmapSource.Freeze();
					return bitmapSource;
				}
				finally
				{
					((IDisposable)bmp).Dispose();
				}
				
			}
			catch
			{
				if (traceProcessManager.TraceInfo)
				{
					Trace.WriteLine("GDIWindowCapture::CaptureWindow : Could not CaptureWindow");
				}
			}
			if (traceProcessManager.TraceVerbose)
			{
				Trace.WriteLine("-----> Leave GDIWindowCapture::CaptureWindow");
			}
			return null;
		}
		#endregion

		/// <summary>
		/// In the base class these hooks do nothing, and IsType2WindowInitialized reports true;
		/// DWMInfoviewControl overrides them with thumbnail behavior.
		/// </summary>
		public virtual void RemoveType2Window()
		{
		}

		public virtual void ShowType2Window(nint destinationWindowHandle, int left, int top, int width, int height, int opacity)
		{
		}

		public virtual bool IsType2WindowInitialized()
		{
			return true;
		}

		public virtual void ShowType2Window(int left, int top, int width, int height, int opacity)
		{
		}

		/// <summary>
		/// The display name is passed only for tracing; the manager works on the current
		/// MainWindowHandle, which may be zero.
		/// </summary>
		public void RemoveFromTaskbar()
		{
			if (traceWin32.TraceInfo)
			{
				Trace.WriteLine(string.Format("InfoViewBaseControl RemoveFromTaskbar()"));
			}
			if (_procManager != null)
			{
				_procManager.RemoveFromTaskbar(MainWindowHandle, Ams.DisplayName);
			}
		}

		/// <summary>
		/// Holds one Process at a time plus its cached top-level window handle. The outer control
		/// reads and resets both fields directly.
		/// </summary>
		public class InfoViewProcessManager
		{
			public Process CurrentProcess { get; internal set; }
			/// <summary>
			/// Filled lazily by GetMainWindowForProcess and reset on exit, kill or close. The
			/// window found in BuildProcessDataAndAdd is returned but not stored here, so the first
			/// GetMainWindowForProcess call searches again.
			/// </summary>
			internal nint processMainWindowHandle = IntPtr.Zero;

			public event EventHandler<InfoviewEventHandler> ProcessExited;

			/// <summary>
			/// Tries in order: the Internet Explorer path, attaching by name, and then a fresh
			/// start. When allowAttach is set, the name lookup replaces any process from the first
			/// step. An attach that finds a window returns early without BuildProcessDataAndAdd, so
			/// no Exited handler is wired for it. An attached process with no window falls through
			/// and gets the handler plus a second window search.
			/// </summary>
			public nint LaunchProcess(string AppPath, string AppParameters, bool allowAttach)
			{
				if (traceProcessManager.TraceInfo)
				{
					Trace.WriteLine("Starting " + AppPath + " " + AppParameters + " (AllowAttach: " + allowAttach + ")");
				}
				if (AppPath.ToLower().Contains("iexplore.exe"))
				{
					CurrentProcess = InternetExplorer.StartIE(AppParameters, null);
				}                

				if (allowAttach)
				{
                    // GetProcessesByName expects the name without path or extension, so
                    // "C:\Apps\viewer.exe" becomes "viewer".
                    string appName = Path.GetFileNameWithoutExtension(AppPath);
					Process heldProcess = CurrentProcess;
					CurrentProcess = FindCurrentUserProcess(appName);
					// The held process gives way to the one found: its exit hook is removed, and a
					// window cached for another process is dropped.
					if (heldProcess != null)
					{
						heldProcess.Exited -= newProcess_Exited;
						if (CurrentProcess == null || CurrentProcess.Id != heldProcess.Id)
							processMainWindowHandle = IntPtr.Zero;
					}
                    
					if (CurrentProcess != null && !CurrentProcess.HasExited)
					{
						 CurrentProcess.EnableRaisingEvents = true;
						 // Notify the attached process. It will have to find its main window again.
						 if (GetMainWindowForProcess() != IntPtr.Zero)
						 {
                            AppNotifyMessages.PostAppAttachedMessage(processMainWindowHandle);
							 return processMainWindowHandle;
						 }
					}
					else
					{
						CurrentProcess = null;
					}
				}

				// A new process starts only when neither earlier step left a live process.
				if (CurrentProcess == null || CurrentProcess.HasExited)
				{
					CurrentProcess = StartApp(AppPath, AppParameters, false);
				}
				if (CurrentProcess != null)
				{
					return BuildProcessDataAndAdd(CurrentProcess);					
				}
				return IntPtr.Zero;
			}

			/// <summary>
			/// Searches only while the cache is zero, and a failed search leaves it zero. So each
			/// call can block again for the full configured wait until a window appears.
			/// </summary>
			public nint GetMainWindowForProcess()
			{
				if (processMainWindowHandle == IntPtr.Zero)
				{
					processMainWindowHandle = FindMainWindowForProcess(CurrentProcess);
				}
				return processMainWindowHandle;
			}

			private nint BuildProcessDataAndAdd(Process newProcess)
			{
				// Subscribing before the window search means an exit during the wait is still
				// reported.
				newProcess.EnableRaisingEvents = true;

				// Removed first, so a process hooked by an earlier launch gets one handler only.
				newProcess.Exited -= newProcess_Exited;
				newProcess.Exited += newProcess_Exited;
				
				nint window = FindMainWindowForProcess(newProcess);

				return window;
			}

			/// <summary>
			/// Expands %VAR% references and uses the executable's folder as working directory. If
			/// FileInfo throws on the path, it returns null, and Process.Start(null) then throws
			/// inside StartApp. UseShellExecute lets the path be anything the shell can open.
			/// </summary>
			private static ProcessStartInfo CreateStartInfo(string application,
															string parameters,
															bool startHidden)
			{
				application = Environment.ExpandEnvironmentVariables(application);

				ProcessStartInfo processStartInfo = new ProcessStartInfo(application, parameters);
				
				try
				{
					FileInfo fileInfo = new FileInfo(application);
					processStartInfo.WorkingDirectory = fileInfo.DirectoryName;
				}
				catch
				{				
					processStartInfo = null;
				}

				if (null != processStartInfo)
				{
					processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
					if (startHidden)
						processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

					processStartInfo.UseShellExecute = true;
				}
				return processStartInfo;
			}

			// performance on this is pretty bad when launching a process
			// that has mulitple instances which you want

			// just add the attachApp boolean as a param to LaunchProcess
			// this appears to be a problem with Process.GetProcessesByName
			private Process FindCurrentUserProcess(string processName)
			{
				// Returns the first instance in the active console session. It matches by session
				// ID, not by user account. Processes whose SessionId cannot be read are skipped,
				// and with several matches the array order decides.
				Process[] processes = Process.GetProcessesByName(processName);

				if (processes.Length > 0)
				{
					// find all processes and compare data.. if there are 
					// multiple instances and we are expecting the app
					// to be a singleton, then it may behave in unexpected ways
					// this should cover the infoview session zero isolation..
					// this is a very useful stop-gap..					
					int sessionId = Win32.Win32.WTSGetActiveConsoleSessionId();
					foreach (Process process in processes)
					{
						try
						{
							if (process.SessionId == sessionId)
							{
								return process;
							}
						}
						catch
						{
						}
					}
				}

				// weren't any processes 
				return null;
			}
			
			/// <summary>
			/// Waits up to 1 s for input idle (the exception for a process with no message loop is
			/// ignored), then reads MainWindowHandle. If that is zero, it polls every 200 ms until
			/// a window is found, the process exits or WindowHandleInitialWaitTime is reached. With
			/// 1000 ms that means five sleeps at 200, 400, 600, 800 and 1000.
			/// </summary>
			private nint FindMainWindowForProcess(Process newProcess)
			{
				try
				{
					if (!newProcess.HasExited)
					{
						newProcess.WaitForInputIdle(1000);
					}
				}
				catch { }
				nint window = IntPtr.Zero;
				try
				{
					int maxWait = Settings.Default.WindowHandleInitialWaitTime;
					int waitSoFar = 0;
					const int sleepIntervalMs = 200;
					window = newProcess.MainWindowHandle;
					if(window == IntPtr.Zero)					
					{
						do
						{							
							Thread.Sleep(sleepIntervalMs);
							waitSoFar += sleepIntervalMs;														
							var processWindowHelper = new ProcessWindowHelper();							
							// A fresh helper each pass asks for any top-level window of the
							// process ID; MainWindowHandle is only the fallback.
							window = processWindowHelper.FindTopLevelWindowForProcess(newProcess.Id);														
							if(window == IntPtr.Zero)
							{								
								window = newProcess.MainWindowHandle;							
							}
						} while (window == IntPtr.Zero && waitSoFar < maxWait && !newProcess.HasExited);
						if (window != IntPtr.Zero && traceProcessManager.TraceInfo)
						{
							Trace.WriteLine("Got window from looping.");
						}
						if(window == IntPtr.Zero)
						{
							// StartTime is measured from process start, so an attached
							// long-running process that shows no window is also killed here once
							// it is older than ProcessLaunchKillTimeout.
							if((DateTime.Now - newProcess.StartTime).TotalMilliseconds >
								Settings.Default.ProcessLaunchKillTimeout)
							{
								Trace.WriteLine(string.Format("{0} process is terminated since it didn't produce a window within {1} milliseconds.", newProcess.ProcessName, Settings.Default.ProcessLaunchKillTimeout));
								newProcess.Kill();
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
				catch
				{
				}
				// Reading ProcessName can throw after exit, so the warning trace is guarded; zero
				// is returned either way.
				if (window == IntPtr.Zero)
				{
					try
					{
						if (traceProcessManager.TraceWarning)
						{
							Trace.WriteLine("--- No window for process: " + newProcess.ProcessName);
						}
					}
					catch
					{
					}
				}
				return window;                
			}

			/// <summary>
			/// Called by Process on a thread-pool thread. It unsubscribes, clears only the cached
			/// window and forwards the Process; CurrentProcess stays set until KillCurrentProcess
			/// runs.
			/// </summary>
			private void newProcess_Exited(object sender, EventArgs e)
			{
				try
				{
					var process = sender as Process;
					if (process != null)
					{
						process.Exited -= newProcess_Exited;

						processMainWindowHandle = IntPtr.Zero;
						if (ProcessExited != null)
						{
							ProcessExited(this, new InfoviewEventHandler("Process", process));
						}
					}
				}
				catch
				{
				}
			}

			public void RemoveFromTaskbar(nint mainWindowHandle, string comment)
			{
                WindowStyleManipulation.RemoveFromTaskbar(mainWindowHandle, comment);
			}
			
			/// <summary>
			/// Sets CurrentProcess itself as well as returning it. With shell execute,
			/// Process.Start can return null when no new process is created, and any exception also
			/// yields null.
			/// </summary>
			private Process StartApp(string appString, string parameters, bool startHidden)
			{
				ProcessStartInfo processStartInfo = CreateStartInfo(appString, parameters, startHidden);

				try
				{
					CurrentProcess = Process.Start(processStartInfo);
					return CurrentProcess;
				}
				catch
				{
					return null;
				}
			}

			/// <summary>
			/// Kill is not awaited; Close releases the Process object's resources. Clearing both
			/// fields afterwards makes the control report an exited process and no window.
			/// </summary>
			public void KillCurrentProcess ()
			{
				if (CurrentProcess != null)
				{				
					if (!CurrentProcess.HasExited)
					{
						if (traceProcessManager.TraceError)
						{
							Trace.WriteLine("Killing process with ID: " + CurrentProcess.Id);
						}
						CurrentProcess.Kill();
					}
					CurrentProcess.Close();
				}
				CurrentProcess = null;
				processMainWindowHandle = IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// This class control Infoview applications that require a DWM Thumbnail.
	/// </summary>
	public class DWMInfoviewControl : InfoViewBaseControl
	{
		private DwmInfoViewThumb _dwmThumbView;

		public override bool StartApplication()
		{
			// The base result is ignored; success here means a live window exists and the running
			// WPF application is a SmartCenterApp. The thumbnail helper is created once and
			// reused.
			base.StartApplication();
			if (_dwmThumbView == null)
			{
				_dwmThumbView = new DwmInfoViewThumb();
			}
			SmartCenterApp app = System.Windows.Application.Current as SmartCenterApp;
			if (MainWindowHandle != IntPtr.Zero
				&& app != null)
			{
				return true;
			}
			return false;
		}

		public override void CloseApplication()
		{
			// The thumbnail is torn down before the base class posts WM_CLOSE to its source
			// window.
			RemoveType2Window();
			base.CloseApplication();
		}

		public override void RemoveType2Window()
		{
			if (_dwmThumbView != null)
			{
				_dwmThumbView.RemoveDWMWindow();
			}
		}

		public override void Uninitialize()
		{
			RemoveType2Window();
			base.Uninitialize();
		}

		/// <summary>
		/// Sets up the thumbnail only the first time, when a window, the helper and a destination
		/// all exist; later calls do nothing, and the other overload moves or resizes it.
		/// </summary>
		public override void ShowType2Window(nint destinationWindowHandle, int left, int top, int width, int height, int opacity)
		{
			if (MainWindowHandle != IntPtr.Zero &&
				_dwmThumbView != null && !_dwmThumbView.IsInitalized &&
				destinationWindowHandle != IntPtr.Zero)
			{
				_dwmThumbView.Initialize(destinationWindowHandle, MainWindowHandle);
				_dwmThumbView.ShowDWMWindow(left, top, width, height, false, opacity);
			}
		}

		public override bool IsType2WindowInitialized()
		{
			return (_dwmThumbView != null && _dwmThumbView.IsInitalized);
		}

		public override void ShowType2Window(int left, int top, int width, int height, int opacity)
		{
			// Calls ShowDWMWindow without checking IsInitalized, so callers should use the
			// overload with a destination handle first.
			if (_dwmThumbView != null)
			{
				_dwmThumbView.ShowDWMWindow(left, top, width, height, false, opacity);
			}
		}        
	}

	/// <summary>
	/// Adds no behavior; launching, capture and closing come unchanged from the base class.
	/// </summary>
	public class ShortCutInfoviewControl : InfoViewBaseControl
	{		
	}

	public class FreeInfoviewControl : InfoViewBaseControl
	{		
	}
}
