using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;

namespace ixvevo.SmartCenter
{
    public class InternetExplorerHelper
    {
        
        /// <summary>
        /// deifines the information about the process. Description is available at MSDN website
        /// </summary>
        /// <remarks>
        /// The Information about this function is available at the MSDN site
        /// </remarks>
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }
        
        /// <summary>
        /// stands for no timeout. Used with Process.WaitForExit()
        /// </summary>
        public static uint INFINITE = 0xFFFFFFFF;


        /// <summary>
        /// this method starts Internet Explorer with the URL provided
        /// </summary>
        /// <remarks>
        /// An empty Url starts IE without a page.
        /// exitEvent is the delegate to execute when IE exit is detected. This event handler is being called by other thread.
        /// </remarks>
        /// <param name="Url">URL to be loaded in IE</param>
        /// <param name="exitEvent">an event handler to be executed when IE exists</param>
        /// <returns>returns the process object for IE</returns>
        public static Process StartIE(string Url, EventHandler exitEvent)
        {
            PROCESS_INFORMATION procInfo = new PROCESS_INFORMATION();
            // A null Url throws here, so callers must pass an empty string, never null, to start
            // the browser without a page.
            if (Url.Length == 0)
            {
                // Null reaches IELaunchURL as a null pointer, which the empty-string branch relies
                // on to open no page.
                Url = null;
            }
            else
            {
                // Only well-formed http or https URLs are rebuilt; anything else is passed through
                // unchanged.
                Url = CheckUrl(Url);      // Function to check if this is a valid http or https URL
            }
            try
            {
                // The HRESULT is ignored; a failed launch leaves dwProcessId at zero, which would
                // name the idle process, so it returns null.
                IELaunchURL(Url, out procInfo, IntPtr.Zero);
                if (procInfo.dwProcessId == 0)
                    return null;
                // The process is looked up by id only; the native handles in procInfo are closed
                // in the finally block.
                Process p = Process.GetProcessById(procInfo.dwProcessId);
                if (exitEvent != null)
                {
                    // Exited is raised only when EnableRaisingEvents is set, and it fires on a
                    // thread-pool thread, so handlers must marshal to the UI thread themselves.
                    p.EnableRaisingEvents = true;
                    p.Exited += new EventHandler(exitEvent);
                }
                return p;
            }
            catch
            {
                // Every failure, including a browser that exits before the id lookup, is reported
                // only as null.
                return null;
            }
            finally
            {
                if (procInfo.hProcess != IntPtr.Zero) CloseHandle(procInfo.hProcess);
                if (procInfo.hThread != IntPtr.Zero) CloseHandle(procInfo.hThread);
            }

        }

        /// <summary>
        /// stripts the url of any extra data
        /// </summary>
        /// <param name="s">URL to be striped</param>
        /// <returns>striped URL string</returns>
        private static string CheckUrl(string s)
        {
            if (System.Uri.IsWellFormedUriString(s, System.UriKind.RelativeOrAbsolute))
            {
                UriBuilder uriBuilder = null;
                try
                {
                    uriBuilder = new UriBuilder(s);
                }
                catch
                {
                    // the URI is not a HTTP or HTTPS web URL.
                    // for example it may be a custom URI that our registry
                    // will configure Internet Explorer to support
                    return s;
                }

                // StartsWith on the scheme means "http" also matches "https", so the second test
                // never changes the outcome.
                if (!(uriBuilder.Scheme.StartsWith(Uri.UriSchemeHttp) || uriBuilder.Scheme.StartsWith(Uri.UriSchemeHttps)))
                {
                    return s;
                }
                // AbsoluteUri normalizes the URL, for example adding the trailing slash to a bare
                // host and escaping spaces.
                return uriBuilder.Uri.AbsoluteUri;
            }
            return s;

        }


