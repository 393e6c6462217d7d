using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Globalization;


namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    #region CalenderButton
    public partial class CalendarButton : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Both come from the XAML resources with no children. Their animations are added in
        /// OnLoaded.
        /// </summary>
        Storyboard _sb_show;
        Storyboard _sb_dismiss;

        DispatcherTimer _timer;

        string _time;
        string _flag;
        string _date;

        Popup _popup;
        Calendar _calendar;
        #endregion

        #region Properties
        public string Time
        {
            get { return _time; }
            private set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }

        public string TimeFlag
        {
            get { return _flag; }
            private set
            {
                _flag = value;
                OnPropertyChanged("TimeFlag");
            }
        }

        public string Date
        {
            get { return _date; }
            private set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        public bool IsOpened
        {
            get;
            set;
        }

        public bool IsAnimatingCalendar
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        public CalendarButton()
        {
            // The popup and calendar are created only on Loaded, so Open and Dismiss require a
            // loaded control.
            Loaded += (s, e) => OnLoaded();
            Unloaded += (s, e) => _timer.Stop();
            InitializeComponent();
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Early initialization
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            _timer = new DispatcherTimer();
            // Time is shown only to the minute. Each update realigns the interval to the next
            // minute boundary.
            _timer.Interval = TimeSpan.FromSeconds(60);

            _timer.Tick += (s, e1) => UpdateTime();

            _sb_show = Resources["SB_ShowCalendar"] as Storyboard;
            if (_sb_show != null)
            {
                _sb_show.Completed += new EventHandler(_sb_show_Completed);
            }

            _sb_dismiss = Resources["SB_DismissCalendar"] as Storyboard;
            if (_sb_dismiss != null)
            {
                _sb_dismiss.Completed += new EventHandler(_sb_dismiss_Completed);
            }
        }

        /// <summary>
        /// The calendar stays disabled during the show animation so that a tap cannot dismiss it
        /// mid-slide.
        /// </summary>
        void _sb_show_Completed(object sender, EventArgs e)
        {
            _calendar.IsEnabled = true;
            IsAnimatingCalendar = false;
        }

        /// <summary>
        /// The popup closes only after the fade-out finishes, so the dismiss animation stays
        /// visible. The button is re-enabled at the same point.
        /// </summary>
        void _sb_dismiss_Completed(object sender, EventArgs e)
        {
            _popup.IsOpen = false;
            IsOpened = false;
            OnCalendarDismissed();
            PART_DisplayButton.IsEnabled = true;
            IsAnimatingCalendar = false;
        }
        #endregion

        #region Events
        public event EventHandler<CalenderDismissedEventArgs> CalenderDismissed;
        protected virtual void OnCalendarDismissed()
        {
            
            var temp_event = CalenderDismissed;
            if (temp_event != null)
            {
                temp_event(this, new CalenderDismissedEventArgs());
            }
        }

        private void OnLoaded()
        {
            if (_popup != null)
            {
                // Loaded again after Unloaded: the popup, calendar and animations already exist.
                UpdateTime();
                _timer.Start();
                return;
            }
            IsAnimatingCalendar = false;

            // Init Popup
            _popup = new Popup();

            // Init Calendar
            _calendar = new Calendar();
            _calendar.RenderTransformOrigin = new Point(0.5, 0.5);
            // The "RenderTransform.Y" animations need a TranslateTransform to exist on the
            // calendar.
            _calendar.RenderTransform = new TranslateTransform();

            // Init Pop
            _popup.Child = _calendar;
            _popup.PlacementTarget = PART_DisplayButton;
            _popup.Placement = PlacementMode.Left;

            // Left placement puts the popup's right edge at the button's left edge. Offsetting by
            // the button width (read once, at load) moves it right by that width.
            _popup.HorizontalOffset = PART_DisplayButton.ActualWidth;

            // Without this, the popup cannot render the partially transparent frames of the
            // opacity animations.
            _popup.AllowsTransparency = true;

            _calendar.CalendarClicked += (s, e) => Dismiss();

            // Calendar shows animation
            DoubleAnimation da1 = new DoubleAnimation();
            // Slides up 50 units while fading in, both over 200 ms.
            da1.From = 50d;
            da1.To = 0d;
            da1.Duration = TimeSpan.FromMilliseconds(200);
            Storyboard.SetTarget(da1, _calendar);
            Storyboard.SetTargetProperty(da1, new PropertyPath("RenderTransform.Y"));

            DoubleAnimation da2 = new DoubleAnimation();
            da2.From = 0d;
            da2.To = 1d;
            da2.Duration =  TimeSpan.FromMilliseconds(200);
            Storyboard.SetTarget(da2, _calendar);
            Storyboard.SetTargetProperty(da2, new PropertyPath(Control.OpacityProperty));

            _sb_show.Children.Add(da1);
            _sb_show.Children.Add(da2);

            // Calendar dismisses animation
            DoubleAnimation da3 = new DoubleAnimation();
            da3.From = 0d;
            da3.To = 50d;
            // Stop returns Y to its base value of 0 once dismissal ends, so no offset is held
            // between openings.
            da3.FillBehavior = FillBehavior.Stop;
            da3.Duration =  TimeSpan.FromMilliseconds(200);
            Storyboard.SetTarget(da3, _calendar);
            Storyboard.SetTargetProperty(da3, new PropertyPath("RenderTransform.Y"));

            DoubleAnimation da4 = new DoubleAnimation();
            // With no From, the fade starts from whatever opacity the calendar has at that moment.
            da4.To = 0;
            da4.Duration =  TimeSpan.FromMilliseconds(200);
            Storyboard.SetTarget(da4, _calendar);
            Storyboard.SetTargetProperty(da4, new PropertyPath(Control.OpacityProperty)); ;

            _sb_dismiss.Children.Add(da3);
            _sb_dismiss.Children.Add(da4);

            // Update time and date
            UpdateTime();
            _timer.Start();

        }

        void UpdateTime()
        {
            string timeFlagStr = CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
            string timeStr = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            var temp = DateTime.Now;
            _timer.Interval = TimeSpan.FromMilliseconds(60000 - temp.Second * 1000 - temp.Millisecond);
            this.Time = temp.ToString(timeStr);
            // take care of "en-us"
            if (CultureInfo.CurrentCulture.Name.ToLower() == "en-us")
            {
                this.Date = temp.ToString("dddd, MMMM d");
            }
            else
            {
                this.Date = temp.ToString(String.Format("{0} {1}", "dddd", timeFlagStr));
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion

        #region Event handlers

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Open();
            // Stays disabled until the dismiss animation completes, which blocks reopening during
            // a transition.
            PART_DisplayButton.IsEnabled = false;
        }

        #endregion

        #region Transition

        public void Open()
        {
            // The popup must be open so the calendar is in a live tree when the storyboard targets
            // it.
            _popup.IsOpen = true;
            IsOpened = true;
            _calendar.IsEnabled = false;
            IsAnimatingCalendar = true;

            _sb_show.Begin();
        }

        public void Dismiss()
        {
            IsAnimatingCalendar = true;
            _sb_dismiss.Begin();
        }
        #endregion
    }
    #endregion
    #region Others

    public class CalenderDismissedEventArgs : EventArgs
    {
    }
    #endregion
}
