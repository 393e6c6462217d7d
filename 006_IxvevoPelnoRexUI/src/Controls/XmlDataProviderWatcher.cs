using Ixvevo.PelnoRex.SmartletShared;
using System;
using System.Linq;
using System.Windows.Data;
using System.IO;
using System.Xml;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// inherited from XmlDataProvider
    ///     To Monitor change on the specify xml file
    ///     If xml was changed, doRefresh
    /// </summary>
    public class XmlDataProviderWatcher : XmlDataProvider
    {
        private FileSystemWatcher _watcher;
        private Uri _actualSource;
        private System.Windows.Threading.DispatcherTimer waitTimer;

        private System.Diagnostics.TraceSwitch _traceXmlDataProviderWatcher = new System.Diagnostics.TraceSwitch(
            "XmlDataProviderWatcher",
            "XmlDataProviderWatcher tracing",
            "0");

        /// <summary>
        /// This hides XmlDataProvider.Source, so the base class never loads the file itself; this
        /// property resolves the path, watches the file and fills Document.
        /// </summary>
        public new Uri Source
        {
            get
            {
                return _actualSource;
            }
            set
            {
                // Captured before the cache is overwritten. An equal Uri keeps the existing
                // watcher, and a different one replaces it.
                bool isSameFile = (_actualSource == value);
                // cache the original source
                _actualSource = value; 

                // get the input file name
                if (_actualSource != null && !string.IsNullOrEmpty(_actualSource.OriginalString))
                {
                    // convert to full path name
                    string smartletsFullFileName = TsUtility.ConvertToFullPath(
                        TsUtility.SmartletPath(),   // base
                        _actualSource.OriginalString, // relative
                        ReturnType.FileName);

                    // if the xml file exists, create the monitor 
                    if (!string.IsNullOrEmpty(smartletsFullFileName))
                    {
                        // If we are pointing at a different path then our old watcher is no longer valid.
                        if (_watcher != null)
                        {
                            if (!isSameFile)
                            {
                                _watcher.Dispose();
                                _watcher = null;
                            }
                        }

                        // Only create a new watcher if we dont already have a valid one.
                        if (_watcher == null && _actualSource != null)
                        {
                            // initialize the timer for delayed reloading
                            if(waitTimer == null)
                            {
                                waitTimer = new System.Windows.Threading.DispatcherTimer();
                                waitTimer.Tick += new EventHandler(_tick_Tick);
                                // A single save can raise several Changed events; waiting 1.5
                                // seconds turns a burst of them into one reload.
                                waitTimer.Interval = TimeSpan.FromSeconds(1.5);
                            }

                            // initialize the file monitor
                            _watcher = new FileSystemWatcher()
                            {
                                Path = Path.GetDirectoryName(smartletsFullFileName),
                                Filter = Path.GetFileName(smartletsFullFileName),
                                EnableRaisingEvents = true
                            };
                            _watcher.Changed += FileChanged;

                            // update the cached _actualSource if necessary
                            if (string.Compare(
                                    smartletsFullFileName,
                                    _actualSource.OriginalString,
                                    true) != 0)
                            {
                                // From here on the cache holds the resolved full path, which
                                // FileChanged compares with e.FullPath, ignoring case.
                                _actualSource = new Uri(smartletsFullFileName);
                            }
                        }

                       // The document is reloaded on every assignment, even when the existing
                       // watcher was kept. If the resolved name is empty, nothing is loaded and
                       // the previous Document stays.
                       LoadDocument();
                    }
                    else if(_traceXmlDataProviderWatcher.TraceError)
                    {
                        System.Diagnostics.Trace.WriteLine("File doesn't exist : " + smartletsFullFileName);
                    }
                 }
           }
        }

        /// <summary>
        /// Load the xml document from the OriginalString 
        /// of the <see cref="_actualSource">_actualSource</see>
        /// </summary>
        private void LoadDocument()
        {
            // create document object
            XmlDocument doc = new XmlDocument();

            try
            {
                // load xml, and run xpath, the result was returned into Data
                if (_actualSource != null )
                {
                    doc.Load(_actualSource.OriginalString);
                }
            }
            catch(Exception ex)
            {
                if (_traceXmlDataProviderWatcher.TraceError)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("LoadDocument() error: {0}",ex.Message));
                }
            }

            // Assigned even when loading failed, so bindings then see an empty document rather
            // than the previous data.
            this.Document = doc;
        }

        /// <summary>
        /// If the input file was changed, reload/refresh the XmlDataProvider
        /// </summary>
        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            // only when the changed file is the input file
            // doRefresh
            if (_actualSource != null && string.Compare(
                    e.FullPath,
                    _actualSource.OriginalString,
                    true) == 0)
            {
                // If timer is enabled, stop to avoid it triggers when we are about to refresh
                if (waitTimer.IsEnabled)
                {
                    // Stopping and starting again restarts the interval, so the reload happens 1.5
                    // seconds after the last change in a burst.
                    waitTimer.Stop();
                }

                // start the timer
                waitTimer.Start();
            }
        }

        /// <summary>
        /// called when the delayed timer expires
        /// reload the data file and trigger a refresh on data provider
        /// </summary>
        private void _tick_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_traceXmlDataProviderWatcher.TraceInfo)
                {
                    System.Diagnostics.Trace.WriteLine("Reloading " + _actualSource.OriginalString);
                }

                // stop the timer
                if(waitTimer != null )
                {
                    if (waitTimer.IsEnabled)
                    {
                        // Stopped so that each expiry reloads only once; the timer starts again
                        // only on a new change.
                        waitTimer.Stop();
                    }
                }

                // actual loading of document
                XmlDocument doc = new XmlDocument();
                doc.Load(_actualSource.OriginalString);
                this.Document = doc;
                
                // refresh method from XmlDataProvider
                this.Refresh();
            }
            catch (Exception ex)
            {
                if (_traceXmlDataProviderWatcher.TraceError)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Reload error: {0}",ex.Message));
                }

                if(waitTimer.IsEnabled)
                {
                    waitTimer.Stop();
                }

                // After a failed reload the timer restarts, so another attempt follows after 1.5
                // seconds.
                waitTimer.Start();
            }
        }
    }
}
