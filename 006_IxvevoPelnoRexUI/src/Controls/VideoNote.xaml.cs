using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Ixvevo.PelnoRex.UI.Controls.WebcamPlayer;
using Ixvevo.PelnoRex.UI.Model;
using System.Collections.ObjectModel;
namespace Ixvevo.PelnoRex.UI.Controls
{
    public partial class VideoNote : UserControl
    {
        #region Data Members

        /// <summary>
        /// Time elapsed since _startTime; the 100 ms timer refreshes it.
        /// </summary>
        public TimeSpan TimeConnected
        {
            get { return (TimeSpan)GetValue(TimeConnectedProperty); }
            set { SetValue(TimeConnectedProperty, value); }
        }
        public static readonly DependencyProperty TimeConnectedProperty =
            DependencyProperty.Register("TimeConnected", typeof(TimeSpan), typeof(VideoNote));

        public double WebcamRotation
        {
            get { return (double)GetValue(WebcamRotationProperty); }
            set { SetValue(WebcamRotationProperty, value); }
        }
        /// <summary>
        /// The default is 180, so the webcam view starts rotated 180 degrees unless a value is set.
        /// </summary>
        public static readonly DependencyProperty WebcamRotationProperty =
            DependencyProperty.Register("WebcamRotation", typeof(double), typeof(VideoNote), new UIPropertyMetadata(180d));

        public CapDevice SelectedWebcam
        {
            get { return (CapDevice)GetValue(SelectedWebcamProperty); }
            set { SetValue(SelectedWebcamProperty, value); }
        }
        public static readonly DependencyProperty SelectedWebcamProperty =
            DependencyProperty.Register("SelectedWebcam", typeof(CapDevice), typeof(VideoNote), new UIPropertyMetadata());

        public string SelectedWebcamMonikerString
        {
            get { return (string)GetValue(SelectedWebcamMonikerStringProperty); }
            set { SetValue(SelectedWebcamMonikerStringProperty, value); }
        }
        /// <summary>
        /// The change callback passes the new string on to SelectedWebcam and creates a device
        /// first if none exists.
        /// </summary>
        public static readonly DependencyProperty SelectedWebcamMonikerStringProperty =
            DependencyProperty.Register("SelectedWebcamMonikerString", typeof(string), typeof(VideoNote), new UIPropertyMetadata("", SelectedWebcamMonikerString_Changed));

        private DispatcherTimer _connectionTimer;
        /// <summary>
        /// Set when recording starts; TimeConnected is measured from this moment.
        /// </summary>
        private DateTime _startTime = DateTime.Now;
        private FilterInfo _selectedMoniker;

        public ObservableCollection<BitmapSource> SelectedImages
        {
            get { return (ObservableCollection<BitmapSource>)GetValue(SelectedImagesProperty); }
            set { SetValue(SelectedImagesProperty, value); }
        }
        /// <summary>
        /// The default collection is built once at registration, so each VideoNote sets its own
        /// instance in its constructor.
        /// </summary>
        public static readonly DependencyProperty SelectedImagesProperty =
            DependencyProperty.Register("SelectedImages", typeof(ObservableCollection<BitmapSource>), typeof(VideoNote), new UIPropertyMetadata(new ObservableCollection<BitmapSource>()));

        #endregion Data Members

        #region Constructor / Initialization

