/*
 * Finds a visible top-level window that belongs to a given process. EnumerateTopLevelWindows fills
 * a fresh list through the native EnumWindows callback. FindTopLevelWindowForProcess walks that
 * list in enumeration order and returns the first window whose owning process matches and whose
 * style has WS_VISIBLE set.
 */
namespace ixvevo.SmartCenter.AppManagement
{
  using System;
  using System.Collections.Generic;

  using ixvevo.SmartCenter.Win32;

  /// <summary>
  /// Provides helpmethods to find windows for a specific process
  /// </summary>
  internal class ProcessWindowHelper
  {
    /// <summary>
    /// The callback for the windows
    /// </summary>
    public Win32.EnumCallback callback;

    /// <summary>
    /// The windows enumerator list
    /// </summary>
    private List<IntPtr> windows;

    /// <summary>
    /// The enum callback
    /// </summary>
    /// <param name="windowHandle">The window handle</param>
    /// <param name="message">The message from window</param>
    /// <returns>True if handled else false</returns>
    public bool EnumCallbackMethod(IntPtr windowHandle, string message)
    {
      // Returning true tells EnumWindows to continue, so every top-level window is collected. The
      // message argument is not used.
      this.windows.Add(windowHandle);
      return true;
    }

    /// <summary>
    /// Enumerates the top level window for the current user session
    /// </summary>
    /// <returns>List of windows</returns>
    public List<IntPtr> EnumerateTopLevelWindows()
    {
      // Each call starts a new list, so a list returned earlier is not changed later. The delegate
      // is kept in a field, which keeps it referenced while native code calls it.
      this.windows = new List<IntPtr>();
      this.callback = this.EnumCallbackMethod;
      Win32.EnumWindows(this.callback, null);
      return this.windows;
    }

    /// <summary>
    /// Find a top level window for the specified process
    /// </summary>
    /// <param name="procID">The process ID</param>
    /// <returns>The window handle on success else IntPtr.Zero</returns>
    public IntPtr FindTopLevelWindowForProcess(int procID)
    {
      List<IntPtr> winList = this.EnumerateTopLevelWindows();

      foreach (IntPtr wnd in winList)
      {
        int pid;
        Win32.GetWindowThreadProcessId(wnd, out pid);
        if (pid == procID)
        {
          // The style value is cast to ulong before it is masked with WS_VISIBLE. A matching but
          // hidden window is skipped, and the search continues.
          ulong winlong = (ulong)Win32.GetWindowLong(wnd, Win32.GWL_STYLE);
          if ((winlong & Win32.WS_VISIBLE) == Win32.WS_VISIBLE)
          {
            return wnd;
          }
        }
      }

      // Zero means the process owns no visible top-level window at this moment, for example while
      // it is still starting or after it has exited.
      return IntPtr.Zero;
    }
  }
}
