using System.Diagnostics;
using System.IO;

namespace IXVEVO.PelnoRex.Library
{
    /// <summary>
    /// Log file for the library's trace output: %TEMP%\&lt;name&gt;.log while a window is open.
    /// </summary>
    internal static class TRACE
    {
        private static TextWriterTraceListener listener;

        public static void InitializeLogFile(string name)
        {
            CloseLogFile();
            listener = new TextWriterTraceListener(Path.Combine(Path.GetTempPath(), name + ".log"));
            Trace.Listeners.Add(listener);
            Trace.AutoFlush = true;
        }

        public static void CloseLogFile()
        {
            if (listener == null)
                return;
            Trace.Listeners.Remove(listener);
            listener.Close();
            listener = null;
        }
    }
}
