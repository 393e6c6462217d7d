using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using Ixvevo.PelnoRex.UI.Model.Lib;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// Watches each message folder and keeps a table from file path to AlertMessage, raising Add or
    /// Remove as files change. Watcher callbacks are sent to the UI dispatcher, so the table is
    /// updated there. The initial scan and the retry timer run on the constructing thread.
    /// </summary>
    public class AlertManager
    {
        /// <summary>
        /// Keep a list of watchers
        /// </summary>
        private List<FileSystemWatcher> watchers;
        /// <summary>
        /// It includes unique file path with key and Alert with corresponding key.
        /// </summary>
        private Hashtable table;
        /// <summary>
        /// When Adding Data, it will meet IOexception. Therefore, we don't use DataAdd
        /// but directly call the function as the event of the timer.
        /// </summary>
        private DispatcherTimer waitTimer;
        /// <summary>
        /// Only the last file read is kept for retry. A later failing file replaces an earlier one.
        /// </summary>
        private string currentFileName;
        public event EventHandler<AlertEventArgs> AlertArrivalRemovalEvent;


        public AlertManager(EventHandler<AlertEventArgs> eventHandler)
        {
            currentFileName = String.Empty;
            table = new Hashtable();
            AlertArrivalRemovalEvent += eventHandler;
            // The retry timer must exist before the first scan, which restarts it when a file
            // cannot be read yet.
            InitializeTimer();
            Initialize();
        }

        private void InitializeTimer()
        {
            this.waitTimer = new DispatcherTimer();
            this.waitTimer.Tick += new EventHandler(_tick_Tick);
            // Delay before rereading a file that failed. Each restart pushes the retry back by the
            // full 1.5 s.
            this.waitTimer.Interval = TimeSpan.FromSeconds(1.5);
        }

        /// <summary>
        /// Initialize file folder and raise event to communicate with View model which is the client of this class
        /// </summary>
        public void Initialize()
        {
            if (this.watchers == null)
            {
                this.watchers = new List<FileSystemWatcher>();
            }

            FileSystemWatcher watcher;

            foreach (string directory in MessageInfo.MessageDirectories)
            {
                watcher = InitializeWatcher(directory);

                if (watcher != null)
                {
                    this.watchers.Add(watcher);
                }
            }
        }


        /// <summary>
        /// Every directory gets its own watcher since FileSystemWatcher 
        /// can't watch for files in multiple directories.
        /// </summary>
        public FileSystemWatcher InitializeWatcher(string directory)
        {
            if (traceAlertManager.Level > TraceLevel.Off)
            {
                Trace.WriteLine("Initialize File Watcher.");
            }

            // Top level *.xml only. Response files go into per-app subfolders, so they are not
            // read back as alerts. FileName and LastWrite let creates, deletes and writes all
            // raise events.
            FileSystemWatcher watcher = new FileSystemWatcher()
            {
                Path = directory,
                IncludeSubdirectories = false,
                Filter = "*.xml",
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
            };

            watcher.Changed += new FileSystemEventHandler(watcher_Changed);
            watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
            watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
            watcher.Created += new FileSystemEventHandler(watcher_Created);
            watcher.EnableRaisingEvents = true;
            // The initial scan. Passing All with an empty name makes FullPath the folder itself.
            // Like the watcher, that scan reads only the .xml files in the folder.
            OnMessage(this, new FileSystemEventArgs(WatcherChangeTypes.All, directory, String.Empty));
            return watcher;
        }


        /// <summary>
        /// Renames are not handled. A renamed alert stays in the table under its old path.
        /// </summary>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
        }

        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Watcher events arrive on worker threads. The hop to the dispatcher keeps table
            // access on the UI thread.
            Application.Current.Dispatcher.BeginInvoke((Action)(delegate()
            {
                OnMessage(this, new FileSystemEventArgs(WatcherChangeTypes.Deleted, Path.GetDirectoryName(e.FullPath), e.Name));
            }));
        }

        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (traceAlertManager.TraceInfo)
            {
                Trace.WriteLine("Alert File Watcher Changed Event occured");
            }

            Application.Current.Dispatcher.BeginInvoke((Action)(delegate()
            {
                OnMessage(this, new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(e.FullPath), e.Name));
            }));
        }

        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            if (traceAlertManager.TraceInfo)
            {
                Trace.WriteLine("Alert File Watcher Created Event occured");
            }

            Application.Current.Dispatcher.BeginInvoke((Action)(delegate
            {
                OnMessage(this, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(e.FullPath), e.Name));
            }));
        }

        private void OnMessage(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.All)
            {
                List<string> allFilePaths = Directory.GetFiles(e.FullPath, "*.xml").ToList();

                foreach (string allFilePath in allFilePaths)
                {
                    AddData(allFilePath);
                }
            }
            else if (e.ChangeType == WatcherChangeTypes.Created || e.ChangeType == WatcherChangeTypes.Changed)
            {
                AddData(e.FullPath);
            }
            else if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                // Only tracked paths raise Remove. Expired files and alerts already cleared
                // through OnRemovingAlert are not in the table, so their deletion is ignored.
                if (table.ContainsKey(e.FullPath))
                {
                    AlertMessage alertMessage = table[e.FullPath] as AlertMessage;
                    // Delete exist alert data
                    table.Remove(e.FullPath);

                    if (File.Exists(e.FullPath))
                    {
                        File.Delete(e.FullPath);
                    }
                    
                    // Update UI
                    if (alertMessage != null)
                    {
                        OnAlertArrivalRemoval(alertMessage, AlertEventFlag.Remove);
                    }
                }
                else
                {
                    // We have responsed this Alert and don't touch message alert again
                    return;
                }
            }
        }

        private void OnAlertArrivalRemoval(AlertMessage alert, AlertEventFlag flag)
        {
            if (this.AlertArrivalRemovalEvent != null)
            {
                // We don't allow client call OnAlertArrivalRemoval, so the class will raise the event.
                this.AlertArrivalRemovalEvent(this, new AlertEventArgs(alert, flag));
            }
        }

        private void AddData(string filePath)
        {
            // The file may be gone between the watcher event and the dispatcher running this.
            if (!File.Exists(filePath))
            {
                return;
            }

            bool toDelete = false;

            try
            {
                if (traceAlertManager.TraceInfo)
                {
                    Trace.WriteLine("Add Data.");
                }

                // Stored before reading so the timer can retry this file if deserializing fails.
                currentFileName = filePath;
                
                Message messageXml;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Message));
                
                // ReadWrite sharing lets the file be read while its writer still holds it open.
                // DTDs are ignored and no resolver is set, so no external content is fetched.
                using (StreamReader stream = new StreamReader(System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    messageXml = xmlSerializer.Deserialize(reader) as Message;

                    if (traceAlertManager.TraceInfo)
                    {
                        Trace.WriteLine("1--- Deserialize Alert File.");
                    }
                }

                // Failures after deserializing are swallowed and never retried. This includes a
                // bad expiration, a failed conversion, a failed response write or a failed delete.
                // Only read and deserialize errors reach the outer retry.
                try
                {
                    DateTime expireDateTime = GetDateTimeFromString(messageXml.Expiration);
                    DateTime presentLocalDateTime = DateTime.Now;
                    // The expiration is parsed as UTC, so the comparison is done in UTC.
                    DateTime presentDateTime = presentLocalDateTime.ToUniversalTime();

                    if (presentDateTime > expireDateTime)
                    {
                        if (traceAlertManager.TraceInfo)
                        {
                            Trace.WriteLine("2 --- Alert is expired.");
                        }

                        toDelete = true;
                    }
                    else
                    {
                        AlertMessage alert = ConvertMessageXmlToAlert(messageXml, filePath);

                        if (!table.ContainsKey(filePath))
                        {
                            if (traceAlertManager.TraceInfo)
                            {
                                Trace.WriteLine("3---New alert!  Add to Alert UI.");
                            }
                            // Do not have alert
                            table.Add(filePath, alert);
                            OnAlertArrivalRemoval(alert, AlertEventFlag.Add);
                        }
                        else
                        {
                            if (traceAlertManager.TraceInfo)
                            {
                                Trace.WriteLine("4---Old alert!");
                            }

                            AlertMessage previousAlert = table[filePath] as AlertMessage;

                            // The same file rewritten with an equal alert raises nothing. A
                            // different one raises Remove for the old alert, then Add for the new
                            // one.
                            if (previousAlert != null && !previousAlert.Equals(alert))
                            {
                                // To delete old alert and show new 
                                if (traceAlertManager.TraceInfo)
                                {
                                    Trace.WriteLine("5---New alert and old alert are not same.");
                                }

                                OnAlertArrivalRemoval(table[filePath] as AlertMessage, AlertEventFlag.Remove);

                                table[filePath] = alert;
                                OnAlertArrivalRemoval(alert, AlertEventFlag.Add);
                            }
                        }
                    }

                    if (toDelete)
                    {
                        // An expired file gets a Closed response written for its action before it
                        // is deleted. If its path was never tracked, the Deleted event that
                        // follows is ignored.
                        AlertMessage alert = ConvertMessageXmlToAlert(messageXml, filePath);
                        alert.AlertAction.Response = UserResponse.Closed;
                        MessageResponseManager.OnWritingMessage(alert.AlertAction);
                        File.Delete(filePath);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception e)
            {
                if (traceAlertManager.TraceError)
                {
                    Trace.WriteLine("Alert problem: " + e.Message + " " + e.StackTrace);
                    Trace.WriteLine("Starting timer to retry reading file.");
                }   

                // We don't know why reading file is problematic in the first time. We use timer to
                // add data again. In the second time, we get the the correct message from file.
                if (waitTimer.IsEnabled)
                {
                    waitTimer.Stop();
                }
                
                waitTimer.Start();
            }
        }

        public void OnRemovingAlert(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            
            // The entry is removed before the file is deleted, so the Deleted event finds no key
            // and raises no Remove. If the delete is refused, the file stays on disk but the alert
            // is no longer tracked.
            if (table.ContainsKey(filePath))
            {
                table.Remove(filePath);

                if (File.Exists(filePath))
                {
                    // Clears read-only and similar attributes so File.Delete is not refused
                    // because of them.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    try 
                    {	      
                        File.Delete(filePath);  
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

       
        private Message ConvertAlertToMessageXml(AlertMessage alert)
        {
            Message messageXml = new Message();
            messageXml.Text = alert.Content;
            messageXml.Title = alert.Title;
            messageXml.Expiration = alert.Expiration.ToString();
            messageXml.Priority = alert.Priority;
            if (alert.Icon != null)
            {
                messageXml.Icon = alert.Icon.BaseUri.ToString();
            }
            messageXml.Action = alert.AlertAction;

            return messageXml;
        }

        private AlertMessage ConvertMessageXmlToAlert(Message messageXml, string filePath)
        {
            AlertMessage alert = new AlertMessage();

            alert.Content = messageXml.Text;
            // When no bitmap loads, the Icon text is used as a resource key suffix. A missing key
            // leaves IconPath null.
            alert.Icon = IconLoader.LoadImageFromFile(messageXml.Icon) as BitmapImage;
            
            // If alert.Icon is null, we use default icon
            if (alert.Icon == null && Application.Current != null)
            {
                alert.IconPath = (StreamGeometry)Application.Current.Resources["Icon_" + messageXml.Icon];
            }

            alert.Title = messageXml.Title;
            alert.Priority = messageXml.Priority;
            alert.AlertAction = messageXml.Action;
            alert.FullName = filePath;
            alert.Expiration = GetDateTimeFromString(messageXml.Expiration);

            // GetDateTimeFromString already returns UTC, so Expiration is always kept in UTC.
            DateTime checkKind = alert.Expiration;
            if (checkKind.Kind == DateTimeKind.Local)
            {
                alert.Expiration = alert.Expiration.ToUniversalTime();
            }
            return alert;
        }

        private DateTime GetDateTimeFromString(string time)
        {
            // "G" here is ShortDatePattern plus LongTimePattern, giving M/d/yyyy h:mm:ss tt. The
            // patterns are set explicitly so parsing does not depend on culture data. Null input
            // throws ArgumentNullException, and any other layout throws FormatException.
            CultureInfo provider = CultureInfo.CreateSpecificCulture("en-US");

            provider.DateTimeFormat.ShortTimePattern = "h:mm tt";
            provider.DateTimeFormat.LongTimePattern = "h:mm:ss tt";
            provider.DateTimeFormat.ShortDatePattern = "M'/'d'/'yyyy";
            provider.DateTimeFormat.LongDatePattern = "MMMM dd,yyyy";
            provider.DateTimeFormat.FullDateTimePattern = "M'/'d'/'yyyy h:mm:ss tt";

            DateTime time2 = DateTime.ParseExact(time, "G", provider,
                            DateTimeStyles.AllowLeadingWhite |
                            DateTimeStyles.AllowTrailingWhite |
                            DateTimeStyles.AllowInnerWhite |
                            DateTimeStyles.AssumeUniversal);
            DateTime checkKind = time2;
                           
            // AssumeUniversal without AdjustToUniversal returns local time with Local kind.
            // Converting it back yields the UTC instant the text stated.
            if (checkKind.Kind == DateTimeKind.Local)
            {
                time2 = time2.ToUniversalTime();
            }

            return time2;
        }

        /// <summary>
        /// To support some clients remove alert from UI when user reacts to alert and close UI of alert.
        /// </summary>
        /// <param name="alert"></param>
        public void CleanupAlert(AlertMessage alert)
        {
            if (alert == null)
            {
                return;
            }

            OnRemovingAlert(alert.FullName);
        }

        private void _tick_Tick(object sender, EventArgs e)
        {
            try
            {
                if (traceAlertManager.TraceInfo)
                {
                    Trace.WriteLine("Timer Ticks");
                }

                // Stopping first allows one retry per failure. AddData restarts the timer itself
                // if the read fails again.
                if (this.waitTimer != null && this.waitTimer.IsEnabled)
                {
                    this.waitTimer.Stop();
                }

                AddData(currentFileName);
            }
            catch
            {
                if (this.waitTimer != null && this.waitTimer.IsEnabled)
                {
                    this.waitTimer.Stop();
                }

                this.waitTimer.Start();
            }
        }

        /// <summary>
        /// Off unless raised in configuration under the switch name AlertManager.
        /// </summary>
        private static readonly TraceSwitch traceAlertManager = new TraceSwitch("AlertManager", "Alert Manager", "0");
    }
}
