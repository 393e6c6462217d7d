using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixvevo.PelnoRex.UI.Utility
{
	public static class DateTimeHelper
	{
		/// <summary>
		/// Always returns format info with a Gregorian calendar. It uses the current culture's own
		/// format when that is Gregorian, then a copy of the culture switched to its Gregorian
		/// optional calendar, and otherwise the invariant culture with a new Gregorian calendar.
		/// </summary>
		public static DateTimeFormatInfo GetCurrentDateFormat()
		{
			if (CultureInfo.CurrentCulture.Calendar is GregorianCalendar)
				return CultureInfo.CurrentCulture.DateTimeFormat;
			foreach (var calendar in CultureInfo.CurrentCulture.OptionalCalendars)
			    if (calendar is GregorianCalendar)
			    {
                    // A new CultureInfo is built because CurrentCulture's format info may be
                    // read-only, and setting Calendar on it would throw.
                    var formatInfo = new CultureInfo(CultureInfo.CurrentCulture.Name).DateTimeFormat;
			        formatInfo.Calendar = calendar;
			        return formatInfo;
			    }
		    var dtfi = new CultureInfo(CultureInfo.InvariantCulture.Name).DateTimeFormat;
			dtfi.Calendar = new GregorianCalendar();
			return dtfi;
		}

		public static string ToYearMonthPatternString(DateTime? date)
		{
			var dateString = string.Empty;
			var dateInfo = GetCurrentDateFormat();
			if ((date != null) && (dateInfo != null))
				dateString = date.Value.ToString(dateInfo.YearMonthPattern, dateInfo);
			return dateString;
		}

		public static string ToYearMonthPatternString(DateTime? date, string format)
		{
			var dateString = string.Empty;
			if ((date != null) && (format != null))
				dateString = date.Value.ToString(format);
			return dateString;
		}

		public static string ToShortTimePatternString(DateTime? date)
		{
			string dateString = string.Empty;
			var dateInfo = GetCurrentDateFormat();
			if ((date != null) && (dateInfo != null))
				dateString = date.Value.ToString(dateInfo.ShortTimePattern, dateInfo);
			return dateString;
		}


		/// <summary>
		/// Keeps only the first character of each shortest day name, so "Su" becomes "S". The
		/// result keeps the array's order, and an empty name throws.
		/// </summary>
		public static IList<string> SingleCharacterDayNames()
		{
			var individualDayNames = GetCurrentDateFormat().ShortestDayNames;
            var result = new List<string>(individualDayNames.Length);
		    foreach (var item in individualDayNames)
			    if (item.Length > 1)
			        result.Add(item[0].ToString());
			    else if (item.Length == 1)
			        result.Add(item);
			    else
			        throw new InvalidOperationException("Dayname must contain at least one character!");
		    return result;
		}
	}
}
