/*
 * Shows a live DWM thumbnail of one application window inside a host window. Initialize only
 * records the host and source window handles. ShowDWMWindow registers the thumbnail on its first
 * call, or again when the cached handle is closed or invalid, and then
 * RenderThumbForSingleDisplay sets its visibility, opacity and destination rectangle.
 * RemoveDWMWindow closes the registration and clears both handles, so Initialize must be called
 * again before the thumb can be shown. Each public step catches its own exceptions and only traces
 * them, so callers get no error signal.
 */
namespace ixvevo.SmartCenter.AppManagement
{
  using System;
  using System.Diagnostics;

  using ixvevo.SmartCenter.SafeHandles;
  using Ixvevo.PelnoRex.UI.SmartCenter;

  /// <summary>
  /// Class to capture an app window with dwm and display it in an info view
  /// </summary>
  public class DwmInfoViewThumb
  {
    /// <summary>
    /// Trace Switch Thumbs
    /// </summary>
    private static readonly TraceSwitch traceThumbs = new TraceSwitch("Thumbs", "Thumbs tracing", "0");

    /// <summary>
    /// holds the HWND of the DWM-Window in which the app's thumbnail is to be shown
    /// </summary>
    private IntPtr parentWindowHandle = IntPtr.Zero;

    /// <summary>
    /// holds the HWND of the form with the app's thumbnail
    /// </summary>
    private IntPtr thisAppWindowHandle = IntPtr.Zero;
    
    /// <summary>
    /// handle to the DWM
    /// </summary>
    private DWMThumbSafeHandle thisDwmThumb;

    /// <summary>
    /// Is the thumb initialized ?
    /// </summary>
    internal bool IsInitalized
    {
      // True only after Initialize received two non-zero handles and RemoveDWMWindow has not
      // cleared them since; it says nothing about whether a thumbnail is currently registered.
      get
      {
        return this.parentWindowHandle != IntPtr.Zero && this.thisAppWindowHandle != IntPtr.Zero;
      }
    }

    #region Methods

    /// <summary>
    /// Initialize the dwm thumb
    /// </summary>
    /// <param name="parentWndHandle">Parent window handle for this thumb</param>
    /// <param name="appWindowHandle">Application window handle for this thumb</param>
    public void Initialize(IntPtr parentWndHandle, IntPtr appWindowHandle)
    {
      if (traceThumbs.TraceVerbose) Trace.WriteLine("-----> Enter DWMWindowCapture::Initialize");

      // Only stores the handles and makes no DWM call. While an earlier registration is still
      // open, ShowDWMWindow keeps reusing it, so new handles given here take effect only after
      // RemoveDWMWindow.
      this.parentWindowHandle = parentWndHandle;
      this.thisAppWindowHandle = appWindowHandle;
    }

    /// <summary>
    /// remove the window
    /// </summary>
    public void RemoveDWMWindow()
    {
      if (traceThumbs.TraceVerbose) Trace.WriteLine("-----> Enter DWMWindowCapture::RemoveDWMWindow");
      try
      {
        // Nothing is cleared unless an open registration exists, so when no registration was ever
        // made the stored handles survive and IsInitalized stays true.
        if (this.thisDwmThumb != null && !this.thisDwmThumb.IsClosed)
        {
          if (traceThumbs.TraceInfo) Trace.WriteLine("Close DWM...");
          // Closes the safe handle, then drops the reference and both window handles, so the next
          // ShowDWMWindow needs a fresh Initialize before it registers again.
          this.thisDwmThumb.Close();
          this.thisDwmThumb.Dispose();
          this.thisDwmThumb = null;
          this.parentWindowHandle = IntPtr.Zero;
          this.thisAppWindowHandle = IntPtr.Zero;
        }
      }
      catch
      {
        if (traceThumbs.TraceInfo) Trace.WriteLine("DWMWindowCapture::RemoveDWMWindow : Could not RemoveDWMWindow");
      }

      if (traceThumbs.TraceVerbose) Trace.WriteLine("-----> Leave DWMWindowCapture::RemoveDWMWindow");
    }

