/*
 * The wait indicator: it cycles preloaded frames on a dispatcher timer beside a storyboard. Moved
 * here out of FadeOutTransition.xaml.cs, whose window stays out of the build (README); the shell's
 * main window shows this control while it is busy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ixvevo.SmartCenter.Controls.PixelShader
{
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
        /// Starts the animation as a block over the area the indicator covers: with blockInput its
        /// background takes the touches and clicks meant for what lies beneath until StopAnimation
        /// collapses it, and with dimBackground that background is the dark shade of the main
        /// window's block layer. The background stays until it is set again.
        /// </summary>
        public void StartAnimationBlock(bool dimBackground, bool blockInput)
        {
            if (dimBackground)
            {
                Background = new SolidColorBrush(Color.FromArgb(153, 0, 0, 0));
            }
            else
            {
                Background = blockInput ? Brushes.Transparent : null;
            }
            StartAnimation();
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
