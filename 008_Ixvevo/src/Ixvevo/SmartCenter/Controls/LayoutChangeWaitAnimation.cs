/*
 * Shows a fading wait indicator by swapping the bound CurrentImageUri to a numbered PNG frame from
 * the application resources on WPF render events, over a fixed backing image. Show seeds the frame
 * counter, fades opacity to 1 over 150 ms and subscribes the handler to
 * CompositionTarget.Rendering; Hide fades to 0 over 90 ms and unsubscribes it. Frames step by two,
 * rise to TOTAL_IMAGES and then bounce between 25 and the top, while RenderSpeed spaces frame
 * changes across render events. Each Show adds one subscription and each Hide removes one, so the
 * two calls are meant to alternate.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Interaction logic for LayoutChangeWaitAnimation.xaml
    /// The animated image shown here is rendered in code-behind,
    /// by choosing each next image of a series of bitmap image files, and
    /// then swapping it in as the displayed one on the proper next render
    /// event from WPF. The displayed image can return either direction
    /// from the last, so the graphic numbers will alternate, going up to
    /// the last frame image of the roll, and coming back down, then back up
    /// and down again as desired, for as long as the control is shown.
    /// </summary>
    public partial class LayoutChangeWaitAnimation : UserControl, INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Upper turnaround point: once the displayed frame number reaches this, counting reverses;
        /// from Show() the odd sequence 1, 3, 5 … lands on 215 exactly.
        /// </summary>
        const int TOTAL_IMAGES = 215;
        #endregion

        #region Private Fields
        /// <summary>
        /// One delegate built in the constructor and used both for adding to and for removing from
        /// CompositionTarget.Rendering.
        /// </summary>
        private readonly EventHandler CompositionTarget_RenderingHandler;
        private bool _countingUp;
        /// <summary>
        /// Frame number for the next file name; it moves by two on each frame change.
        /// </summary>
        private int _currentImage;
        /// <summary>
        /// Render events since the last frame change; the handler only shows a frame when this is
        /// 0.
        /// </summary>
        private int _currentRenderSpeedStep;
        // Images always animate from lower to higher, then back down to 25 before counting up again
        private bool _firstPassMade;
        private Uri _backingImageUri;
        private Uri _currentImageUri;
        #endregion

        #region Public Properties
        public Uri BackingImageUri
        {
            get { return _backingImageUri; }
            set
            {
                if (_backingImageUri != value)
                {
                    _backingImageUri = value;
                    NotifyPropertyChanged("BackingImageUri");
                }
            }
        }
        /// <summary>
        /// Source of the upper Image in the XAML; the render handler replaces it on every frame
        /// change, and the equality check keeps an unchanged Uri from raising a notification.
        /// </summary>
        public Uri CurrentImageUri
        {
            get { return _currentImageUri; }
            set
            {
                if (_currentImageUri != value)
                {
                    _currentImageUri = value;
                    NotifyPropertyChanged("CurrentImageUri");
                }
            }
        }
        /// <summary>
        /// With the default 2 a frame changes every third render event: the first event shows a
        /// frame and sets the step to 1, the second raises it to 2, the third resets it to 0 and
        /// the fourth shows the next frame.
        /// </summary>
        private int _renderSpeed = 2;
        public int RenderSpeed
        {
            get { return _renderSpeed; }
            set
            {
                if (_renderSpeed != value)
                {
                    _renderSpeed = value;
                    NotifyPropertyChanged("RenderSpeed");
                }
            }
        }
        #endregion

        public LayoutChangeWaitAnimation()
        {
            // Starts fully transparent, so the control stays invisible until Show fades it in.
            Opacity = 0.0;
            CompositionTarget_RenderingHandler = CompositionTarget_Rendering;
            InitializeComponent();
            BackingImageUri = new Uri("pack://application:,,,/Resources/Images/LoadWait/_BG.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// This gets the image seeded at a particular spot, then starts moving forward.
        /// </summary>
        /// <param name="imageIndex"></param>
        public void Show(int imageIndex)
        {
            // The step is seeded with the index too, so the first frame waits: with RenderSpeed 2
            // and index 5, the first event resets the step to 0 and the second shows frame 5.
            _currentImage = imageIndex;
            _currentRenderSpeedStep = imageIndex;
            _firstPassMade = false;
            _countingUp = true;
            // BeginAnimation replaces any fade still running on Opacity, such as an unfinished
            // Hide, and starts from the current value.
            var fadeIn = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(150)));
            BeginAnimation(OpacityProperty, fadeIn);
            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
        }

        /// <summary>
        /// This version starts with the first image in the series.
        /// </summary>
        public void Show()
        {
            // Step 0 makes the very next render event display frame 1.
            _currentImage = 1;
            _currentRenderSpeedStep = 0;
            _firstPassMade = false;
            _countingUp = true;
            var fadeIn = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(150)));
            BeginAnimation(OpacityProperty, fadeIn);
            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
        }

        public void Hide()
        {
            var fadeOut = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(90)));
            BeginAnimation(OpacityProperty, fadeOut);
            // Unsubscribing freezes the counters and the last frame; the next Show reseeds them.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_currentRenderSpeedStep == 0)
            {
                // Example: 7 becomes "007" and 42 becomes "042", so frame numbers below 100 still
                // take three digits in the file name.
                string zeros = _currentImage.ToString();
                // Because these digits of this filename are numeric, they must be padded with up to two zeros for single and double-digit numbered images
                if (_currentImage < 10)
                {
                    zeros = "00" + _currentImage;
                }
                else if (_currentImage < 100)
                {
                    zeros = "0" + _currentImage;
                }
                // Give the image a URI for the image at this step
                CurrentImageUri = new Uri("pack://application:,,,/Resources/Images/LoadWait/waiting_animation20" + zeros + ".png", UriKind.RelativeOrAbsolute);
                // If we're up to the last image available
                if (_currentImage >= TOTAL_IMAGES)
                {
                    _countingUp = false;
                }
                    // Or if we're back down to the first image in the list
                else if (_currentImage <= 25 && _firstPassMade)
                {
                    // The URI is set before the direction check, so each turnaround frame is shown
                    // once: descending …, 27, 25 flips at 25 and rises to 27 again.
                    _countingUp = true;
                }
                // Count up or down according to the flag
                if (_countingUp)
                {
                    _currentImage++;
                    _currentImage++;
                }
                else
                {
                    _currentImage--;
                    _currentImage--;
                }
                // Record that the first pass through images 1-25 has been made
                if (!_firstPassMade && _currentImage > 25)
                {
                    _firstPassMade = true;
                }
                // Moving off 0 sends the following events to the skip branch until the step
                // resets.
                _currentRenderSpeedStep++;
            }
            else
            {
                // Skip render events until the render speed is reached, to control animation speed
                if (_currentRenderSpeedStep >= _renderSpeed)
                {
                    _currentRenderSpeedStep = 0;
                }
                else
                {
                    _currentRenderSpeedStep++;
                }
            }

            /* 
             CompositionTarget.Rendering event is raised before each render event from WPF
             * So, add this control's internal method to the CompositionTarget.Rendering event
             * at the start of the animation, and remove it again when the control is hidden.
            */
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
