/*
 * Shows a top-most wait window with a busy animation over the strip below the control window's
 * large view while work runs. StopWait parks the window at the off-screen position. The Loaded
 * handler and StartWait raise the window's extended style and z-order through Win32 calls. Both
 * use the handle captured in Loaded. Every move ends in ResetPosition, which pushes the WPF
 * geometry to the native window and later hands keyboard focus back to the control window's anchor
 * bar. WaitIndicator cycles preloaded frames on a dispatcher timer beside a storyboard, and the
 * window starts and stops it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter.Controls.PixelShader
{
    public partial class FadeOutTransition : Window
    {
        /// <summary>
        /// Null when the running application is not a SmartCenterApp; MoveWindowIn and StopWait
        /// then leave the size unchanged.
        /// </summary>
        private readonly SmartCenterApp _smartCenterApp;

        /// <summary>
        ///   window handle
        /// </summary>
        public IntPtr WindowHandle;

        public FadeOutTransition()
        {
            InitializeComponent();

            // The native handle exists only once the window is loaded, so all Win32 setup waits
            // for this event.
            Loaded += FadeOutTransition_Loaded;

            _smartCenterApp = Application.Current as SmartCenterApp;
        }

        private void FadeOutTransition_Loaded(object sender, RoutedEventArgs e)
        {
            var interop = new WindowInteropHelper(this);
            // If no HwndSource is found, WindowHandle stays IntPtr.Zero and ResetPosition does
            // nothing.
            HwndSource hwndSource = HwndSource.FromHwnd(interop.Handle);

            if (hwndSource != null)
            {
                WindowHandle = hwndSource.Handle;
            }

            ShowInTaskbar = false;

            // The current extended style from GetWindowLong is ORed in, so existing bits are kept
            // and the top-most bit and the extra flag are added.
            Win32.Win32.SetWindowLongPtr(WindowHandle, Win32.Win32.GWL_EXSTYLE, (IntPtr)((int)Win32.Win32.WS_EX_TOPMOST | Win32.Win32.GetWindowLong(WindowHandle, Win32.Win32.GWL_EXSTYLE) | 16L));
            Win32.Win32.SetWindowPos(WindowHandle, new IntPtr(-1), 0, 0, 0, 0,
                35u);

            ResetPosition();
        }

        /// <summary>
        /// Example: a large view of 1920x300 with FullScreenHeight 1080 gives Top 300, Width 1920
        /// and Height 780, the strip below the large view.
        /// </summary>
        private void MoveWindowIn()
        {
            if (_smartCenterApp != null)
            {
                var largeViewControlWindowSize = _smartCenterApp.ControlWindow.GetLargeViewControlWindowSize();
                Top = largeViewControlWindowSize.Height;
                Width = largeViewControlWindowSize.Width;
                Height = _smartCenterApp.FullScreenHeight - largeViewControlWindowSize.Height;
            }
            Left = 0;

            ResetPosition();
        }

        /// <summary>
        /// The animation stops first; the window then sits off screen at full-screen size until the
        /// next StartWait.
        /// </summary>
        public void StopWait()
        {
            waitIndicator.StopAnimation();
            Left = SmartCenterApp.OffScreenPos;
            Top = SmartCenterApp.OffScreenPos;
            if (_smartCenterApp != null)
            {
                Width = _smartCenterApp.FullScreenWidth;
                Height = _smartCenterApp.FullScreenHeight;
            }
            ResetPosition();
        }

        public void StartWait()
        {
            Owner = _smartCenterApp.ControlWindow;
            Win32.Win32.SetWindowLongPtr(WindowHandle, Win32.Win32.GWL_EXSTYLE, (IntPtr) ((int)Win32.Win32.WS_EX_TOPMOST | Win32.Win32.GetWindowLong(WindowHandle, Win32.Win32.GWL_EXSTYLE) | 16L));
            Win32.Win32.SetWindowPos(WindowHandle, new IntPtr(-1), 0, 0, 0, 0, 35u);
            // This must run before the margin on the background image is set, because that margin
            // reads the new Height.
            MoveWindowIn();

            waitPanel.Visibility = Visibility.Visible;
            waitIndicator.Visibility = Visibility.Visible;
            imageBackground.Source = _smartCenterApp.ControlWindow.imageBackground.Source;
            // Shifts the copied background up by the large view's height so it lines up with the
            // screen. Example: 1080 - 780 = 300 gives a top margin of -300.
            imageBackground.Margin = new Thickness(0, -1 * (_smartCenterApp.FullScreenHeight - Height), 0, 0);
            waitIndicator.StartAnimation();
        }

        private void ResetPosition()
        {
            // Before Loaded, the geometry is only held in WPF properties and no focus action is
            // scheduled.
            if (WindowHandle != IntPtr.Zero)
            {
                // The owner is detached while the native position is set and reattached
                // afterwards.
                Owner = null;
                Win32.Win32.SetWindowPos(WindowHandle, new IntPtr(1), 
                    (int) Left, (int) Top, (int) Width, (int) Height,
                    20u);
                if (_smartCenterApp != null)
                {
                    Owner = _smartCenterApp.ControlWindow;
                }

                const double delayTime = 300;
                // Returns keyboard focus to the control window and makes AnchorBarUC its focused
                // element. The wait window does not keep input after a move.
                Action action = () =>
                    {
                        // Set back the focus to the main page
                        Keyboard.Focus(_smartCenterApp.ControlWindow);
                        ReleaseMouseCapture();
                        FocusManager.SetIsFocusScope(_smartCenterApp.ControlWindow, true);
                        FocusManager.SetFocusedElement(_smartCenterApp.ControlWindow, _smartCenterApp.ControlWindow.AnchorBarUC);
                    };

                // Each call schedules its own action, so quick StartWait and StopWait calls each
                // queue a focus reset.
                if (_smartCenterApp != null)
                {
                    Lib.Utility.DelayExecute(delayTime, action);
                }
            }
        }
    }
}
