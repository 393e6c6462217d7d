/*
 * Drives a separate effects window that animates changes between views for one attached
 * application setting. Attach stores the setting, starts its application after a short delay and
 * registers the effect message once. DoTransition then finds the effect window by title or class,
 * raises it for starting transitions, and posts the transition type after a delay. lastTime and
 * lastTrans carry the previous call's timing into the next, and UnInit closes the hosted window.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Win32;
using System.Runtime.InteropServices;

namespace ixvevo.SmartCenter
{
    public class PixelShaderAppControl
    {
        public AppManagementSetting appManagementSetting;
        private DateTime lastTime;
        private TransTypes lastTrans;
        /// <summary>
        /// Stays zero until Attach registers it; DoTransition posts this number to the effect
        /// window.
        /// </summary>
        private uint registeredFXMessage;

        #region LParam

        /// <summary>
        /// The low word keeps only LoWord's low 16 bits and HiWord is shifted above it, so
        /// MakeLParam(500, 100) gives (100 &lt;&lt; 16) | 500 = 6554100.
        /// </summary>
        private static IntPtr MakeLParam(int LoWord, int HiWord)
        {
            return (IntPtr)((HiWord << 16) | (LoWord & 0xffff));
        }

        #endregion

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RegisterWindowMessage(string lpString);

        #region UnInit

        internal void UnInit()
        {
            if (appManagementSetting != null && appManagementSetting.WindowHandle != IntPtr.Zero)
            {
                // Posts 0x10 (WM_CLOSE) to the hosted window; nothing is sent while no handle is
                // known.
                Win32.Win32.PostMessage(appManagementSetting.WindowHandle, 0x10, IntPtr.Zero, IntPtr.Zero);
            }
        }

        #endregion

        #region DoTransition

        public void DoTransition(TransTypes trType)
        {
            double gap = 1;
            // A setting with no window yet has its application started after a delay, and this
            // call then takes the else branch below, which calls Attach.
            if (appManagementSetting != null && appManagementSetting.WindowHandle == IntPtr.Zero)
            {
                Utility.DelayExecute(1, delegate
                {
                    appManagementSetting.AllowAttach = true;
                    appManagementSetting.StartApplication();
                });
            }

            IntPtr hWndInsertAfter = Win32.Win32.FindWindow(null, "BBE950E9-B82C-4882-B4A6-DEB016363D37");
            if (hWndInsertAfter == IntPtr.Zero)
            {
                hWndInsertAfter = Win32.Win32.FindWindow("BBE950E9-B82C-4882-B4A6-DEB016363D37", null);
            }

            if (appManagementSetting != null &&
                appManagementSetting.WindowHandle != IntPtr.Zero &&
                hWndInsertAfter != IntPtr.Zero)
            {
                // Starting transitions record the time and make the effect window topmost. Here
                // new IntPtr(-1) is HWND_TOPMOST, and flags 3 keep its position and size.
                if (trType != TransTypes.End && trType != TransTypes.FadeOnly)
                {
                    lastTime = DateTime.Now;
                    Trace.WriteLine(string.Format("PixelShaderAppControl DoTransition() SetWindowPos handle {0} after {1} left {2} top {3} width {4} height {5} flags {6}",
                        hWndInsertAfter, new IntPtr(-1), 0, 0, 0, 0, 3u));
                    Win32.Win32.SetWindowPos(hWndInsertAfter, new IntPtr(-1), 0, 0, 0, 0, 0x0003);
                }
                else
                {
                    // An End or FadeOnly after ToLargeView waits 1500 minus the total milliseconds
                    // elapsed since lastTime. For example, 400 gives a delay of 1100; in every
                    // other case the delay stays 1.
                    if (lastTrans == TransTypes.ToLargeView)
                    {
                        gap = DateTime.Now.Subtract(lastTime).TotalMilliseconds;
                        if (gap < 1500)
                        {
                            gap = 1500 - gap;
                        }
                        else
                        {
                            gap = 1;
                        }
                    }
                }

                lastTrans = trType;
                if (appManagementSetting.InfoViewControl.HasProcessExited)
                {
                    Attach(appManagementSetting);
                }

                // wParam carries the numeric TransTypes value and lParam the packed pair; a failed
                // post is only traced.
                Utility.DelayExecute(gap, delegate
                {
                    Trace.WriteLine(DateTime.Now.ToString("hh:mm:ss:fff") + " " + MethodBase.GetCurrentMethod().ReflectedType.FullName + "." +
                        MethodBase.GetCurrentMethod().Name + " " + trType);
                    if (!Win32.Win32.PostMessage(hWndInsertAfter, registeredFXMessage, new IntPtr((int)trType), MakeLParam(500, 100)))
                    {
                        Trace.WriteLine("Transition PostMessage failed");
                    }
                });
            }
            else
            {
                Attach(appManagementSetting);
            }
        }

        #endregion

        #region Attach

        public void Attach(AppManagementSetting ams)
        {
            // A null setting leaves the stored setting and the message number unchanged.
            if (ams == null) return;
            appManagementSetting = ams;
            Utility.DelayExecute(1, delegate
            {
                appManagementSetting.AllowAttach = true;
                appManagementSetting.StartApplication();
            });
            // RegisterWindowMessage returns 0 on failure, so a failed registration is tried again
            // on the next Attach.
            if (registeredFXMessage == 0)
            {
                registeredFXMessage = RegisterWindowMessage("{BBE950E9-B82C-4882-B4A6-DEB016363D37}");
            }
        }

        #endregion
    }
}