        public VideoNote()
        {
            Visibility = Visibility.Collapsed;
            SelectedImages = new ObservableCollection<BitmapSource>();
            InitializeComponent();
            // Checked only once, at construction, so a camera plugged in later won't reveal the
            // button.
            if (CapDevice.DeviceMonikers.Length > 1)
                ChangeCameraButton.Visibility = Visibility.Visible;
        }
        protected override void OnInitialized(EventArgs e)
        {
            // Ticks every 100 ms at Render priority on this control's dispatcher, so TimeConnected
            // is always written on the UI thread.
            _connectionTimer= new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100), DispatcherPriority.Render, ConnectionTimeElapsed, Dispatcher);
            base.OnInitialized(e);
        }

        void ConnectionTimeElapsed(object sender, EventArgs e1)
        {
            TimeConnected = DateTime.Now - _startTime;
        }

        #endregion Constructor / Initialization

        #region Rendering


        private static void SelectedWebcamMonikerString_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VideoNote d = sender as VideoNote;

            if (d != null)
            {
                string str = e.NewValue as string;
                // After any change of the moniker string, SelectedWebcam is non-null.
                if (d.SelectedWebcam == null)
                {
                    d.SelectedWebcam = new CapDevice("");
                }
                d.SelectedWebcam.MonikerString = str;
            }
        }

        public void StartVideoNote()
        {
            // Uses the first listed device, or an empty string when there are none.
            SelectedWebcamMonikerString = CapDevice.DeviceMonikers.Length > 0 ? CapDevice.DeviceMonikers[0].MonikerString : "";
            // The change callback runs only when the string actually changes, so the moniker is
            // applied again here to cover an unchanged value.
            if (SelectedWebcam == null)
            {
                SelectedWebcam = new CapDevice("");
            }
            SelectedWebcam.MonikerString = SelectedWebcamMonikerString;
        }

        #endregion Rendering

        #region Event Handlers
        private void ResetUI()
        {
            SaveButton.Visibility = Visibility.Collapsed;
            RecordAgainButton.Visibility = Visibility.Collapsed;
            StopButton.Visibility = Visibility.Collapsed;
            RecordButton.Visibility = Visibility.Visible;
            RecordGlowLight.Visibility = Visibility.Collapsed;
            // Removing the animation drops Value back to its base value, which is 0 because it is
            // never set locally.
            RecordProgress.BeginAnimation(ProgressBar.ValueProperty, null);
        }
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            //progress bar fills over 5 minutes
            Duration duration = new Duration(TimeSpan.FromSeconds(300));
            // No From is given, so the bar animates from its current value to 100. At 1% every 3 s
            // it reaches 50 after 150 s.
            DoubleAnimation progressAnimation = new DoubleAnimation(
                100,
                duration);
            RecordProgress.BeginAnimation(ProgressBar.ValueProperty, progressAnimation);
            StopButton.Visibility = Visibility.Visible;
            RecordButton.Visibility = Visibility.Collapsed;
            StopButton.Visibility = Visibility.Visible;
            RecordGlowLight.Visibility = Visibility.Visible;
            _startTime = DateTime.Now;
            _connectionTimer.Start();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // This relies on SelectedWebcam being set. Hidden, unlike Collapsed, keeps the
            // control's layout space.
            _connectionTimer.Stop();
            SelectedWebcam.MonikerString = "";
            Visibility = Visibility.Hidden;
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            //stop progress bar
            _connectionTimer.Stop();
            StopButton.Visibility = Visibility.Collapsed;
            RecordAgainButton.Visibility = Visibility.Visible;
            SaveButton.Visibility = Visibility.Visible;
            RecordGlowLight.Visibility = Visibility.Collapsed;
            // Clearing the animation resets the bar to 0 instead of holding it at the stopped
            // position.
            RecordProgress.BeginAnimation(ProgressBar.ValueProperty, null);
        }

        private void RecordAgainButton_Click(object sender, RoutedEventArgs e)
        {
            //reset UI
            ResetUI();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            //stop progress bar
            ResetUI();
        }

        private void CameraSelected(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // Each radio button's DataContext is a FilterInfo from DeviceMonikers. Checking one
            // only records the choice; OK applies it.
            _selectedMoniker = (FilterInfo)rb.DataContext;
        }

        private void CameraSourceOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing checked, OK keeps the current camera.
            if (_selectedMoniker != null)
                SelectedWebcam.MonikerString = _selectedMoniker.MonikerString;
            SelectCameraDialog.Visibility = Visibility.Collapsed;
        }

        private void ChangeCamera_Click(object sender, RoutedEventArgs e)
        {
            SelectCameraDialog.Visibility = Visibility.Visible;
        }

        private void CameraSourceCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectCameraDialog.Visibility = Visibility.Collapsed;
        }

        #endregion Event Handlers
    }
}
