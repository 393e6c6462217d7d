using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using VolumeEndPointControl;
using System.Windows.Threading;
using System.Windows.Media;

namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    [TemplateVisualState(Name = "CloseMute", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "OpenMute", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "CloseUnmute", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "OpenUnmute", GroupName = "CommonStates")]
    public partial class VolumeControl : UserControl
    {
        #region Constants

        /// <summary>
        /// Volume starts here until Loaded reads the endpoint; if there is no endpoint, it stays at
        /// this value.
        /// </summary>
        private const double Default_Volume = 50.0;
        private const double Minimum_Volume = 0.0;
        /// <summary>
        /// Volume runs from 0 to 100 and the endpoint scalar from 0 to 1, so conversions divide or
        /// multiply by Maximum_Volume.
        /// </summary>
        private const double Maximum_Volume = 100.0;
        /// <summary>
        /// Idle time in milliseconds before the open panel closes itself.
        /// </summary>
        private const double Timeout_Milliseconds = 3000.0;
        /// <summary>
        /// Delay between an endpoint notification and reading the endpoint back into Volume and
        /// IsMuted.
        /// </summary>
        private const double Timeout_EndPointVolume = 1000.0;
        /// <summary>
        /// Delay before a slider move is written to the endpoint. The value written is the slider
        /// value at tick time, so positions passed during a drag are not each written.
        /// </summary>
        private const double Timeout_SliderVolume = 500.0;
        private const string CommonStatesString = "CommonStates";
        private const string CloseUnmuteString = "CloseUnmute";
        private const string OpenUnmuteString = "OpenUnmute";
        private const string CloseMuteString = "CloseMute";
        private const string OpenMuteString = "OpenMute";
        private const int Anim_Time = 150;

        #endregion Constants

        #region Private Members
        private readonly DispatcherTimer _timeoutTimer = new DispatcherTimer();

        private double _width = 0;
        private Storyboard _sb_open;
        private Storyboard _sb_close;
        /// <summary>
        /// True only between a mute-button click and the Mute or Unmute call it causes. While
        /// false, IsMuted changes only update the visual state and are not written to the endpoint.
        /// </summary>
        private bool _muteChangeByUser;
        private double _lastVolume;
        private AudioEndPointVolume endPointVolume;
        private DispatcherTimer endPointVolumeTimer;
        private DispatcherTimer volumeSliderTimer;

        #endregion Private Members

        #region Dependency Properties
        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register("IsMuted", typeof(bool), typeof(VolumeControl), new FrameworkPropertyMetadata(false, OnIsMutedChanged));

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        private static void OnIsMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VolumeControl volumeControl = (VolumeControl)d;
            volumeControl.OnIsMutedChanged(e);
        }

        /// <summary>
        /// Writes to the endpoint only for a user click; changes read back from the endpoint must
        /// not be written back.
        /// </summary>
        protected virtual void OnIsMutedChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_muteChangeByUser)
            {
                bool isMuted = (bool)e.NewValue;
                if (isMuted)
                {
                    Mute();
                }
                else
                {
                    Unmute();
                }
            }

            // The visual state follows IsMuted whether the change came from the user or from the
            // endpoint.
            UpdateStates(false);
        }



        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(VolumeControl), new FrameworkPropertyMetadata(false, OnIsOpenChanged));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VolumeControl volumeControl = d as VolumeControl;
            bool isOpen = (bool)e.NewValue;
            if (volumeControl != null)
            {
                if (isOpen)
                {
                    // The idle timer runs only while the panel is open.
                    volumeControl._timeoutTimer.Start();
                }
                else
                {
                    volumeControl._timeoutTimer.Stop();
                }
            }

            ((VolumeControl)d).OnIsOpenChanged(e);
        }

        protected virtual void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateStates(false);

            bool isOpen = (bool)e.NewValue;

            if (isOpen)
            {
                this.OnVolumeControlOpening();
            }
            else
            {
                this.OnVolumeControlClosing();
            }
        }



        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(double), typeof(VolumeControl), new FrameworkPropertyMetadata(Default_Volume, OnVolumeChanged));

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VolumeControl)d).OnVolumeChanged(e);
        }

        /// <summary>
        /// Runs for slider drags and for endpoint read-backs alike. Read-backs set IsMuted right
        /// after Volume, so the endpoint's mute state replaces this reset.
        /// </summary>
        protected virtual void OnVolumeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!_muteChangeByUser)
            {
                // if user changes volume, we reset mute state
                IsMuted = false;
            }
        }
        
        public double MaximumVolume
        {
            get { return Maximum_Volume; }
        }

        public double MinimumVolume
        {
            get { return Minimum_Volume; }
        }
        #endregion Dependency Properties

        #region Viewport

        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register("ViewportWidth", typeof(double), typeof(VolumeControl), new FrameworkPropertyMetadata(0.0, OnViewportWidthChanged));

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        private static void OnViewportWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VolumeControl)d).OnViewportWidthChanged(e);
        }

        protected virtual void OnViewportWidthChanged(DependencyPropertyChangedEventArgs e)
        {
            double newVal = (double)e.NewValue;
            // The panel slides in from the left. With _width 240, ViewportWidth 0 gives margin
            // -240 (hidden), 120 gives -120 (half shown) and 240 gives 0 (fully shown).
            PART_VolumePanelRightGrid.Margin = new Thickness(-_width + newVal, 0, 0, 0);

            // Create a RectangleGeometry from the Size object. This
            // RectangleGeometry will be used to clip the Grid.
            RectangleGeometry r = new RectangleGeometry();
            // The clip is only as wide as the animated viewport, so the hidden part of the panel
            // is not drawn.
            r.Rect = new Rect(0, 0, newVal, PART_VolumePanelRightGrid.ActualHeight);
            // Set the Geometry as the Clip.
            PART_Viewport.Clip = r;
        }
        #endregion

        #region Mute & UnMute
        private void Mute()
        {
            _lastVolume = Volume;
            if (endPointVolume != null)
                endPointVolume.Mute = true;
            // Clears the click flag so that later endpoint-driven IsMuted changes are not written
            // back.
            _muteChangeByUser = false;
        }

        private void Unmute()
        {
            if (endPointVolume != null)
                endPointVolume.Mute = false;
            _muteChangeByUser = false;
        }


        #endregion

        #region Constructors
        public VolumeControl()
        {
            InitializeComponent();
            InitializeEndPointVolumeManager();
            InitializeVolumeTimers();
            // Setup that reads ActualWidth waits for Loaded, when layout has run.
            this.Loaded += (s, e) => VolumeControlOnLoaded();
            this.Unloaded += (s, e) => VolumeControlUnLoaded();
        }
        #endregion

        private void VolumeControlUnLoaded()
        {
            // After this, endPointVolume is null and every handler that uses it does nothing.
            UnInitializeEndPointVolumeManager();
        }

        #region Volume control EndPoint and Timer

        private void InitializeEndPointVolumeManager()
        {
            endPointVolume = new AudioEndPointVolume();
            endPointVolume.OnVolumeNotification +=
                new AudioEndpointVolumeNotificationDelegate(endPointVolumeManager_AudioEndPointVolumeNotified);
            InitializeVolumeTimers();
        }

        private void InitializeVolumeTimers()
        {
            endPointVolumeTimer = new DispatcherTimer();
            endPointVolumeTimer.Interval = TimeSpan.FromMilliseconds(Timeout_EndPointVolume);
            endPointVolumeTimer.Tick += endPointVolumeTimer_Tick;

            volumeSliderTimer = new DispatcherTimer();
            volumeSliderTimer.Interval = TimeSpan.FromMilliseconds(Timeout_SliderVolume);
            volumeSliderTimer.Tick += volumeSliderTimer_Tick;
        }

        void volumeSliderTimer_Tick(object sender, EventArgs e)
        {
            // Example: slider 40 gives scalar 0.4f. The write is skipped when the endpoint already
            // holds that level.
            if (endPointVolume != null
                && endPointVolume.MasterVolumeLevelScalar != (float) (volumeSlider.Value/Maximum_Volume))
            {
                endPointVolume.MasterVolumeLevelScalar = (float)(volumeSlider.Value / Maximum_Volume);
            }
            // One-shot; the next slider move starts it again.
            volumeSliderTimer.Stop();
        }

        private void endPointVolumeTimer_Tick(object sender, EventArgs e)
        {
            // The read-back is queued on the dispatcher rather than run inside the tick.
            Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       if (endPointVolume == null)
                       {
                           return;
                       }
                       if (volumeSlider.Value != endPointVolume.MasterVolumeLevelScalar * (float)Maximum_Volume)
                       {
                           // Volume must be set before IsMuted, because OnVolumeChanged clears
                           // IsMuted and the endpoint value has to win.
                           Volume = endPointVolume.MasterVolumeLevelScalar * (float)Maximum_Volume;
                       }
                       if (IsMuted != endPointVolume.Mute)
                       {
                           IsMuted = endPointVolume.Mute;
                       }
                   }));
            // One-shot; the next endpoint notification starts it again.
            endPointVolumeTimer.Stop();
        }

        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (volumeSliderTimer != null
                && endPointVolume != null
                && volumeSlider.Value != endPointVolume.MasterVolumeLevelScalar * (float)Maximum_Volume)
            {
                volumeSliderTimer.Start();
                // Stops a pending read-back so it cannot move the slider back to the old endpoint
                // level before the new one is written.
                endPointVolumeTimer.Stop();
                if (IsMuted)
                {
                    // Moving the slider unmutes the endpoint at once. IsMuted itself is cleared
                    // through the Volume binding and OnVolumeChanged.
                    endPointVolume.Mute = false;
                }
            }
        }

        private void endPointVolumeManager_AudioEndPointVolumeNotified(AudioVolumeNotificationData e)
        {
            if (endPointVolumeTimer != null)
            {
                // Defers the read-back instead of acting on each notification.
                endPointVolumeTimer.Start();
            }
        }

        private void UnInitializeEndPointVolumeManager()
        {
            if (endPointVolume != null)
            {
                endPointVolume.CleanUp();
                endPointVolume = null;
            }
        }

        private void UnIntializeVolumeTimer()
        {
            if (endPointVolumeTimer != null)
            {
                endPointVolumeTimer.Tick -= endPointVolumeTimer_Tick;
                endPointVolumeTimer = null;
            }
            if (volumeSliderTimer != null)
            {
                volumeSliderTimer.Tick -= volumeSliderTimer_Tick;
                volumeSliderTimer = null;
            }
        }
        #endregion

        private void VolumeControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restarts the idle countdown only while it is running, so mouse movement over a
            // closed panel does not start it.
            if (_timeoutTimer.IsEnabled)
            {
                _timeoutTimer.Stop();
                _timeoutTimer.Start();
            }
        }

        void VolumeControlOnLoaded()
        {
            // Full panel width; the open animation targets it and the viewport margin is measured
            // from it.
            _width = PART_VolumePanelRightGrid.ActualWidth;
            // The first ViewportWidth change replaces this margin.
            PART_VolumePanelRightGrid.Margin = new Thickness(_width, 0, 0, 0);

            DoubleAnimation open = new DoubleAnimation();
            open.To = _width;
            open.Duration = TimeSpan.FromMilliseconds(300);

            open.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            Storyboard.SetTarget(open, this);
            Storyboard.SetTargetProperty(open, new PropertyPath(VolumeControl.ViewportWidthProperty));

            DoubleAnimation close = new DoubleAnimation();
            close.To = 0;
            close.Duration = TimeSpan.FromMilliseconds(300);

            close.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            Storyboard.SetTarget(close, this);
            Storyboard.SetTargetProperty(close, new PropertyPath(VolumeControl.ViewportWidthProperty));

            if (_sb_open == null)
            {
                _sb_open = (Storyboard)Resources["SB_Open"];
                // The animations are added to the XAML storyboards that the VolumeButton Checked and
                // Unchecked triggers start.
                _sb_open.Children.Add(open);
                _sb_close = (Storyboard)Resources["SB_Close"];
                _sb_close.Children.Add(close);

                // Closing is raised when IsOpen turns false; Closed is raised only after the slide-out
                // finishes.
                _sb_close.Completed += (s, e) => OnVolumeControlClosed();
            }

            if (endPointVolume == null)
            {
                endPointVolume = new AudioEndPointVolume();
                endPointVolume.OnVolumeNotification +=
                    new AudioEndpointVolumeNotificationDelegate(endPointVolumeManager_AudioEndPointVolumeNotified);
            }

            if (endPointVolume != null)
            {
                // As in the read-back, Volume comes before IsMuted so the endpoint's mute state is
                // the one kept.
                Volume = endPointVolume.MasterVolumeLevelScalar * (float)Maximum_Volume;
                IsMuted = endPointVolume.Mute;
            }
            _lastVolume = Volume;
            // Bindings on the slider and buttons take effect only from here, after the endpoint
            // values are in place.
            this.DataContext = this;

            UpdateStates(false);

            _timeoutTimer.Interval = TimeSpan.FromMilliseconds(Timeout_Milliseconds);
            _timeoutTimer.Tick -= HideVolume;
            _timeoutTimer.Tick += HideVolume;
            // HideVolume finds the control through the timer's Tag.
            _timeoutTimer.Tag = this;

            this.MouseMove -= VolumeControl_MouseMove;
            this.MouseMove += VolumeControl_MouseMove;
        }

        void HideVolume(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer == null)
            {
                // Don't expect this.
                return;
            }

            VolumeControl volControl = timer.Tag as VolumeControl;
            if (volControl != null)
            {
                volControl.IsOpen = false;
            }

            // Updates again with transitions; the IsOpen change above has already snapped the
            // state.
            UpdateStates(true);
        }

        /// <summary>
        /// Update the visual state of the control.
        /// </summary>
        /// <param name="useTransitions">
        /// true to use transitions when updating the visual state, false to
        /// snap directly to the new visual state.
        /// </param>
        private void UpdateStates(bool useTransitions)
        {
            try
            {
                // Maps the four combinations of IsOpen and IsMuted to the four visual states.
                // Exceptions from GoToState are swallowed.
                if (!IsOpen && !IsMuted)
                {
                    VisualStateManager.GoToState(this, CloseUnmuteString, useTransitions);
                }
                else if (!IsOpen && IsMuted)
                {
                    VisualStateManager.GoToState(this, CloseMuteString, useTransitions);
                }
                else if (IsOpen && !IsMuted)
                {
                    VisualStateManager.GoToState(this, OpenUnmuteString, useTransitions);
                }
                else
                {
                    VisualStateManager.GoToState(this, OpenMuteString, useTransitions);
                }
            }
            catch
            {
            }
        }

        private void PART_MuteButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag must be set before the toggle. The toggle always changes the value, so the
            // change callback always runs and clears the flag.
            _muteChangeByUser = true;

            IsMuted = !IsMuted;
        }

        #region Delegate definitions
        public event EventHandler<VolumeControlClosedEventArgs> VolumeControlClosed;

        protected virtual void OnVolumeControlClosed()
        {
            if (VolumeControlClosed != null)
            {
                VolumeControlClosed.Invoke(this, new VolumeControlClosedEventArgs());
            }
        }

        public event EventHandler<VolumeControlOpeningEventArgs> VolumeControlOpening;

        protected virtual void OnVolumeControlOpening()
        {
            if (VolumeControlOpening != null)
            {
                VolumeControlOpening.Invoke(this, new VolumeControlOpeningEventArgs());
            }
        }

        public event EventHandler<VolumeControlClosingEventArgs> VolumeControlClosing;

        protected virtual void OnVolumeControlClosing()
        {
            if (VolumeControlClosing != null)
            {
                VolumeControlClosing.Invoke(this, new VolumeControlClosingEventArgs());
            }
        }

        #endregion

        private void PART_MuteButton_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // handling the double click so that this event is not passed onto its parent element
            e.Handled = true;
        }

        private void VolumeButton_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // handling the double click so that this event is not passed onto its parent element
            e.Handled = true;
        }
    }

    public class VolumeControlClosedEventArgs : EventArgs { }
    public class VolumeControlOpeningEventArgs : EventArgs { }
    public class VolumeControlClosingEventArgs : EventArgs { }

    public class VolumeSlider : Slider
    {
        static VolumeSlider()
        {
            // Makes the slider use the style keyed by VolumeSlider rather than the Slider style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VolumeSlider), new FrameworkPropertyMetadata(typeof(VolumeSlider)));
        }
    }
    public class FillSliderValueToGradientStopConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values in the order value, minimum, maximum. A null in any of them gives null,
        /// and values that are not boxed doubles give 0.0.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == null || values[1] == null || values[2] == null) { return null; }
            double scalarvalue = 0;
            double minimum = 0;
            double maximum = 0;

            try
            {
                scalarvalue = (double)values[0];
                minimum = (double)values[1];
                maximum = (double)values[2];
            }
            catch (Exception)
            {
                return 0.0;
            }

            // Fraction of the range, e.g. value 25 with range 0 to 100 gives 0.25. Equal minimum
            // and maximum give NaN or infinity, not an exception.
            return (scalarvalue - minimum) / (maximum - minimum);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; nothing is converted back.
            return null;
        }
    }
}
