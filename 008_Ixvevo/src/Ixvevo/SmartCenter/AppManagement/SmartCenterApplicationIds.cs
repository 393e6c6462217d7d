/*
 * Holds the fixed GUIDs that identify the built-in hosted applications and the home view, exposed
 * as read-only static properties. The static constructor assigns every ID before any property can
 * be read. It also fills a private list with ten of the IDs in a set order, leaving out the home
 * view. The values are parsed from literal strings, so they are identical on every run.
 */
using System;
using System.Collections.Generic;

namespace ixvevo.SmartCenter.AppManagement
{
    public static class SmartCenterApplicationIds
    {
        /// <summary>
        /// The order is photo, video, music, calendar, notes, browser, RSS, weather, clock, webcam;
        /// the home view ID is not included.
        /// </summary>
        private static readonly List<Guid> _appIds;

        private static readonly Guid _browserAppId;
        private static readonly Guid _calendarAppId;
        private static readonly Guid _clockAppId;
        private static readonly Guid _homeViewId;
        private static readonly Guid _musicAppId;
        private static readonly Guid _notesAppId;
        private static readonly Guid _photoAppId;
        private static readonly Guid _rssAppId;
        private static readonly Guid _videoAppId;
        private static readonly Guid _weatherAppId;
        private static readonly Guid _webCamAppId;

        static SmartCenterApplicationIds()
        {
            _appIds = new List<Guid>();
            
            // The Guid constructor parses hex digits case-insensitively, so the mixed letter case
            // in these literals does not matter.
            _browserAppId = new Guid("F1A457C4-42CC-434c-BB9E-4AAEB4521956");
            _calendarAppId = new Guid("4B7A8F7C-AEA9-4472-8D30-F1AF2A99F94A");
            _clockAppId = new Guid("23511901-CCE2-433f-A0CE-FC7E9B93773A");
            _homeViewId = new Guid("ACDB32C4-824E-496B-8954-8153065B18B9");
            _musicAppId = new Guid("F02F28A6-D76B-4214-8BE7-BFB0C05EFAAD");
            _notesAppId = new Guid("F572AAD0-8DE8-4d2a-8947-5911EA8A8D65");
            _photoAppId = new Guid("DA1CC8E9-3E0D-4bc9-90C1-B3EDB82D5E4A");
            _rssAppId = new Guid("9B4B2163-01F2-4a94-9A7A-F1CA09BC2D7C");
            _videoAppId = new Guid("5580D4A8-C526-42a7-966A-99B875662C2E");
            _weatherAppId = new Guid("3DCE0809-C1D5-486e-AEB6-50940E269A60");
            _webCamAppId = new Guid("29D5CC4D-1619-4bd1-A7C8-EE32705FACA8");

            // The list is filled in the order shown below, not in the order the fields were
            // assigned above.
            _appIds.Add(_photoAppId);
            _appIds.Add(_videoAppId);
            _appIds.Add(_musicAppId);
            _appIds.Add(_calendarAppId);
            _appIds.Add(_notesAppId);
            _appIds.Add(_browserAppId);
            _appIds.Add(_rssAppId);
            _appIds.Add(_weatherAppId);
            _appIds.Add(_clockAppId);
            _appIds.Add(_webCamAppId);
        }

        /// <summary>
        /// Each property returns the value fixed in the static constructor, so repeated calls
        /// return equal Guids.
        /// </summary>
        public static Guid HomeViewId
        {
            get { return _homeViewId; }
        }
        public static Guid PhotoAppId
        {
            get { return _photoAppId; }
        }
        public static Guid VideoAppId
        {
            get { return _videoAppId; }
        }
        public static Guid MusicId
        {
            get { return _musicAppId; }
        }
        public static Guid CalendarAppId
        {
            get { return _calendarAppId; }
        }
        public static Guid NotesAppId
        {
            get { return _notesAppId; }
        }
        public static Guid BrowserAppId
        {
            get { return _browserAppId; }
        }
        public static Guid RssAppId
        {
            get { return _rssAppId; }
        }
        public static Guid WeatherAppId
        {
            get { return _weatherAppId; }
        }
        public static Guid ClockAppId
        {
            get { return _clockAppId; }
        }
        public static Guid WebCamAppId
        {
            get { return _webCamAppId; }
        }
    }
}
