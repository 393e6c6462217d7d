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
                Owner = _smartCenterApp.ControlWindow;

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
                Lib.Utility.DelayExecute(delayTime, action);
            }
        }
    }

    public partial class WaitIndicator : UserControl
    {
        /// <summary>
        /// Static and shared by every WaitIndicator. It is filled once by the static constructor
        /// and never changed afterwards.
        /// </summary>
        private static readonly List<System.Windows.Media.Imaging.BitmapImage> _images =
            new List<System.Windows.Media.Imaging.BitmapImage>();

        private const int _firstAnimationFrame = 0;
        private const int _fps = 22;
        private const string _imgPath = "pack://application:,,,/Resources/Images/WaitIndicator/Load_03_rainbow_lowRate_{0:00000}.png";
        private const int _lastAnimationFrame = 26;

        /// <summary>
        /// The loop runs downward and doubles the index, so the list holds 27 images. Entry 0 is
        /// file 00052 and the last entry is file 00000, so playback runs from the highest file
        /// number to the lowest.
        /// </summary>
        static WaitIndicator()
        {
            // Load all images into memory to improve performance.

            for (int i = _lastAnimationFrame; i >= _firstAnimationFrame; i--)
            {
                System.Windows.Media.Imaging.BitmapImage bitmapImage =
                    new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(_imgPath, i*2)));
                _images.Add(bitmapImage);
            }
        }

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so Tick can set animationFrame directly.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer
            _animationTimer = new System.Windows.Threading.DispatcherTimer();

        private int _currentAnimationFrame;
        private Storyboard _ellipsesStoryboard;

        public WaitIndicator()
        {
            // 1000 / 22 ≈ 45.45 ms per frame, so one pass over 27 frames takes about 1.23 s.
            _animationTimer.Interval = TimeSpan.FromMilliseconds(1000.0/_fps);
            _animationTimer.Tick += _animationTimer_Tick;

            // Subscribed before InitializeComponent, so the handler sees the event raised when the
            // markup finishes loading.
            Initialized += WaitIndicator_Initialized;

            InitializeComponent();
        }

        /// <summary>
        /// Shows the current entry, then advances and wraps to 0 after the last of the 27 entries.
        /// </summary>
        private void _animationTimer_Tick(object sender, EventArgs e)
        {
            animationFrame.Source = _images[_currentAnimationFrame];

            _currentAnimationFrame++;

            if (_currentAnimationFrame >= _images.Count)
            {
                _currentAnimationFrame = 0;
            }
        }

        private void WaitIndicator_Initialized(object sender, EventArgs e)
        {
            // FindResource throws if the key is missing, so the markup must define
            // EllipsesStoryboard.
            _ellipsesStoryboard = (Storyboard) FindResource("EllipsesStoryboard");

            // The control is visible by default, so it starts animating as soon as it is
            // initialized.
            if (Visibility == Visibility.Visible)
            {
                StartAnimation();
            }
        }

        public void StartAnimation()
        {
            // Resets to entry 0 and clears the image, so the old frame does not show during the
            // first interval of about 45 ms.
            _currentAnimationFrame = 0;

            animationFrame.Source = null;

            _animationTimer.Start();
            _ellipsesStoryboard.Begin();
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapsing the control hides the image and the dots; StartAnimation makes it visible
        /// again.
        /// </summary>
        public void StopAnimation()
        {
            _animationTimer.Stop();
            _ellipsesStoryboard.Stop();
            Visibility = Visibility.Collapsed;
        }
    }
}
