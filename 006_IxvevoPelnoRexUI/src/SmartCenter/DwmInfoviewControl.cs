using System;
using ixvevo.SmartCenter.AppManagement;

namespace Ixvevo.PelnoRex.UI.SmartCenter
{
    /// <summary>
    /// A DWM thumbnail of a target window drawn into a host window, as DwmSmartletStrategy uses it;
    /// DwmInfoViewThumb does the DWM work.
    /// </summary>
    public class DwmInfoviewControl
    {
        private readonly DwmInfoViewThumb _thumb = new DwmInfoViewThumb();

        /// <summary>
        /// Takes the host and target windows; false when either handle is zero.
        /// </summary>
        public bool Initialize(IntPtr hostWindowHandle, IntPtr targetWindowHandle)
        {
            _thumb.Initialize(hostWindowHandle, targetWindowHandle);
            return _thumb.IsInitalized;
        }

        public void Uninitialize()
        {
            _thumb.RemoveDWMWindow();
        }

        /// <summary>
        /// Shows the thumbnail at this place in the host window, in pixels, with opacity 0 to 255.
        /// </summary>
        public void SetThumbnailPosition(int left, int top, int width, int height, int opacity)
        {
            _thumb.ShowDWMWindow(left, top, width, height, false, opacity);
        }
    }
}
