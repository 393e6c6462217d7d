/*
 * Starts hosted applications one at a time on a worker thread that runs RunLoop. Items explicitly
 * passed to AddQueue come first. When that queue is empty, the loop scans the shared setting list
 * for a visible entry that has no window or whose process has exited. When nothing is left to
 * start, the loop blocks until AddQueue or UpdateList signals addEvent, or EndThread signals
 * endEvent. An endEvent signal is the only wait result that ends the loop; CancelLaunching, when
 * set, also breaks it.
 */
using ixvevo.SmartCenter.InfoViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ixvevo.SmartCenter.AppManagement;
using System.Collections;

namespace ixvevo.SmartCenter.AppManagement
{
	public sealed class AppLauncher
	{
		private readonly WaitHandle addEvent;
		private readonly ObservableCollection<AppManagementSetting> amsList;
		private readonly object cancelObj;
		private readonly WaitHandle endEvent;
		private readonly WaitHandle[] waitHandles;
		private bool bStarted;
		private bool cancelLaunching;
		private readonly Queue<AppManagementSetting> _queuedAms;
		private TraceSwitch traceAppLauncher = new TraceSwitch("AppLauncher", "App launch queue tracing", "0");

		internal AppLauncher(ObservableCollection<AppManagementSetting> dataList)
		{
			cancelObj = new object();
			amsList = dataList;
			addEvent = new AutoResetEvent(false);
			endEvent = new AutoResetEvent(false);
			// The order matters: WaitAny returns an index into this array, and RunLoop stops only
			// on index 1, which is endEvent.
			waitHandles = new[] { addEvent, endEvent };
			_queuedAms = new Queue<AppManagementSetting>();
		}

		/// <summary>
		/// Locked because the flag is written by EndThread on one thread and read by RunLoop on
		/// another.
		/// </summary>
		public bool CancelLaunching
		{
			get
			{
				lock (cancelObj)
				{
					return cancelLaunching;
				}
			}
			set
			{
				lock (cancelObj)
				{
					cancelLaunching = value;
				}
			}
		}

		/// <summary>
		/// Takes the explicit queue first. Otherwise it returns the first match in a snapshot of
		/// amsList, or null when there is no list, no SmartCenterApp, or no match.
		/// </summary>
		private AppManagementSetting GetNextData()
		{
			AppManagementSetting ams = null;
			lock (_queuedAms)
			{
				if (_queuedAms.Count > 0)
				{
					ams = _queuedAms.Dequeue();
				}
				else
				{
					if (amsList != null)
					{
						var curApp = System.Windows.Application.Current as SmartCenterApp;
						if (curApp != null)
						{
							// The snapshot is taken under the lock UpdateList holds while it refills the list.
							lock (amsList)
								ams = amsList.ToList().Find(ams1 => Find(curApp, ams1));
						}
					}
				}
			}

			return ams;
		}
		
		/// <summary>
		/// Only entries that are visible and need (re)starting qualify. In the ULTIMATE and CLASSIC
		/// modes every such entry counts; in other modes only entries in the Free section count.
		/// </summary>
		private bool Find(SmartCenterApp curApp, AppManagementSetting ams)
		{
			if (ams.IsVisible)
			{
				if (ams.WindowHandle == IntPtr.Zero || ams.InfoViewControl != null && ams.InfoViewControl.HasProcessExited)
				{
					if (curApp.CurrentOperationMode == SmartCenterApp.OperationMode.ULTIMATE || curApp.CurrentOperationMode == SmartCenterApp.OperationMode.CLASSIC)
					{
						return true;
					}

					if (ams.Section == InfoViewSection.Free)
					{
						return true;
					}
				}
			}
			return false;
		}

		internal void EndThread()
		{
			CancelLaunching = true;
			((AutoResetEvent)endEvent).Set();
		}

		internal void UpdateList(ObservableCollection<AppManagementSetting> list)
		{
			lock (amsList)
			{
				amsList.Clear();

				if (list != null)
				{
					list.ToList().ForEach(amsList.Add);
				}
			}

			// The wake-up is sent only once RunLoop has started.
			if (bStarted)
			{
				((AutoResetEvent)addEvent).Set();
			}
		}

		internal void AddQueue(AppManagementSetting data)
		{
			lock (_queuedAms)
			{
				if (traceAppLauncher.TraceInfo)
				{
					System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("mm:ss:fff") + "\t\tQueueing " + data.DisplayName);
				}

				// An item already waiting is not queued twice.
				if (!_queuedAms.Contains(data))
				{
					_queuedAms.Enqueue(data);
				}

				if (bStarted)
				{
					((AutoResetEvent) addEvent).Set();
				}
			}
		}

		internal void RunLoop()
		{
			try
			{
				AppManagementSetting ams;
				// Any start value other than 1 keeps the loop running until a WaitAny result of 1
				// arrives.
				var num = 0x102;
				bStarted = true;
				do
				{
					if (CancelLaunching)
					{
						break;
					}
					ams = GetNextData();
					// Removing the chosen entry keeps the fallback scan from returning it again on
					// the next pass. The lock is the one UpdateList holds while it refills the list.
					lock (amsList)
						amsList.Remove(ams);

					if (ams != null)
					{
						if (ams.WindowHandle == IntPtr.Zero || ams.InfoViewControl != null && ams.InfoViewControl.HasProcessExited)
						{
							// The attach message is posted only when the start succeeded and a
							// window handle was obtained.
							if (ams.StartApplication() && ams.WindowHandle != IntPtr.Zero)
							{
								AppNotifyMessages.PostAppAttachedMessage(ams.WindowHandle);
							}
						}
					}

					// The loop waits only when no work was found. After handling an item it loops
					// straight back for the next one.
					if (ams == null)
					{
						num = WaitHandle.WaitAny(waitHandles, -1, false);
					}
				} while (num != 1);
			}
			catch
			{
			}
		}
	}
}