        /// <summary>
        /// changes the IE settings to larger icons
        /// </summary>
        /// <remarks>
        /// no catch is there to catch and process the error in case the registry was 
        /// not accessible due to permisions or disk error.
        /// </remarks>
        public static void IELarger()
        {

            // Changes the IE Smaller Icons settings to make the Back/Forward buttons Grey. 

            RegistryKey SIKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\CommandBar", true);
            if (SIKey != null)
            {
                object smallIcons = SIKey.GetValue("SmallIcons");
                // An existing CommandBar key is changed only when SmallIcons is already present; a
                // missing value is left missing.
                if (smallIcons != null)
                    SIKey.SetValue("SmallIcons", 0, RegistryValueKind.DWord);

                SIKey.Close();
            }
            else
            {
                RegistryKey SIKEY = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\CommandBar");
                SIKEY.SetValue("SmallIcons", 0, RegistryValueKind.DWord);
                SIKEY.Close();
            }


            // Sets the IE Zoom value and keeps it on startup
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Zoom", true);
            if (Key != null)
            {
                object zoomFactor = Key.GetValue("ZoomFactor");
                object resetZoomOnStartup = Key.GetValue("ResetZoomOnStartup");
                // Both zoom values must already exist before either is written; if only one
                // exists, neither is touched.
                if ((zoomFactor != null) && (resetZoomOnStartup != null))
                {
                    // ZoomFactor 100000 is the value this code writes both for larger mode and for
                    // normal mode.
                    Key.SetValue("ZoomFactor", 100000, RegistryValueKind.DWord);
                    Key.SetValue("ResetZoomOnStartup", 0, RegistryValueKind.DWord);
                }
                Key.Close();
            }
            else
            {
                RegistryKey KEY = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Zoom");
                KEY.SetValue("ZoomFactor", 100000, RegistryValueKind.DWord);
                KEY.SetValue("ResetZoomOnStartup", 0, RegistryValueKind.DWord);
                KEY.Close();
            }
        }

        /// <summary>
        /// change the IE back to normal from larger fonts and icons
        /// </summary>
        /// <remarks>
        /// Same assumptions as above
        /// </remarks>
        public static void IENormal()
        {
            // Changes the IE Smaller Icons settings to make the Back/Forward buttons Black. 
            RegistryKey SIKey =
                Registry.CurrentUser.OpenSubKey(
                    "Software\\Microsoft\\Internet Explorer\\CommandBar", true);
            if (SIKey != null)
            {
                object smallIcons = SIKey.GetValue("SmallIcons");
                // Unlike IELarger, nothing is created when the key is missing, so this only
                // reverses values that already exist.
                if (smallIcons != null)
                    SIKey.SetValue("SmallIcons", 1, RegistryValueKind.DWord);

                SIKey.Close();
            }

            // Changes the IE Zoom value to 100%
            RegistryKey Key =
                Registry.CurrentUser.OpenSubKey(
                    "Software\\Microsoft\\Internet Explorer\\Zoom", true);
            if (Key != null)
            {
                object zoomFactor = Key.GetValue("ZoomFactor");
                object resetZoomOnStartup = Key.GetValue("ResetZoomOnStartup");
                if (zoomFactor != null)
                    Key.SetValue("ZoomFactor", 100000, RegistryValueKind.DWord);
                // Each zoom value is restored on its own, unlike IELarger, which needs both values
                // before writing either.
                if (resetZoomOnStartup != null)
                    Key.SetValue("ResetZoomOnStartup", 1, RegistryValueKind.DWord);
                Key.Close();
            }
        }
        /// <summary>
        /// launches Internet Explorer with the given URL
        /// </summary>
        /// <param name="untrustedUri">untrusted URI</param>
        /// <returns>process info</returns>
        [DllImport("ieframe.dll")]
        static extern int IELaunchURL
            (
            [MarshalAs(UnmanagedType.LPWStr)] string untrustedUri,
        out PROCESS_INFORMATION procInfo,
            IntPtr pReserved
            );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}
