/*
 * Updates a clock display every second: a DispatcherTimer ticking on the UI thread writes the
 * current short time and the upper-cased weekday name into two dependency properties that the XAML
 * binds to. Both stay unset until the first tick, one second after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Globalization;

namespace ixvevo.SmartCenter.Controls
{
    public partial class SmartCenterClock
    {
        private readonly DispatcherTimer _dt;

        public SmartCenterClock()
        {
            InitializeComponent();
            _dt = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            _dt.Tick += (s, e) =>
            {
                ClockHour = DateTime.Now.ToLocalTime()
                    .ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern);

                // A zh-HK UI culture gets its weekday name from zh-TW formatting; every other
                // culture uses its own.
                if (CultureInfo.CurrentUICulture.Name.Equals("zh-hk", StringComparison.InvariantCultureIgnoreCase))
                    ClockDay = DateTime.Now.ToLocalTime().ToString("dddd", CultureInfo.CreateSpecificCulture("zh-tw")).ToUpper();
                else
                    ClockDay = DateTime.Now.ToLocalTime().ToString("dddd", CultureInfo.CurrentUICulture).ToUpper();

                // Asks WPF to re-query CanExecute for commands, so command-bound controls refresh
                // at least once a second.
                CommandManager.InvalidateRequerySuggested();
            };
            _dt.Start();
            Loaded += (s, e) => { if (!_dt.IsEnabled) _dt.Start(); };
            Unloaded += (s, e) => _dt.Stop();
        }

        public static readonly DependencyProperty ClockHourProperty =
            DependencyProperty.Register("ClockHour", typeof(string), typeof(SmartCenterClock));

        public string ClockHour
        {
            get { return (string)GetValue(ClockHourProperty); }
            set { SetValue(ClockHourProperty, value); }
        }

        public static readonly DependencyProperty ClockDayProperty =
            DependencyProperty.Register("ClockDay", typeof(string), typeof(SmartCenterClock));

        public string ClockDay
        {
            get { return (string)GetValue(ClockDayProperty); }
            set { SetValue(ClockDayProperty, value); }
        }
    }
}
