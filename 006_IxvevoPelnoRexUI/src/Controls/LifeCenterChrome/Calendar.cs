using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    /// <summary>
    /// Requires a Panel named PART_RootLayout in the template. SB_Next and SB_Previous are looked
    /// up in the template's resources and may be absent, in which case months change without
    /// animation.
    /// </summary>
    [TemplatePart(Name = RootLayoutString, Type = typeof(Panel))]
    [TemplatePart(Name = NextString, Type = typeof(Storyboard))]
    [TemplatePart(Name = PreviousString, Type = typeof(Storyboard))]
    public class Calendar : Control, INotifyPropertyChanged
    {
        #region Fields
        // To be used as a hint of size of Calendar container
        const double _defaultWidth = 207d;
        const double _defaultHeight = 195d;
        const double _cellWidth = 22d;
        const double _cellHeight = 19d;
        /// <summary>
        /// Seven day columns per week. At default size this is 22 * 7 = 154.
        /// </summary>
        const double _calWidth = _cellWidth * 7d;

        const string RootLayoutString = "PART_RootLayout";
        const string NextString = "SB_Next";
        const string PreviousString = "SB_Previous";
        // Min swipe distance for calendar to change month
        const int SlideThreshold = 20;

        /// <summary>
        /// The defaults come from the constants above. OnApplyTemplate rescales the widths for
        /// screen resolution.
        /// </summary>
        public static readonly DependencyProperty CellWidthProperty;
        public static readonly DependencyProperty CellHeightProperty;
        public static readonly DependencyProperty CalWidthProperty;
        public static readonly DependencyProperty AdjustedWidthProperty;
        public static readonly DependencyProperty AdjustedHeightProperty;

        Panel _rootLayout;
        Storyboard _sb_next;
        Storyboard _sb_previous;
        IList<string> _days;

        public static RoutedUICommand NextMonth;
        public static RoutedUICommand PreviousMonth;
        #endregion

        #region Properties
        

        public double CellWidth
        {
            get { return (double)GetValue(CellWidthProperty); }
            set { SetValue(CellWidthProperty, value); }
        }


        public double CellHeight
        {
            get { return (double)GetValue(CellHeightProperty); }
            set { SetValue(CellHeightProperty, value); }
        }

        public double CalWidth
        {
            get { return (double)GetValue(CalWidthProperty); }
            set { SetValue(CalWidthProperty, value); }
        }

        public double AdjustedWidth
        {
            get { return (double)GetValue(AdjustedWidthProperty); }
            set { SetValue(AdjustedWidthProperty, value); }
        }

        public double AdjustedHeight
        {
            get { return (double)GetValue(AdjustedHeightProperty); }
            set { SetValue(AdjustedHeightProperty, value); }
        }
        #endregion

        #region Constructor
        static Calendar()
        {
            CellWidthProperty = DependencyProperty.Register("CellWidth",
                typeof(double), typeof(Calendar),
                new UIPropertyMetadata(_cellWidth));

            CellHeightProperty = DependencyProperty.Register("CellHeight",
                typeof(double), typeof(Calendar),
                new UIPropertyMetadata(_cellHeight));

            CalWidthProperty = DependencyProperty.Register("CalWidth",
                typeof(double), typeof(Calendar),
                new UIPropertyMetadata(_calWidth));

            AdjustedWidthProperty = DependencyProperty.Register("AdjustedWidth",
                typeof(double), typeof(Calendar),
                new UIPropertyMetadata(_defaultWidth));

            AdjustedHeightProperty = DependencyProperty.Register("AdjustedHeight",
                typeof(double), typeof(Calendar),
                new UIPropertyMetadata(_defaultHeight));

            NextMonth = new RoutedUICommand("Next Month", "NextMonth", typeof(Calendar));
            PreviousMonth = new RoutedUICommand("PreviousMonth", "PreviousMonth", typeof(Calendar));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Calendar), new FrameworkPropertyMetadata(typeof(Calendar)));
        }

        /// <summary>
        /// Swipe start and end in this control's coordinates. Both are reset to the origin after
        /// each release.
        /// </summary>
        Point _startPoint = new Point(0, 0);
        Point _endPoint = new Point(0, 0);

        public Calendar()
        {
            // Dates stays empty until the control is loaded, because Init runs from Loaded.
            Loaded += new RoutedEventHandler(DatePicker_Loaded);
        }
        #endregion

        #region Public methods

        
        /// <summary>
        /// Built once on first access and then reused for this instance.
        /// </summary>
        public IList<string> DayNames
        {
            get
            {
                if (_days == null)
                {
                    _days = DateTimeHelper.SingleCharacterDayNames();
                }

                return _days;
            }
        }

        /// <summary>
        /// Event handler for control initialized
        /// </summary>
        /// <param name="e">Argument</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Bound on the control itself so that NextMonth and PreviousMonth raised from inside
            // the template route up to these handlers.
            CommandBinding next = new CommandBinding(NextMonth, GoToNextMonth);
            CommandBinding prev = new CommandBinding(PreviousMonth, GoToPreviousMonth);
            CommandBindings.Add(next);
            CommandBindings.Add(prev);
        }

        /// <summary>
        /// Template override
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _rootLayout = GetTemplateChild(RootLayoutString) as Panel;

            // A template without the root panel is rejected, because swipe and tap detection hang
            // off it.
            if (_rootLayout == null)
            {
                throw new InvalidOperationException("PART_RootLayout is not found!");
            }

            // Either storyboard may be null. ChangeMonth checks before starting one.
            _sb_next = Template.Resources[NextString] as Storyboard;
            _sb_previous = Template.Resources[PreviousString] as Storyboard;
            _rootLayout.MouseLeftButtonDown += new MouseButtonEventHandler(_rootLayout_MouseLeftButtonDown);
            _rootLayout.MouseLeftButtonUp += new MouseButtonEventHandler(_rootLayout_MouseLeftButtonUp);

            // Adjust sizes due to UI scaling
            var resCo = ResolutionHelper.Instance.WidthCoefficient;
            // Only widths are divided by the coefficient, and heights are reset to their defaults.
            // With a coefficient of 1.5, AdjustedWidth becomes 207 / 1.5 = 138.
            AdjustedWidth = _defaultWidth / resCo;
            AdjustedHeight = _defaultHeight;
            // This divides the constant default, not the current value.
            CellWidth = _cellWidth / resCo;
            CellHeight = _cellHeight;
            CalWidth = _calWidth / resCo;
        }

        void DatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        #endregion

        #region Public properties

        DateTime _currentViewingDate;

        /// <summary>
        /// Current viewing date in Calendar
        /// </summary>
        public DateTime CurrentViewingDate
        {
            get { return _currentViewingDate; }
            // The month and year strings are computed from this date, so their change is raised
            // here too.
            set
            {
                _currentViewingDate = value;
                NotifyPropertyChanged("CurrentViewingDate");
                NotifyPropertyChanged("CurrentMonthString");
                NotifyPropertyChanged("CurrentYearString");
            }
        }

        
        /// <summary>
        /// Month string of current viewing date
        /// </summary>
        public string CurrentMonthString
        {
            // Abbreviated month name, upper-cased with the current culture.
            get { return DateTimeHelper.ToYearMonthPatternString(CurrentViewingDate, "MMM").ToUpper(); ; }
        }

        
        /// <summary>
        /// Year string of current viewing date
        /// </summary>
        public string CurrentYearString
        {
            get { return DateTimeHelper.ToYearMonthPatternString(CurrentViewingDate, "yyyy"); }
        }
        
        #endregion

        #region Private methods

        void Init()
        {
            // Initializs Calendar, mind the sequence
            CurrentViewingDate = DateTime.Now;
            BindDaysList();
        }

        private ObservableCollection<CalendarDayItem> _dates;

        /// <summary>
        /// Dates of current displaying Calendar
        /// </summary>
        public ObservableCollection<CalendarDayItem> Dates
        {
            get { return _dates ?? (_dates = new ObservableCollection<CalendarDayItem>()); }
        }

        /// <summary>
        /// Retrieving a day list to bind with gridview
        /// </summary>
        void BindDaysList()
        {
            // Fills whole weeks from Sunday to Saturday, so the count is always a multiple of 7
            // (28 to 42). Example: a 30-day month that starts on Wednesday (3) and ends on
            // Thursday (4) gives 30 + 3 + (6 - 4) = 35 cells.
            Dates.Clear();

            bool isInCurrentMonth = false;

            System.Globalization.Calendar cal = CultureInfo.InvariantCulture.Calendar;

            int daysInMonth = cal.GetDaysInMonth(CurrentViewingDate.Year, CurrentViewingDate.Month);

            int firstDayOfWeek = (int)new DateTime(CurrentViewingDate.Year, CurrentViewingDate.Month, 1).DayOfWeek;

            int lastDayOfWeek = (int)new DateTime(CurrentViewingDate.Year, CurrentViewingDate.Month, daysInMonth).DayOfWeek;

            // From here daysInMonth holds the total number of cells, not the number of days in the
            // month.
            daysInMonth += (firstDayOfWeek + (6 - lastDayOfWeek));

            // Steps back to the Sunday on or before the 1st. DayOfWeek numbers Sunday as 0, so
            // this does not depend on culture.
            var firstDay = new DateTime(CurrentViewingDate.Year, CurrentViewingDate.Month, 1).Subtract(TimeSpan.FromDays(firstDayOfWeek));

            for (int i = 0; i < daysInMonth; i++)
            {
                DateTime date = firstDay.AddDays(i);

                // Comparing only the month is enough. Padding days are at most six days away, so
                // they always fall in the adjacent month.
                if (date.Month == CurrentViewingDate.Month)
                {
                    isInCurrentMonth = true;
                }
                else
                {
                    isInCurrentMonth = false;
                }

                Dates.Add(new CalendarDayItem(date, isInCurrentMonth));
            }
        }

        void GoToPreviousMonth(object sender, ExecutedRoutedEventArgs e)
        {
            ChangeMonth(false);
            e.Handled = true;
        }

        void GoToNextMonth(object sender, ExecutedRoutedEventArgs e)
        {
            ChangeMonth(true);
            e.Handled = true;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region Animation
        /// <summary>
        /// Event handler to record mouse down
        /// </summary>
        private void _rootLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var lay = (Panel)sender;
            // Capture keeps the button-up event coming to this panel even if the finger leaves it
            // mid-swipe.
            lay.CaptureMouse();
            _startPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Event handler to calculate mouse movement
        /// </summary>
        private void _rootLayout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _endPoint = e.GetPosition(this);

            // A negative value means a right-to-left swipe, which moves to the next month.
            double move = _endPoint.X - _startPoint.X;

            // Both distances are in device-independent units. A move at least the system drag
            // distance but under SlideThreshold counts as neither a swipe nor a tap, and is
            // ignored.
            if (Math.Abs(move) >= SlideThreshold)
            {
                bool isNext = false;

                if (move < 0)
                {
                    isNext = true;
                }
                ChangeMonth(isNext);
            }
            else if (Math.Abs(move) < SystemParameters.MinimumHorizontalDragDistance)
            {
                OnCalendarClicked();
            }

            var lay = (Panel)sender;
            lay.ReleaseMouseCapture();

            // Reset so that a stale start point cannot leak into the next gesture.
            _startPoint = new Point(0, 0);
            _endPoint = new Point(0, 0);
        }

        /// <summary>
        /// Animate month changes
        /// </summary>
        private void ChangeMonth(bool isNext)
        {
            int templateOffset = -1;
            Storyboard sb = _sb_previous;

            if (isNext)
            {
                templateOffset = 1;
                sb = _sb_next;
            }

            // AddMonths clamps the day, so 31 January becomes the last day of February. The grid
            // uses only the year and month, so the clamp does not affect it.
            CurrentViewingDate = CurrentViewingDate.AddMonths(templateOffset);

            // The grid is rebuilt before the storyboard starts, so the animation plays over the
            // new month.
            BindDaysList();

            if (sb != null)
            {
                // Passing the template lets the storyboard resolve element names declared inside
                // it.
                sb.Begin(this, Template);
            }
        }
        #endregion

        #region Events
        public event EventHandler<CalendarClickedEventArgs> CalendarClicked;
        protected virtual void OnCalendarClicked()
        {   
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // cause a null invoke.
            var tempEvent = CalendarClicked;
            if (tempEvent != null)
            {
                tempEvent(this, new CalendarClickedEventArgs());
            }
        }
        #endregion
    }


    public class CalendarClickedEventArgs : EventArgs
    {
    }
}
