using System;
using System.ComponentModel;

namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    /// <summary>
    /// One cell of the month grid, as built by Calendar.BindDaysList.
    /// </summary>
    public class CalendarDayItem : INotifyPropertyChanged
    {
        DateTime _date;
        bool _isInCurrentMonth;
        bool _isToday;

        /// <summary>
        /// Date of Item
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
        }

        /// <summary>
        /// Indicates whether the Item is in current month
        /// </summary>
        public bool IsInCurrentMonth
        {
            get { return _isInCurrentMonth; }
            set
            {
                _isInCurrentMonth = value;
                OnPropertyChanged("IsInCurrentMonth");
            }
        }

        /// <summary>
        /// Indicates whether the Item is today
        /// </summary>
        public bool IsToday
        {
            get { return _isToday; }
            private set
            {
                _isToday = value;
                OnPropertyChanged("IsToday");
            }
        }

        public CalendarDayItem(DateTime date, bool isInCurrentMonth)
        {
            _date = date;
            IsInCurrentMonth = isInCurrentMonth;
            // DateTime.Equals compares ticks. Grid dates are built at midnight, so they match
            // DateTime.Today only on the same day. The flag is computed once and changes only when
            // the grid is rebuilt.
            IsToday = date.Equals(DateTime.Today);
        }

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
    }
}