    /// <summary>
    /// Shows the DWM window
    /// </summary>
    /// <param name="left">Left upper position for the app thumb</param>
    /// <param name="top">Top upper position for the app thumb</param>
    /// <param name="width">Width of the app thumb</param>
    /// <param name="height">Height of the app thumb</param>
    /// <param name="bShowClientAreaOnly">Show only the client area</param>
    /// <param name="opacity">Opacity of the app thumb</param>
    public void ShowDWMWindow(int left, int top, int width, int height, bool bShowClientAreaOnly, int opacity)
    {
      if (traceThumbs.TraceVerbose) Trace.WriteLine("-----> Enter DWMWindowCapture::ShowDWMWindow");
      try
      {
        // Without a source window there is nothing to capture, so the call returns silently and
        // leaves any earlier thumbnail as it was.
        if (IntPtr.Zero == this.thisAppWindowHandle)
        {
          return;
        }

        // result stays 0 when an existing registration is reused, so the check below treats reuse
        // the same as a successful new registration.
        int result = 0;
        // First call: registers the app window as the thumbnail source drawn into the parent
        // window, and the returned HRESULT lands in result.
        if (this.thisDwmThumb == null)
        {
          // The first time, allocate.
          result = Win32.DwmRegisterThumbnail(this.parentWindowHandle, this.thisAppWindowHandle, out this.thisDwmThumb);
        }
        else
        {
          bool register = false;
          if (this.thisDwmThumb != null)
          {
            // A cached handle is registered anew when it reports closed or invalid;
            // otherwise it is reused as is.
            if (this.thisDwmThumb.IsClosed || this.thisDwmThumb.IsInvalid)
            {
              register = true;

              // If the cached one was destroyed, re-allocate it.
            }
          }
          else
          {
            register = true;
          }

          if (register)
          {
            result = Win32.DwmRegisterThumbnail(this.parentWindowHandle, this.thisAppWindowHandle, out this.thisDwmThumb);
          }
        }

        /* Make sure everything is kosher. */
        if (this.thisDwmThumb != null && result == 0 && !this.thisDwmThumb.IsClosed && !this.thisDwmThumb.IsInvalid)
        {
          // Rendering happens only when the handle is open and valid and any registration made
          // during this call returned 0 (S_OK).
          this.RenderThumbForSingleDisplay(left, top, width, height, bShowClientAreaOnly, opacity);
        }
      }
      catch
      {
        if (traceThumbs.TraceInfo) Trace.WriteLine("DWMWindowCapture::ShowDWMWindow : Could not ShowDWMWindow");
      }
      if (traceThumbs.TraceVerbose) Trace.WriteLine("-----> Leave DWMWindowCapture::ShowDWMWindow");
    }

    /// <summary>
    /// Renders a thumb for a single display
    /// </summary>
    /// <param name="left">Left position for the app window</param>
    /// <param name="top">Top position for the app window</param>
    /// <param name="width">Width of the app window</param>
    /// <param name="height">Height of the app window</param>
    /// <param name="bShowClientAreaOnly">Show only the client area of the app window</param>
    /// <param name="opacity">Opacity of the media window</param>
    private void RenderThumbForSingleDisplay(int left, int top, int width, int height, bool bShowClientAreaOnly, int opacity)
    {
      if (traceThumbs.TraceVerbose) Trace.WriteLine("-----> Enter DWMWindowCapture::RenderThumbForSingleDisplay1");
      try
      {
        if (!this.thisDwmThumb.IsInvalid && !this.thisDwmThumb.IsClosed)
        {
          /* Query the source size of our AppWnd. */
          Win32.PSIZE size;
          Win32.DwmQueryThumbnailSourceSize(this.thisDwmThumb, out size);

          /* Set our flags and properties. */
          Win32.DWM_THUMBNAIL_PROPERTIES props = new Win32.DWM_THUMBNAIL_PROPERTIES();
          // Every call makes the thumbnail visible. No path in this method hides it.
          props.fVisible = true;

          if (bShowClientAreaOnly)
          {
            props.dwFlags = Win32.DWM_TNP_VISIBLE | Win32.DWM_TNP_RECTDESTINATION | Win32.DWM_TNP_OPACITY | Win32.DWM_TNP_SOURCECLIENTAREAONLY;
            props.fSourceClientAreaOnly = true;
          }
          else
          {
            props.dwFlags = Win32.DWM_TNP_VISIBLE | Win32.DWM_TNP_RECTDESTINATION | Win32.DWM_TNP_OPACITY;
            props.fSourceClientAreaOnly = false;
          }
          props.dwFlags = Win32.DWM_TNP_VISIBLE | Win32.DWM_TNP_RECTDESTINATION | Win32.DWM_TNP_OPACITY | Win32.DWM_TNP_SOURCECLIENTAREAONLY;
          // The cast to byte keeps only the low eight bits, so callers should pass 0 to 255; for
          // example, 300 becomes 44. The destination is built from the origin plus the size: left
          // 10, top 20, width 200 and height 100 give the rectangle (10, 20, 210, 120) in the
          // parent window.
          props.opacity = (byte)opacity;
          
          /* Set the destination. */
          props.rcDestination = new Win32.RECT(left, top, left + width, top + height);
          /* Render the thumbnail of our AppWnd. */
          Win32.DwmUpdateThumbnailProperties(this.thisDwmThumb, ref props);
        }
      }
      catch
      {
        if (traceThumbs.TraceInfo) Trace.WriteLine("DWMWindowCapture::RenderThumbForSingleDisplay1 : Could not RenderThumbForSingleDisplay1");
      }

      if (traceThumbs.TraceVerbose) Trace.WriteLine("-----> Leave DWMWindowCapture::RenderThumbForSingleDisplay1");
    }

    #endregion
  }
}
