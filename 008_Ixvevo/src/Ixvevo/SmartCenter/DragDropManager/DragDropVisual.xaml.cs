/*
 * Drag preview for an application tile. When desktop composition is enabled, it opens a separate
 * tile window with the app's icon and makes itself invisible. It then links a DWM thumbnail
 * between the control window and that tile window, and each Location set moves that thumbnail.
 * Otherwise it is a plain 200x200 content control. CleanUp removes the thumbnail at once and
 * closes the tile window through a delayed call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter.DragDropManager
{
    public class DragDropVisual : ContentControl
    {
        /// <summary>
        /// The metadata default is one AppManagementSetting instance shared by every DragDropVisual
        /// that has no value of its own.
        /// </summary>
        public static readonly DependencyProperty AmsProperty =
            DependencyProperty.Register("Ams", typeof(AppManagementSetting), typeof(DragDropVisual),
            new UIPropertyMetadata(new AppManagementSetting()));

        private Windows.DragDropTileWindow dragDropTileWindow;

        /// <summary>
        /// Null when composition is disabled and after CleanUp.
        /// </summary>
        private DwmInfoViewThumb dwmInfoViewThumb;

        private Point location = new Point();

        private SmartCenterApp smartCenterApp;

        private readonly int width = 200;
        private readonly int height = 200;

        public Point Location
        {
            get { return location; }
            set
            {
                location = value;

                if (DwmCompositionHelper.Enabled)
                {
                    // Coordinates are truncated to int; the size is always the fixed 200x200.
                    dwmInfoViewThumb.ShowDWMWindow((int) location.X, (int) location.Y, width, height, false, 100);
                }
            }
        }

        public AppManagementSetting Ams
        {
            get { return (AppManagementSetting) GetValue(AmsProperty); }
            set { SetValue(AmsProperty, value); }
        }

        public DragDropVisual(AppManagementSetting ams)
        {
            smartCenterApp = Application.Current as SmartCenterApp;
            Ams = ams;

            // DragDrop Preview
            if (DwmCompositionHelper.Enabled)
            {
                dwmInfoViewThumb = new DwmInfoViewThumb();
                dragDropTileWindow = new Windows.DragDropTileWindow();
                dragDropTileWindow.ImageDragDropTile.Source = ams.Icon;
                // Subscribed before Show, because Show creates the native handle and raises
                // SourceInitialized; Initialize needs that handle.
                dragDropTileWindow.SourceInitialized += dragDropTileWindow_SourceInitialized;
                dragDropTileWindow.Show();

                Height = height;
                Width = width;

                // Only the tile window and its thumbnail are seen while dragging.
                Opacity = 0;
            }
            else
            {
                Width = width;
                Height = height;
            }
        }

        private void dragDropTileWindow_SourceInitialized(object sender, EventArgs e)
        {
            if (dwmInfoViewThumb != null)
            {
                dwmInfoViewThumb.Initialize(smartCenterApp.ControlWindow.WindowHandle,
                                            dragDropTileWindow.WindowHandle);
            }
        }

        /// <summary>
        /// Nulling the fields inside the checks lets CleanUp run twice without repeating work.
        /// </summary>
        public void CleanUp()
        {
            if (dwmInfoViewThumb != null)
            {
                dwmInfoViewThumb.RemoveDWMWindow();
                dwmInfoViewThumb = null;
            }

            Utility.DelayExecute(1, () =>
               {
                   if (dragDropTileWindow != null)
                   {
                       dragDropTileWindow.Close();
                       dragDropTileWindow = null;
                   }
               });

        }
    }
}
