/*
 * Drives a banner that shows one alert at a time from XML files in a per-user messages folder. On
 * first load it starts a FileSystemWatcher and scans the folder. Every watcher event is marshalled
 * to the UI thread and passed to OnMessage, which reloads or drops the affected file in a table
 * keyed by full path and then picks the unexpired entry with the earliest write time. That entry's
 * title, text and icon are copied into dependency properties and Show is raised; when nothing
 * qualifies, Hide is raised instead. Expired files and left-clicked alerts are deleted from disk,
 * and the resulting Deleted event removes them from the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;


namespace ixvevo.SmartCenter.Controls {


    public partial class Alert : UserControl {


        #region DependencyProperty
        /// <summary>
        /// These properties have no change callbacks, so setting them only stores the value and
        /// updates any bindings to it.
        /// </summary>
        public static readonly DependencyProperty AlertTypeProperty = DependencyProperty.Register("AlertType", typeof(AlertType), typeof(Alert));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(Alert));

        /// <summary>
        /// Hide and Show bubble, so any ancestor element can handle them.
        /// </summary>
        public static readonly RoutedEvent HideEvent = EventManager.RegisterRoutedEvent("Hide", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Alert));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(Alert));

        public static readonly RoutedEvent ShowEvent = EventManager.RegisterRoutedEvent("Show", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Alert));

        public static readonly DependencyProperty IconUriProperty = DependencyProperty.Register("IconUri", typeof(Uri), typeof(Alert), new PropertyMetadata());

        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register("IconPath", typeof(StreamGeometry), typeof(Alert), new PropertyMetadata(null));
        #endregion


        /// <summary>
        /// The entry currently shown. It starts as a default MessageData whose Valid is false, so
        /// nothing is shown until a file loads.
        /// </summary>
        private Alert.MessageData _data;
        /// <summary>
        /// Guards Alert_Loaded, because Loaded can fire again each time the control re-enters the
        /// visual tree, and a second pass would start a second watcher.
        /// </summary>
        private bool _isLoaded;
        private XmlSerializer _serializer;
        /// <summary>
        /// Maps a full file path to its MessageData, one entry per parsed alert file. It is only
        /// touched on the UI thread because watcher events are marshalled through the Dispatcher.
        /// </summary>
        private Hashtable _table;
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Optional dismissal timer, replaced on each ShowAlert.
        /// </summary>
        private Timer _alertTimer;


        /// <summary>
        /// Gets or sets the location of the current icon.
        /// </summary>
        public Uri IconUri {
            get { return (Uri)this.GetValue(IconUriProperty); }
            set { this.SetValue(IconUriProperty, value); }
        }


        /// <summary>
        /// Gets or sets the drawing path of the current icon.
        /// </summary>
        public StreamGeometry IconPath {
            get { return (StreamGeometry)this.GetValue(IconPathProperty); }
            set { this.SetValue(IconPathProperty, value); }
        }


        /// <summary>
        /// Gets or sets the text of the Alert header.
        /// </summary>
        public string Header {
            get { return (string)this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }


        /// <summary>
        /// Gets or sets the text of the Alert body message.
        /// </summary>
        public string Message {
            get { return (string)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }


        /// <summary>
        /// Gets or sets the type of the Alert.
        /// </summary>
        public AlertType AlertType {
            get { return (AlertType)this.GetValue(AlertTypeProperty); }
            set { this.SetValue(AlertTypeProperty, value); }
        }


        /// <summary>
        /// Occurs when the Alert is hidden.
        /// </summary>
        public event RoutedEventHandler Hide {
            add { this.AddHandler(HideEvent, value); }
            remove { this.RemoveHandler(HideEvent, value); }
        }


        /// <summary>
        /// Occurs when the Alert is shown.
        /// </summary>
        public event RoutedEventHandler Show {
            add { this.AddHandler(ShowEvent, value); }
            remove { this.RemoveHandler(ShowEvent, value); }
        }

        
        /// <summary>
        /// Constructor for an instance of this class.
        /// </summary>
        public Alert() {
            InitializeComponent();

            // A fresh MessageData has empty title and text and a null icon, so the banner starts
            // blank.
            this._data = new Alert.MessageData();
            if (this._data != null) {
                this.IconPath = _data.Icon;
                this.Header = _data.Title;
                this.Message = _data.Text;
            }

            // The watcher and the initial folder scan start in Alert_Loaded rather than here.
            this.Loaded += new RoutedEventHandler(Alert_Loaded);
            this.Unloaded += new RoutedEventHandler(Alert_Unloaded);
            this.PreviewMouseUp += new MouseButtonEventHandler(Alert_PreviewMouseUp);
        }


        /// <summary>
        /// A left click anywhere on the banner deletes the file behind the shown alert. The
        /// watcher's Deleted event then removes it from _table, and OnMessage moves on to the next
        /// alert. Other buttons do nothing, and a locked file is left in place.
        /// </summary>
        private void Alert_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            if ((e.ChangedButton == MouseButton.Left) && _data != null && File.Exists(_data.FileName)) {
                try {
                    File.Delete(_data.FileName);
                } catch (IOException) {}
            }
        }


        private void Alert_Loaded(object sender, RoutedEventArgs e) {
            if (!_isLoaded) {
                this._isLoaded = true;
                this._table = new Hashtable();
                this._serializer = new XmlSerializer(typeof(Ixvevo.PelnoRex.UI.Model.Messages.Message));

                // The folder sits under the user's local application data and is created if
                // absent, since FileSystemWatcher.Path rejects a directory that does not exist.
                string path = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.DirectorySeparatorChar, Lib.ApplicationInfo.directory, Path.DirectorySeparatorChar, "Messages");
                while (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
                this._watcher = new FileSystemWatcher();
                this._watcher.Path = path;
                this._watcher.IncludeSubdirectories = false;
                // Only top-level .xml files are watched. FileName covers create, delete and
                // rename, and LastWrite covers rewrites of an existing file.
                this._watcher.Filter = "*.xml";
                this._watcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite);
                this._watcher.Changed += new FileSystemEventHandler(_watcher_Changed);
                this._watcher.Created += new FileSystemEventHandler(_watcher_Changed);
                this._watcher.Deleted += new FileSystemEventHandler(_watcher_Deleted);
                this._watcher.Renamed += new RenamedEventHandler(_watcher_Renamed);
                this._watcher.EnableRaisingEvents = true;

                // ChangeType All serves as a marker that makes OnMessage scan the whole folder
                // instead of handling one file.
                this.OnMessage(this, new FileSystemEventArgs(WatcherChangeTypes.All, string.Empty, string.Empty));
            }
            else if (this._watcher != null) {
                this._watcher.EnableRaisingEvents = true;
                // Files that came or went while unloaded are picked up by a fresh scan.
                this._table.Clear();
                this.OnMessage(this, new FileSystemEventArgs(WatcherChangeTypes.All, string.Empty, string.Empty));
            }
        }


        private void Alert_Unloaded(object sender, RoutedEventArgs e) {
            if (this._watcher != null) {
                this._watcher.EnableRaisingEvents = false;
            }
        }


        /// <summary>
        /// FileSystemWatcher raises events on a worker thread. Invoke runs OnMessage on the UI
        /// thread and blocks until it finishes, so _table and the dependency properties are only
        /// touched there.
        /// </summary>
        private void _watcher_Changed(object sender, FileSystemEventArgs e) {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new EventHandler<FileSystemEventArgs>(OnMessage), sender, new object[] { e });
        }


        private void _watcher_Deleted(object sender, FileSystemEventArgs e) {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new EventHandler<FileSystemEventArgs>(OnMessage), sender, new object[] { e });
        }


        private void _watcher_Renamed(object sender, RenamedEventArgs e) {
            // A rename is split into a Created event for the new name, which loads it if it
            // qualifies, and a Deleted event for the old name, which drops its entry. Renaming
            // another file to .xml therefore makes it appear.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new EventHandler<FileSystemEventArgs>(OnMessage), sender, new object[] { new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(e.FullPath), e.Name) });
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new EventHandler<FileSystemEventArgs>(OnMessage), sender, new object[] { new FileSystemEventArgs(WatcherChangeTypes.Deleted, Path.GetDirectoryName(e.OldFullPath), e.OldName) });
        }


        /// <summary>
        /// Updates _table for one event, then rebuilds the selection from all entries, so every
        /// event re-checks expiry, even for unrelated files.
        /// </summary>
        private void OnMessage(object sender, FileSystemEventArgs e) {

            // handle app launch
            if (e.ChangeType == WatcherChangeTypes.All) {
                string directory = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.DirectorySeparatorChar, Lib.ApplicationInfo.directory, Path.DirectorySeparatorChar, "Messages");
                // GetFiles returns every file here; AddData itself skips those that are not .xml.
                string[] filenames = Directory.GetFiles(directory);

                foreach (string filename in filenames) {
                    this.AddData(filename);
                }
            }

            // file was created or changed
            else if (e.ChangeType == WatcherChangeTypes.Created || e.ChangeType == WatcherChangeTypes.Changed) {
                this.AddData(e.FullPath);
            }

            // file was deleted
            else if (e.ChangeType == WatcherChangeTypes.Deleted && this._table.ContainsKey(e.FullPath)) {
                this._table.Remove(e.FullPath);
            }

            // iterate through all messages and find the oldest creation date
            DateTime date = DateTime.Now.ToUniversalTime();
            // If no entry qualifies, this stays a default, invalid MessageData, which leads to
            // DismissAlert below.
            MessageData newest = new MessageData();
            foreach (DictionaryEntry entry in this._table) {
                MessageData data = (MessageData)entry.Value;
                if (DateTime.Now.ToUniversalTime() < data.Expiration) {
                    if (date > data.Creation) {
                        date = data.Creation;
                        newest = data;
                    }
                }
                else if (File.Exists(data.FileName)) { // if the message is expired and the file exists, delete the file
                    try {
                        File.Delete(data.FileName);
                    }
                    catch (IOException) { }
                }
            }
            // update the display data
            if (!this._data.Equals(newest)) {
                this._data = newest;
            }

            // ShowAlert runs on every event while an alert qualifies, so Show is raised again even
            // when the same alert is already displayed, and no timeout is set.
            if (this._data.Valid) { this.ShowAlert(TimeSpan.Zero); }
            else { this.DismissAlert(); }
        }


        /// <summary>
        /// Parses one alert file and inserts or replaces it in _table under its full path. Files
        /// outside the messages folder, with another extension, unreadable, malformed or with a bad
        /// expiration are skipped silently, and any existing entry for that path is then kept.
        /// </summary>
        private void AddData(string filepath) {
            if (File.Exists(filepath)) {
                string directory = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.DirectorySeparatorChar, Lib.ApplicationInfo.directory, Path.DirectorySeparatorChar, "Messages");
                // Equals is an exact, case-sensitive comparison, so ".XML" or a differently
                // written directory does not match.
                if (Path.GetDirectoryName(filepath).Equals(directory) && Path.GetExtension(filepath).Equals(".xml")) {
                    try {
                        // FileShare.ReadWrite lets the file open while its writer still holds it.
                        // If the content is incomplete, Deserialize fails and a later Changed
                        // event retries.
                        StreamReader reader = new StreamReader(File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                        try {
                            Ixvevo.PelnoRex.UI.Model.Messages.Message message = (Ixvevo.PelnoRex.UI.Model.Messages.Message)this._serializer.Deserialize(reader);
                            try {
                                Alert.MessageData data = new MessageData();
                                data.FileName = filepath;
                                // The file's last write time, not a field in the XML, decides the
                                // order of alerts.
                                data.Creation = File.GetLastWriteTimeUtc(filepath);
                                // With the long time pattern set to h:mm:ss tt, "G" expects
                                // month/day/year followed by hour:minute:second and AM or PM.
                                CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
                                culture.DateTimeFormat.ShortTimePattern = "h:mm tt";
                                culture.DateTimeFormat.LongTimePattern = "h:mm:ss tt";
                                // AssumeUniversal reads the text as UTC, but without
                                // AdjustToUniversal ParseExact returns it converted to local time,
                                // hence the conversion back below.
                                data.Expiration = DateTime.ParseExact(message.Expiration, "G", culture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeUniversal);
                                if (data.Expiration.Kind == DateTimeKind.Local) { data.Expiration = data.Expiration.ToUniversalTime(); }
                                // Looks up an application resource named Icon_ plus the file's
                                // icon key; a missing key leaves Icon null.
                                data.Icon = (StreamGeometry)Application.Current.Resources["Icon_" + message.Icon];
                                data.Title = message.Title;
                                data.Text = message.Text;
                                // Only files that get this far become Valid.
                                data.Valid = true;

                                // Replacing the entry keeps one entry per path when a file is
                                // rewritten.
                                if (this._table.ContainsKey(filepath)) {
                                    this._table[filepath] = data;
                                }
                                else {
                                    this._table.Add(filepath, data);
                                }
                            }
                            catch (FormatException) { }
                            catch (ArgumentNullException) { }
                        }
                        catch (InvalidOperationException) { }
                        finally {
                            reader.Dispose();
                        }
                    }
                    catch (IOException) { }
                }
            }
        }


        private void DismissButton_Click(object sender, RoutedEventArgs e) {
            this.DismissAlert();
        }


        /// <summary>
        /// Displays the alert without a timeout for dismissal.
        /// </summary>
        public void ShowAlert() {
            ShowAlert(TimeSpan.Zero);
        }


        /// <summary>
        /// Displays the alert no longer than the specified time.
        /// </summary>
        public void ShowAlert(TimeSpan dismissTime) {
            // Nothing happens for an invalid entry, so calling this before any file loads has no
            // effect.
            if (this._data == null || !this._data.Valid) { return; }
            this.Header = _data.Title;
            this.Message = _data.Text;
            this.IconPath = _data.Icon;

            RoutedEventArgs e1 = new RoutedEventArgs(ShowEvent);
            this.RaiseEvent(e1);

            // Disposing any earlier timer stops an old timeout from hiding the new alert. A zero
            // dismissTime creates no timer, and the alert stays until dismissed.
            if (this._alertTimer != null) { _alertTimer.Dispose(); }
            if (dismissTime != TimeSpan.Zero) {
                TimerCallback callback = new TimerCallback(state => this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new TimerCallback(DismissAlert), state));
                // The callback runs once after dismissTime on a thread-pool thread. The period,
                // under one millisecond, disables repetition.
                this._alertTimer = new Timer(callback, null, dismissTime, new TimeSpan(-1));
            }
        }


        /// <summary>
        /// Hides the alert if it is currently displayed.
        /// </summary>
        public void DismissAlert() {
            // Hide is raised whether or not the alert is showing. _table and _data are unchanged,
            // so the next folder event shows the same alert again.
            DismissAlert(null);
        }


        /// <summary>
        /// Matches TimerCallback so the dismissal timer can call it; state is ignored. Any
        /// exception from raising Hide or disposing the timer is swallowed.
        /// </summary>
        public void DismissAlert(object state) {
            try {
                RoutedEventArgs e1 = new RoutedEventArgs(HideEvent);
                this.RaiseEvent(e1);

                if (this._alertTimer != null) { _alertTimer.Dispose(); }
            }
            catch (System.Exception) { }
        }



        /// <summary>
        /// Helper class for strongly typed XamlStyles.
        /// </summary>
        private class MessageApplicationInfo {
            /// <summary>
            /// Key for the icon content.
            /// </summary>
            public const string iconcontent = "IconContent";

            /// <summary>
            /// Prefix for the Style.
            /// </summary>
            public const string iconprefix = "Icon_";

            /// <summary>
            /// Key for the message content.
            /// </summary>
            public const string textcontent = "TextContent";

            /// <summary>
            /// Key for the header content.
            /// </summary>
            public const string titlecontent = "TitleContent";
        }



        /// <summary>
        /// One parsed alert plus its file path and write time. Defaults are Valid false, Creation
        /// set to the current UTC time, and Expiration DateTime.MaxValue, so a default entry never
        /// expires. Strings start empty and the icon null.
        /// </summary>
        private class MessageData {
            private DateTime _creation;
            private DateTime _expiration;
            private string _filename;
            private StreamGeometry _icon;
            private string _text;
            private string _title;
            private bool _valid;

            public MessageData() {
                this._filename = string.Empty;
                this._creation = DateTime.Now.ToUniversalTime();
                this._expiration = DateTime.MaxValue;
                this._icon = null;
                this._title = string.Empty;
                this._text = string.Empty;
            }


            public bool Valid {
                get { return this._valid; }
                set { this._valid = value; }
            }

            public string FileName {
                get { return this._filename; }
                set { this._filename = value; }
            }

            public DateTime Creation {
                get { return this._creation; }
                set { this._creation = value; }
            }

            public DateTime Expiration {
                get { return this._expiration; }
                set { this._expiration = value; }
            }

            public StreamGeometry Icon {
                get { return this._icon; }
                set { this._icon = value; }
            }

            public string Title {
                get { return this._title; }
                set { this._title = value; }
            }

            public string Text {
                get { return this._text; }
                set { this._text = value; }
            }


            /// <summary>
            /// Mixes every field that Equals compares, keeping the hash consistent with equality.
            /// </summary>
            public override int GetHashCode() {
                return this._valid.GetHashCode() ^ this._filename.GetHashCode() ^ this._creation.GetHashCode() ^ this._expiration.GetHashCode() ^ this._icon.GetHashCode() ^ this._title.GetHashCode() ^ this._text.GetHashCode();
            }


            /// <summary>
            /// Value equality over all fields, with the icon compared by reference. OnMessage uses
            /// it to decide whether to replace _data.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null || GetType() != obj.GetType()) { return false; }
                MessageData data = (MessageData)obj;
                return (this._valid == data.Valid) && (this._filename == data.FileName) && (this._creation == data.Creation) && (this._expiration == data.Expiration) && (this._icon == data.Icon) && (this._title == data.Title) && (this._text == data.Text);
            }
        }
    }
}
